using Newtonsoft.Json;

namespace SettingUtilImpl.Vps
{
    /// <summary>
    /// Drareza VPS 展開オプションクラス
    /// </summary>
    public class DrarezaVpsOption
    {
        /// <summary>VPS 展開 (mechanica pre要素ファイル)実行ファイル(アースインストールパス以下)</summary>
        [JsonProperty()]
        public string Creo2vpsPreExePath { get; set; }

        /// <summary>VPS 展開 (mechanica edit要素ファイル)実行ファイル(アースインストールパス以下)</summary>
        [JsonProperty()]
        public string Creo2vpsEditExePath { get; set; }

        /// <summary>VPS 展開 (mechanica after要素ファイル)実行ファイル(アースインストールパス以下)</summary>
        [JsonProperty()]
        public string Creo2vpsAfterExePath { get; set; }

        /// <summary>VPS 展開(mehcanica pre要素ファイル)デフォルトiniファイル(アースインストールパス以下)</summary>
        [JsonProperty()]
        public string Creo2vpsDefaultIniPath { get; set; }
    }
}
