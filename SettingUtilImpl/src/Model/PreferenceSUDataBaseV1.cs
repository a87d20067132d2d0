/*
 * Holds one set of settings values: maps keyed by CAD id, a list of CAD configurations, install
 * directories, several directory paths, license fields and a few options. The nested
 * CadConfiguration and AppInstallDirectory types describe the list entries. The constructor
 * creates every map and list empty, while scalar values keep their initializer or type defaults.
 */
using System.Collections.Generic;

namespace SettingUtilImpl.Model
{
    /// <summary>
    /// Nullable option types let an instance tell an unset value apart from false or zero, except
    /// for the two bool options, which start as true.
    /// </summary>
    public class PreferenceSUDataBaseV1
    {
        /// <summary>
        /// This has the same key text as the constant in PreferenceSUDataBaseV2.
        /// </summary>
        public const string KeyCadInstallDir = "CadInstallDir";

        #region Common

        /// <summary>
        /// 各CAD定義ファイルで、最後に読み込んだバージョンリスト
        /// </summary>
        public Dictionary<string, string> CadIdToDefaultCadVersion { get; set; }

        /// <summary>
        /// メモリモードでの変換が設定された
        /// </summary>
        public Dictionary<string, bool> CadIdToIsOnMemoryMode { get; set; }

        /// <summary>
        /// 2019メモリモードでの変換が設定された
        /// </summary>
        public Dictionary<string, bool> CadIdToIsWriterOnMemoryMode { get; set; }

        /// <summary>
        /// スタンドアロンアダプタで変換する
        /// </summary>
        public Dictionary<string, bool> CadIdToUseStandaloneAdapter { get; set; }

        /// <summary>
        /// 作業指示書ディレクトリ
        /// </summary>
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// 前回書き込み時のシナリオフォルダをデフォルトに設定します.
        /// </summary>
        public string ScenarioDirectory { get; set; }

        /// <summary>
        /// シナリオ実行の有効化
        /// </summary>
        public bool? EnableScenarioExecute { get; set; } = true;

        /// <summary>
        /// 翻訳時にひとつ前のデータを保存するか否か
        /// </summary>
        public bool? SavePreviousTranslationOption { get; set; } = true;

        /// <summary>
        /// コンポーネントのタイムアウト, ミリ秒
        /// </summary>
        public int? ComponentTimeout { get; set; }

        /// <summary>
        /// CADの設定
        /// </summary>
        public class CadConfiguration
        {
            public string CadId { get; set; }
            public string ElVersion { get; set; }

            /// <summary>
            /// 書き込みアダプタタイプ
            /// </summary>
            public int WriterAdapterType { get; set; }

            /// <summary>
            /// 読み込みアダプタタイプ
            /// </summary>
            public int ReaderAdapterType { get; set; }

            /// <summary>
            /// パラメータディクショナリ
            /// </summary>
            public Dictionary<string, string> ParameterDictionary { get; set; }

            /// <summary>
            /// 有効/無効
            /// </summary>
            public bool IsEnabled { get; set; }

            /// <summary>
            /// ParameterDictionary starts empty rather than null. The two adapter type numbers
            /// default to 0 and IsEnabled to false until they are set.
            /// </summary>
            public CadConfiguration()
            {
                ParameterDictionary = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// The constructor creates this list empty, but the public setter can still replace it,
        /// including with null.
        /// </summary>
        public List<CadConfiguration> CadConfigurationList { get; set; }

        /// <summary>
        /// インストール先ディレクトリ
        /// </summary>
        public class AppInstallDirectory
        {
            /// <summary>
            /// There is no parameterless constructor, so each entry is built with an app name, a
            /// version and a directory. The setters still allow later changes.
            /// </summary>
            public AppInstallDirectory(string appName, string appVersion, string dir)
            {
                this.AppName = appName;
                this.AppVersion = appVersion;
                this.DirectoryPath = dir;
            }

            public string AppName { get; set; }
            public string AppVersion { get; set; }
            /// <summary>
            /// インストール先ディレクトリ
            /// </summary>
            public string DirectoryPath { get; set; }
        }
        /// <summary>
        /// インストール先ディレクトリのセット
        /// </summary>
        public List<AppInstallDirectory> InstallDirectory { get; set; }

        /// <summary>
        /// コンポーネントのモジュールディレクトリ
        /// </summary>
        public string ComponentModuleDirectory { get; set; }

        /// <summary>
        /// 設定ファイルの保存先
        /// </summary>
        public string SettingsDirectory { get; set; }

        /// <summary>
        /// ThirdPartyNoticesのパス
        /// </summary>
        public string ThirdPartyNoticesPath { get; set; }

        /// <summary>
        /// ライセンスサーバ番号
        /// </summary>
        public string LicenseServer { get; set; }

        /// <summary>
        /// ライセンスポート番号
        /// </summary>
        public string LicensePort { get; set; }

        /// <summary>
        /// ライセンスの種類
        /// </summary>
        public int? LicenseType { get; set; }

        /// <summary>
        /// コンポーネントの環境設定変数
        /// </summary>
        public string EnvironmentVariables { get; set; }

        /// <summary>
        /// Only the collections are created here. The strings and nullable integers stay null, and
        /// EnableScenarioExecute and SavePreviousTranslationOption keep their true initializers.
        /// </summary>
        public PreferenceSUDataBaseV1()
        {
            CadIdToDefaultCadVersion = new Dictionary<string, string>();
            CadIdToIsOnMemoryMode = new Dictionary<string, bool>();
            CadIdToIsWriterOnMemoryMode = new Dictionary<string, bool>();
            CadIdToUseStandaloneAdapter = new Dictionary<string, bool>();
            CadConfigurationList = new List<CadConfiguration>();
            InstallDirectory = new List<AppInstallDirectory>();
        }

        #endregion // Common
    }
}
