/*
 * Loads application settings from a JSON file with Newtonsoft.Json, then regroups the parsed
 * component list into lookup maps keyed by CAD ID or service ID. Those maps are marked JsonIgnore,
 * so they are filled only by Deserialize and not by plain JSON parsing. If the file is missing or
 * anything in loading fails, Deserialize returns a default-constructed instance instead of
 * throwing. GetDefaultAdapterTypeForServiceId reads the map that Deserialize fills, so it returns
 * null for every service on an instance that was only constructed.
 */
using Newtonsoft.Json;
using SettingUtilImpl.Model.Asfalis;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SettingUtilImpl.Model
{
    /// <summary>
    /// アプリケーション動作設定データクラス
    /// </summary>
    public class ApplicationConfiguration
    {
        /// <summary>
        /// 参照モードで復号を有効にするCAD識別子リスト
        /// </summary>
        [JsonProperty("reader_enabled_cad_id_list")]
        public List<string> ReaderEnabledCadIdList { get; set; }

        /// <summary>
        /// Asfalis以外利用でパラメータなしで呼び出す共通の環境変数
        /// </summary>
        [JsonProperty("common_environment_variable")]
        public Dictionary<string, string> CommonEnvironmentVariable { get; set; }

        /// <summary>
        /// CAD IDから書込み時のコンポーネントアダプター初期化パラメータリストへのマップ
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<Parameter>> WriterCadIdToParameterList { get; set; }

        /// <summary>
        /// CAD IDから参照者のコンポーネントアダプター初期化パラメータリストへのマップ
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<Parameter>> ReaderCadIdToParameterList { get; set; }

        /// <summary>
        /// サービスIDからデフォルトのアダプタータイプへのマップ
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> ServiceIdToDefaultAdapterType { get; set; }

        /// <summary>
        /// 書込み時のDEKに対するパラメータリスト
        /// </summary>
        [JsonIgnore]
        public List<Parameter> DekParameterList { get; set; }

        /// <summary>
        /// カスタム設定に対するパラメータリスト
        /// </summary>
        [JsonProperty("component_configuration_list")]
        public List<Component> ComponentConfigurationList { get; set; }

        /// <summary>
        /// 設定変更欄を隠すかどうか
        /// </summary>
        [JsonProperty("hide_advanced_option")]
        public bool HideAdvancedOption { get; set; }

        /// <summary>
        /// パラメータの説明の表示の有無を定めるフラグ
        /// </summary>
        [JsonProperty("show_parameter_help")]
        public bool ShowParameterHelp { get; set; }

        /// <summary>
        /// テキストログ設定
        /// </summary>
        [JsonProperty("text_log")]
        public TextLog TextLogConfiguration { get; set; }

        /// <summary>
        /// Asfalisに関する機能（秘密分散を含む）を無効化するかどうか
        /// </summary>
        [JsonProperty("disable_asfalis_feature")]
        public bool DisableAsfalisFeature { get; set; }

        /// <summary>
        /// Asfalisによるライセンス認識機能を利用するかどうか。
        /// falseならば、Elysiumのライセンス認証機能を利用する。
        /// </summary>
        [JsonProperty("use_asfalis_feature")]
        public bool UseAsfalisFeature
        {
            // The backing field starts at true and the constructor leaves it alone, so a file that
            // omits use_asfalis_feature still turns this feature on.
            get => _useAsfalisFeature;
            set => _useAsfalisFeature = value;
        }

        /// <summary>
        /// UseAsfalisFeature の内部保持値。
        /// </summary>
        private bool _useAsfalisFeature = true;

        /// <summary>
        /// 追加で復号化したいケースのリスト
        /// </summary>
        [JsonProperty("additional_healing_list")]
        public List<AdditionalHealing> AdditionalHealingList { get; set; }

        /// <summary>
        /// ライセンス認証ボタンを無効化するフラグ
        /// </summary>
        [JsonProperty("is_elysium_license_configuration_disabled")]
        public bool IsElysiumLicenseConfigurationDisabled { get; set; }

        /// <summary>
        /// カスタマイズ用のDEK DLLパス
        /// </summary>
        [JsonProperty("oem_license_dll_path")]
        public string OemLicenseDllPath { get; set; }

        /// <summary>
        /// スクリプトのディレクトリパスを固定するためのパラメータ
        /// </summary>
        [JsonProperty("fixed_scenario_directory")]
        public string FixedScenarioDirectory { get; set; }

        /// <summary>
        /// 「その他の操作」を無効化するかどうか
        /// </summary>
        [JsonProperty("disable_more_options_cad")]
        public bool DisableMoreOptionsCad { get; set; }

        /// <summary>
        /// ファイルを指定して、データを取得する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="asfalisConfiguration">Asfalis Configuration</param>
        /// <returns>データ</returns>
        public static ApplicationConfiguration Deserialize(AsfalisConfiguration asfalisConfiguration, string filePath = null)
        {
            // 引数を省略したファイル名を利用する
            if (filePath == null)
            {
                // The settings file sits beside the assembly that holds this code, with a .json
                // extension. For example, C:\App\SettingUtilImpl.dll gives
                // C:\App\SettingUtilImpl.json.
                filePath = Path.ChangeExtension(Assembly.GetExecutingAssembly().Location, ".json");
            }

            // ファイル取得
            if (File.Exists(filePath))
            {
                // The try wraps reading, parsing and regrouping together, so a failure at any step
                // discards the partly built object and falls through to a default instance. An
                // empty file or the literal null parses to a null result; the property access
                // below then throws, and that is caught the same way.
                try
                {
                    // 内容の取得
                    ApplicationConfiguration applicationConfiguration =
                        JsonConvert.DeserializeObject<ApplicationConfiguration>(File.ReadAllText(filePath));

                    // 各CADに対するパラメータの取得
                    if (applicationConfiguration.ComponentConfigurationList != null
                       && applicationConfiguration.ComponentConfigurationList.Any())
                    {
                        // Components are applied in file order and every map write below uses the
                        // indexer. So when two components share a name or resolve to the same CAD
                        // ID, the later one overwrites the earlier one.
                        foreach (Component component in applicationConfiguration.ComponentConfigurationList)
                        {
                            // The reserved name "dek" routes its parameters to DekParameterList
                            // and skips the adapter lookup. It still falls through to the default
                            // adapter type step below.
                            if (component.Name == "dek")
                            {
                                applicationConfiguration.DekParameterList = component.Parameters;
                            }
                            else
                            {
                                // The component name is used directly as the service ID. This is
                                // the only way a component is tied to a CAD.
                                string serviceId = component.Name;
                                // The lookup returns the CAD ID and reports through isWriter
                                // whether the matched adapter writes or reads.
                                string cadId = asfalisConfiguration.FindAdapterCadIdByServiceId(serviceId, out bool? isWriter);
                                // A component whose service ID does not resolve to both a CAD ID
                                // and a writer/reader role has its parameters dropped. Its default
                                // adapter type is still recorded below.
                                if (cadId != null && isWriter != null)
                                {
                                    if (isWriter == true)
                                    {
                                        // The target dictionary already exists here:
                                        // Newtonsoft.Json builds the object through the default
                                        // constructor, and the JSON never overwrites these
                                        // JsonIgnore maps.
                                        applicationConfiguration.WriterCadIdToParameterList[cadId] = component.Parameters;
                                    }
                                    else
                                    {
                                        applicationConfiguration.ReaderCadIdToParameterList[cadId] = component.Parameters;
                                    }
                                }
                            }

                            // This runs for every component, including "dek", and keys the map by
                            // the raw component name. A component with a null name makes this
                            // dictionary write throw, and the catch then replaces the whole
                            // configuration with defaults.
                            if (component.DefaultAdapterType != null)
                            {
                                applicationConfiguration.ServiceIdToDefaultAdapterType[component.Name] = component.DefaultAdapterType;
                            }
                        }
                    }

                    // At this point the JSON-bound properties and the derived maps have all been
                    // filled, so the caller can use the object directly.
                    return applicationConfiguration;
                }
                catch
                {
                    // 解析に失敗した場合は空データを返す
                }
            }

            // デフォルトデータ
            return new ApplicationConfiguration();
        }

        // ----- コンストラクタ ---------------------------------------------

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public ApplicationConfiguration()
        {
            // Newtonsoft.Json also runs this constructor before it fills in properties. As a
            // result, the collections created here survive whenever the JSON omits their keys.
            // TextLogConfiguration, ComponentConfigurationList and the string properties are not
            // set here and stay null when absent.
            ReaderEnabledCadIdList = new List<string>();
            CommonEnvironmentVariable = new Dictionary<string, string>();
            WriterCadIdToParameterList = new Dictionary<string, List<Parameter>>();
            ReaderCadIdToParameterList = new Dictionary<string, List<Parameter>>();
            ServiceIdToDefaultAdapterType = new Dictionary<string, string>();
            DekParameterList = new List<Parameter>();
            HideAdvancedOption = false;
            AdditionalHealingList = new List<AdditionalHealing>();
            // Parameter help is shown unless the file sets show_parameter_help to false, while the
            // two other flags set here default to off.
            ShowParameterHelp = true;
            DisableMoreOptionsCad = false;
        }

        /// <summary>
        /// サービスIDからデフォルトアダプタータイプへ
        /// </summary>
        /// <param name="serviceId">サービスID</param>
        /// <returns>アダプタータイプ（未定義ならnull）</returns>
        public int? GetDefaultAdapterTypeForServiceId(string serviceId)
        {
            // The map is filled only by Deserialize, so a service missing from it yields null. A
            // null serviceId makes ContainsKey throw.
            if (ServiceIdToDefaultAdapterType.ContainsKey(serviceId))
            {
                string adapterType = ServiceIdToDefaultAdapterType[serviceId];
                // The match is exact and case-sensitive. For example, "legacy" gives 1, while
                // "Legacy" or any unlisted string skips every case and ends at the null return
                // below.
                switch (adapterType)
                {
                    case "default":
                        return 0;
                    case "legacy":
                        return 1;
                    case "fwb":
                        return 2;
                }
            }

            // Null means the service has no usable default adapter type configured, whether its
            // key is absent or its value unrecognized.
            return null;
        }

        // ----- ネストクラス -----------------------------------------------

        /// <summary>
        /// 追加の復号化対象ケースを定義するクラス
        /// </summary>
        public class AdditionalHealing
        {
            /// <summary>
            /// 参照時に用いるCAD ID
            /// </summary>
            [JsonProperty("reader_cad_id")]
            public string ReaderCadId { get; set; }

            /// <summary>
            /// 対象となる書込み者のCAD ID リスト
            /// </summary>
            [JsonProperty("writer_cad_id_list")]
            public List<string> WriterCadIdList { get; set; }
        }

        /// <summary>
        /// カスタム設定用の要素クラス
        /// </summary>
        public class Component
        {
            /// <summary>
            /// コンポーネント名
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// デフォルトのアダプタータイプ
            /// </summary>
            [JsonProperty("default_adapter_type")]
            public string DefaultAdapterType { get; set; }

            /// <summary>
            /// パラメータリスト
            /// </summary>
            public List<Parameter> Parameters { get; set; }
        }

        /// <summary>
        /// コンポーネント用のパラメータを設定するクラス
        /// </summary>
        public class Parameter
        {
            /// <summary>
            /// 参照キー名
            /// </summary>
            [JsonProperty("key_name")]
            public string KeyName { get; set; }

            /// <summary>
            /// 初期値
            /// </summary>
            [JsonProperty("value")]
            public string Value { get; set; }

            /// <summary>
            /// 編集を可能とするかどうか
            /// </summary>
            [JsonProperty("is_editable")]
            public bool IsEditable { get; set; }

            /// <summary>
            /// 設定欄に表示するかどうか
            /// </summary>
            [JsonProperty("is_visible")]
            public bool IsVisible { get; set; }

            /// <summary>
            /// パラメータを取得するCADID
            /// </summary>
            [JsonProperty("source_cad_id")]
            public string SourceCadId { get; set; }

            /// <summary>
            /// パラメータを格納するCADID
            /// </summary>
            [JsonProperty("target_cad_id")]
            public string TargetCadId { get; set; }
        }

        /// <summary>
        /// テキストログの設定を保持するクラス
        /// </summary>
        public class TextLog
        {
            /// <summary>
            /// テキストログを出力先にコピーしておくかどうか
            /// </summary>
            [JsonProperty("copy_to_output_directory")]
            public bool CopyToOutputDirectory { get; set; }

            /// <summary>
            /// テキストログの拡張子
            /// </summary>
            [JsonProperty("extension")]
            public string Extension { get; set; }
        }
    }
}
