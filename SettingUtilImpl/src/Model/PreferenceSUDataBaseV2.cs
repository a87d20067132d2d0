/*
 * Holds the settings values in a second layout. Compared with PreferenceSUDataBaseV1, it adds
 * FormatVersion, a custom component directory, a license file, log and definition directories, a
 * length unit, a language and a list of labelled scenario directories, and it has no single
 * ScenarioDirectory string. The nested types describe CAD configuration, install-directory and
 * scenario entries. The constructor creates the CAD-id maps and two of the three lists empty
 * before any values are assigned.
 */
using System.Collections.Generic;

namespace SettingUtilImpl.Model
{
    public class PreferenceSUDataBaseV2
    {
        /// <summary>
        /// This has the same key text as the constant in PreferenceSUDataBaseV1.
        /// </summary>
        public const string KeyCadInstallDir = "CadInstallDir";

        /// <summary>
        /// This is a plain int, so an instance that never sets it reports 0. Unlike the nullable
        /// options, it cannot express an unset value.
        /// </summary>
        public int FormatVersion { get; set; }
        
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
            /// ParameterDictionary starts empty rather than null. WriterAdapterType and
            /// ReaderAdapterType default to 0 and IsEnabled to false.
            /// </summary>
            public CadConfiguration()
            {
                ParameterDictionary = new Dictionary<string, string>();
            }

        }
        /// <summary>
        /// The constructor creates this list empty, but the public setter can replace it, including
        /// with null.
        /// </summary>
        public List<CadConfiguration> CadConfigurationList { get; set; }

        /// <summary>
        /// インストール先ディレクトリ
        /// </summary>
        public class AppInstallDirectory
        {
            /// <summary>
            /// Only this three-argument constructor exists, so each entry is created with its app
            /// name, version and directory. All three stay settable afterwards.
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
        /// カスタムコンポーネントのディレクトリ
        /// </summary>
        public string CustomComponentDirectory { get; set; }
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
        /// ライセンスファイル
        /// </summary>
        public string LicenseFile { get; set; }
        /// <summary>
        /// コンポーネントの環境設定変数
        /// </summary>
        public string EnvironmentVariables { get; set; }
        /// <summary>
        /// ロギング情報を発行するディレクトリ
        /// </summary>
        public string LogDirectory { get; set; }
        /// <summary>
        /// ロギング情報を発行するルートディレクトリ
        /// </summary>
        public string LogRootDirectory { get; set; }
        /// <summary>
        /// ユーザ定義コンポーネントのディレクトリ
        /// </summary>
        public string DefinitionDirectory { get; set; }                
        /// <summary>
        /// 単位系の設定
        /// </summary>
        public int? LengthUnit { get; set; }
        /// <summary>
        /// 言語の設定
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// シナリオフォルダ管理用
        /// </summary>
        public class ScenarioInfo
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="label">表示ラベル</param>
            /// <param name="path">シナリオフォルダのパス</param>
            public ScenarioInfo(string label, string path)
            {
                // The label and path are stored exactly as given, with no check for null, empty or
                // duplicate values.
                Label = label;
                Path = path;
            }
            /// <summary>
            /// 表示ラベル
            /// </summary>
            public string Label { get; set; }
            /// <summary>
            /// シナリオフォルダのパス
            /// </summary>
            public string Path { get; set; }
        }

        /// <summary>
        /// This is a public field rather than a property, and the constructor does not create it.
        /// It stays null until assigned, so code adding a ScenarioInfo must create the list first.
        /// </summary>
        public List<ScenarioInfo> ScenarioDirectoryList;

        /// <summary>
        /// This creates the four CAD-id maps and the configuration and install-directory lists
        /// empty. ScenarioDirectoryList, the strings and the nullable integers stay null,
        /// FormatVersion stays 0, and the two nullable bool options keep their true initializers.
        /// </summary>
        public PreferenceSUDataBaseV2()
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
