namespace SettingUtilImpl.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して、.resx ファイルから自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SettingUtilImpl.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、現在のスレッドの CurrentUICulture プロパティをすべてのリソース参照に対してオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   (3DEXPERIENCE SUITE について) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string About3DxSUITE {
            get {
                return ResourceManager.GetString("About3DxSUITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (ライセンス情報) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string AboutLicenses {
            get {
                return ResourceManager.GetString("AboutLicenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Apply) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (CAD Version) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CadVersion {
            get {
                return ResourceManager.GetString("CadVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Specify the environment file path(CATEnv_* under CATIAV5).) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CatiaV5EnvFilePath {
            get {
                return ResourceManager.GetString("CatiaV5EnvFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Specify the environment file path (CATEnv_* under CATIAV6).) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CatiaV6EnvFilePath {
            get {
                return ResourceManager.GetString("CatiaV6EnvFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Clear settings)に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string ClearSettings {
            get {
                return ResourceManager.GetString("ClearSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Common system settings)に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CommonSystemSettings {
            get {
                return ResourceManager.GetString("CommonSystemSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Common user settings)に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CommonUserSettings {
            get {
                return ResourceManager.GetString("CommonUserSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Component) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Component {
            get {
                return ResourceManager.GetString("Component", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Component directory) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string ComponentDirectory {
            get {
                return ResourceManager.GetString("ComponentDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Component timeout (sec)) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string ComponentTimeout {
            get {
                return ResourceManager.GetString("ComponentTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (There are multiple Scenario Setting (Interactive/Automatic/)s in the library directory.
        ///
        ///Actually, only the multiple scenario settings of the same (reader or writer) can be specified. Are you sure you want to switch Scenario Setting (Interactive/Automatic/)?) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string ConfirmVersionSwitchingText {
            get {
                return ResourceManager.GetString("ConfirmVersionSwitchingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Create shortcut in desktop) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CreateShortcutInDesktop {
            get {
                return ResourceManager.GetString("CreateShortcutInDesktop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Create shortcut in progream menu) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CreateShortcutInProgramMenu {
            get {
                return ResourceManager.GetString("CreateShortcutInProgramMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Failed to execute exe file for preprocessing.) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Creo2VpsPreExeFailed {
            get {
                return ResourceManager.GetString("Creo2VpsPreExeFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Custom component directory) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string CustomComponentDirectory {
            get {
                return ResourceManager.GetString("CustomComponentDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (3DEXPERIENCE プロダクト) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string E3DsProduct {
            get {
                return ResourceManager.GetString("E3DsProduct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Edit) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Failed to get license status.) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string FailedToGetLicenseStatus {
            get {
                return ResourceManager.GetString("FailedToGetLicenseStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (File path) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string FilePath {
            get {
                return ResourceManager.GetString("FilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Help) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Label) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Label {
            get {
                return ResourceManager.GetString("Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use default CAD Version for non-CAD application) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LabelDefaultCadVersionForScenario {
            get {
                return ResourceManager.GetString("LabelDefaultCadVersionForScenario", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use the default adapter (Legacy)) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LabelUseDefaultLegacyAdapter {
            get {
                return ResourceManager.GetString("LabelUseDefaultLegacyAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use the default adapter (New)) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LabelUseDefaultNewAdapter {
            get {
                return ResourceManager.GetString("LabelUseDefaultNewAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use ELYBdtr_exe) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LabelUseLegacyAdapter {
            get {
                return ResourceManager.GetString("LabelUseLegacyAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use ELYBdtr_fwb_exe) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LabelUseNewAdapter {
            get {
                return ResourceManager.GetString("LabelUseNewAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Length unit) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LengthUnit {
            get {
                return ResourceManager.GetString("LengthUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (License file) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LicenseFile {
            get {
                return ResourceManager.GetString("LicenseFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (License Setting) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LicenseSetting {
            get {
                return ResourceManager.GetString("LicenseSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (License Status) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LicenseStatus {
            get {
                return ResourceManager.GetString("LicenseStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Locale) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Locale {
            get {
                return ResourceManager.GetString("Locale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Log root directory) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string LogRootDirectory {
            get {
                return ResourceManager.GetString("LogRootDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Click the button to check the command prompt window environment variables of your current login user.
        ///ex. 3DEXPERIENCE proxy settings
        /// &quot;HTTP_PROXY&quot;=http://host.fullyqualifieddomainname:80
        /// &quot;HTTPS_PROXY&quot;=https://host.fullyqualifieddomainname:443) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string MessageEnvironmentVariableSample {
            get {
                return ResourceManager.GetString("MessageEnvironmentVariableSample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (An error occurred.) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string MessageErrorOccurred {
            get {
                return ResourceManager.GetString("MessageErrorOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Set license strings separated by semicolons. 
        ///Example: CADrareZa_xxx;SW_yyy) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string MessageLicenseStringSample {
            get {
                return ResourceManager.GetString("MessageLicenseStringSample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Custom dat path) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string NxCustomDatPath {
            get {
                return ResourceManager.GetString("NxCustomDatPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (On memory mode) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string OnMemoryMode {
            get {
                return ResourceManager.GetString("OnMemoryMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Optimizer) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Optimizer {
            get {
                return ResourceManager.GetString("Optimizer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Prepare CAD application startup process) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string PrepareCadStartup {
            get {
                return ResourceManager.GetString("PrepareCadStartup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Save previous translation option) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string SavePreviousTranslationOption {
            get {
                return ResourceManager.GetString("SavePreviousTranslationOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Scenario Setting (Interactive/Automatic)) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string Scenario {
            get {
                return ResourceManager.GetString("Scenario", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Scenario directory) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string ScenarioDirectory {
            get {
                return ResourceManager.GetString("ScenarioDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Timeout) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string TimeoutTab {
            get {
                return ResourceManager.GetString("TimeoutTab", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use English on error message or warning message) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string UseEnglish {
            get {
                return ResourceManager.GetString("UseEnglish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (Use standalone of dataplore adapter) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string UseStandaloneAdapter {
            get {
                return ResourceManager.GetString("UseStandaloneAdapter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   (On memory mode (only for translation from NX to CATIA V5)) に類似した型指定されていないリソースを検索します。
        /// </summary>
        public static string WriterOnMemoryMode {
            get {
                return ResourceManager.GetString("WriterOnMemoryMode", resourceCulture);
            }
        }
    }
}
