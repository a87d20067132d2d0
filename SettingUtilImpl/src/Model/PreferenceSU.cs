/*
 * Provides one static entry point for loading, writing, copying, initializing and clearing
 * settings, and for version, path, visibility, logging and dialog-title queries. Many members
 * simply forward to PreferenceSUCommon. Others forward to helper objects that the static
 * constructor builds once and wires together, all sharing the same file-system, registry, role and
 * process accessors. The registry loader feeds the plain loader, which feeds the recursive loader
 * and the writer- and copier-side helpers, so construction order matters. The only state this
 * class changes after startup is the shared writer's RunAsAdmin flag, which RunAsAdmin sets and
 * IsSavedInSeparateProcess reads.
 */
using log4net;
using SettingUtilImpl.Model.UseCase;
using SettingUtilImpl.IO;
using System;
using System.Collections.Generic;

namespace SettingUtilImpl.Model
{
    public static class PreferenceSU
    {
        /// <summary>
        /// The key names are taken from the registry loader, so callers and that loader use the
        /// same strings.
        /// </summary>
        public static readonly string KeyAppName = PreferenceSUSettingsLoaderFromRegistry.KeyAppName;
        public static readonly string KeyAppVersion = PreferenceSUSettingsLoaderFromRegistry.KeyAppVersion;
        public static readonly string KeySettingUtility = PreferenceSUSettingsLoaderFromRegistry.KeySettingUtility;

        /// <summary>
        /// Static field initializers run before the static constructor body, so these accessors
        /// already exist when the constructor hands them to the helpers.
        /// </summary>
        static ISpecialDirectory SpecialDirectory { get; } = new SpecialDirectory();
        static IRoleChecker RoleChecker { get; } = new RoleChecker();

        static IFileSystemAccessor FileAccessor { get; } = new FileSystemAccessor();
        static IRegistryAccessor RegistryAccessor { get; } = new RegistryAccessor();
        static IProcessRunner ProcessRunner { get; } = new ProcessRunnerLite();

        /// <summary>
        /// These are get-only, so the static constructor is the only place that can replace these
        /// nulls with the real helper instances.
        /// </summary>
        static PreferenceSUSettingsLoader SettingsLoader { get; } = null;
        static PreferenceSUSettingsWriter SettingsWriter { get; } = null;
        static PreferenceSUSettingsLoaderRecursively SettingsLoaderRecursively { get; } = null;
        static PreferenceSUSettingsCopier SettingsCopier { get; } = null;
        static PreferenceSUSettingsInitializer Initializer { get; } = null;
        static PreferenceSUSettingsClearer SettingsClearer { get; } = null;
        static PreferenceSUComponentDirectoryGetter ComponentDirectoryGetter { get; } = null;
        static PreferenceSULogRootDirectoryGetter LogRootDirectoryGetter { get; } = null;
        static PreferenceSUSettingsReaderFromJsonFile SettingsReaderFromJsonFile { get; } = null;
        static PreferenceSUSettingsWriterFromJsonFile SettingsWriterFromJsonFile { get; } = null;
        static PreferenceSUSettingsLoaderFromRegistry SettingsLoaderFromRegistry { get; } = null;

        static PreferenceSU()
        {
            // This is built first because the plain loader below takes it. Each later helper
            // likewise receives only objects created on earlier lines, so moving a line above its
            // dependencies would pass null into a constructor.
            SettingsLoaderFromRegistry = new PreferenceSUSettingsLoaderFromRegistry(SpecialDirectory, RegistryAccessor);
            SettingsLoader = new PreferenceSUSettingsLoader(FileAccessor, SettingsLoaderFromRegistry);
            SettingsWriter = new PreferenceSUSettingsWriter(FileAccessor, RoleChecker, ProcessRunner);
            // The recursive loader wraps the plain loader, and the component-directory, log-root
            // and JSON-reader helpers all receive this one instance.
            SettingsLoaderRecursively = new PreferenceSUSettingsLoaderRecursively(SettingsLoader);
            SettingsCopier = new PreferenceSUSettingsCopier(FileAccessor, SettingsWriter);
            // The latest-settings copier is kept only as a local because the initializer is its
            // sole consumer here.
            var copier = new PreferenceSULatestSettingsCopier(FileAccessor, SettingsLoader, SettingsWriter);
            Initializer = new PreferenceSUSettingsInitializer(SettingsWriter, copier);
            SettingsClearer = new PreferenceSUSettingsClearer(FileAccessor);
            ComponentDirectoryGetter = new PreferenceSUComponentDirectoryGetter(SettingsLoaderRecursively);
            LogRootDirectoryGetter = new PreferenceSULogRootDirectoryGetter(SettingsLoaderRecursively);
            SettingsReaderFromJsonFile = new PreferenceSUSettingsReaderFromJsonFile(SettingsLoader, SettingsLoaderRecursively);
            SettingsWriterFromJsonFile = new PreferenceSUSettingsWriterFromJsonFile(FileAccessor, SettingsLoader, SettingsWriter);
        }

        internal static string Company => PreferenceSUCommon.Company;
        internal static PreferenceSUCommon.SeriesInfo Series => PreferenceSUCommon.Series;

        /// <summary>
        /// Empty-string defaults are passed through unchanged, and PreferenceSUCommon decides what
        /// an empty value means.
        /// </summary>
        public static void SetCompanyAndSeries(string company = "", string series = "")
        {
            PreferenceSUCommon.SetCompanyAndSeries(company, series);
        }

        /// <summary>
        /// These paths are read from PreferenceSUCommon on each access and are not stored in this
        /// class.
        /// </summary>
        public static string SettingUtilExePath => PreferenceSUCommon.SettingUtilExePath;
        public static string ClientUtilityExePath => PreferenceSUCommon.ClientUtilityExePath;
        public static string RzlStatExePath => PreferenceSUCommon.RzlStatExePath;

        public static string CreateArgument(string appName, string appVersion)
        {
            return PreferenceSUCommon.CreateArgument(appName, appVersion);
        }

        /// <summary>
        /// This is computed by PreferenceSUCommon on each read, and GetLogRootDirectory below
        /// depends on LatestVersion.
        /// </summary>
        public static IEnumerable<AppVersion> InstalledVersions => PreferenceSUCommon.InstalledVersions;
        public static AppVersion LatestVersion => PreferenceSUCommon.LatestVersion;
        public static AppVersion Version(string appVersion) => PreferenceSUCommon.Version(appVersion);
        public static AppVersion VersionFromRegistry(string regVersion) => PreferenceSUCommon.VersionFromRegistry(regVersion);

        public static bool IsVisibleItem(string appName, string itemName)
        {
            return PreferenceSUCommon.IsVisibleItem(appName, itemName);
        }

        public static bool ContainsCadIdInVisibleItem(string appName, string itemName, string cadId)
        {
            return PreferenceSUCommon.ContainsCadIdInVisibleItem(appName, itemName, cadId);
        }

        public static bool ContainsKeyInVisibleItem(string appName, string itemName)
        {
            return PreferenceSUCommon.ContainsKeyInVisibleItem(appName, itemName);
        }

        /// <summary>
        /// This property is write-only here. It changes the flag on the single shared writer, which
        /// WriteSettings, the copier, the initializer and the JSON writer all use, and which
        /// IsSavedInSeparateProcess reads.
        /// </summary>
        public static bool RunAsAdmin
        {
            set
            {
                SettingsWriter.RunAsAdmin = value;
            }
        }

        public static bool IsSavedInSeparateProcess
        {
            get
            {
                // This is true only when RunAsAdmin is not true and the writer does not report the
                // administrator role. For example, RunAsAdmin false with a non-admin role gives
                // true, while either one being true gives false. The null-conditional makes a null
                // writer give true as well.
                return (SettingsWriter?.RunAsAdmin != true) && (SettingsWriter?.IsRoleAdministrator != true);
            }
        }

        public static string GetSettingsDirectory(int user, string appName, string appVersion)
        {
            return PreferenceSUCommon.GetSettingsDirectory(user, appName, appVersion);
        }

        public static string GetThirdPartyNoticesPath(string version)
        {
            return PreferenceSUCommon.GetThirdPartyNoticesPath(version);
        }

        public static string GetComponentDirectory(int user, string appName, string appVersion)
        {
            // This lookup goes through the recursive loader that the static constructor passed to
            // the component-directory getter.
            return ComponentDirectoryGetter.GetComponentDirectory(user, appName, appVersion);
        }

        public static bool LoadSettingsRecursively(int user, string appName, string appVersion, out PreferenceSUData pref)
        {
            return SettingsLoaderRecursively.LoadSettingsRecursively(user, appName, appVersion, out pref);
        }

        public static bool LoadSettings(int user, string appName, string appVersion, DateTime time, out PreferenceSUData pref, out DateTime newTime)
        {
            // The time argument and the newTime result are passed straight through to the loader.
            return SettingsLoader.LoadSettings(user, appName, appVersion, time, out pref, out newTime);
        }

        public static bool WriteSettings(int user, string appName, string appVersion, PreferenceSUData pref, out DateTime newTime)
        {
            return SettingsWriter.WriteSettings(user, appName, appVersion, pref, out newTime);
        }

        public static bool WriteSettingsFromJsonFile(int user, string appName, string appVersion, string fromJson)
        {
            // The JSON writer shares the same loader and writer instances used by LoadSettings and
            // WriteSettings.
            return SettingsWriterFromJsonFile.WriteSettingsFromJsonFile(user, appName, appVersion, fromJson);
        }

        public static bool ReadSettingsFromJsonFile(int user, string appName, string appVersion, bool recursive, string jsonFile)
        {
            // The JSON reader was given both the plain and the recursive loader, and the recursive
            // flag is passed to it unchanged.
            return SettingsReaderFromJsonFile.ReadSettingsFromJsonFile(user, appName, appVersion, recursive, jsonFile);
        }

        public static bool Initialize(InitializeArguments input)
        {
            // The initializer writes through the shared writer and uses the latest-settings copier
            // created only for it in the static constructor.
            return Initializer.Initialize(input);
        }

        public static bool Clear(int user, string appName, string appVersion)
        {
            return SettingsClearer.Clear(user, appName, appVersion);
        }

        public static bool CopySettings(int user, string appVersion, string settingFileSource, string settingFileSourceSL)
        {
            // The copier holds the same writer instance as WriteSettings, so it sees the same
            // RunAsAdmin flag.
            return SettingsCopier.CopySettings(user, appVersion, settingFileSource, settingFileSourceSL);
        }

        public static void PrepareCadStartupCommandExecute(string appName, string version, bool saveToAllUser)
        {
            PreferenceSUCommon.PrepareCadStartupCommandExecute(appName, version, saveToAllUser);
        }

        public static string GetLogRootDirectory()
        {
            // The arguments are fixed: user type -1 and a null app name go to the log-root getter
            // unchanged.
            int userType = -1;
            string appName = null;
            // LatestVersion must be non-null when this runs, because its File value is read
            // directly.
            string version = LatestVersion.File;
            return LogRootDirectoryGetter.GetLogRootDirectory(userType, appName, version);
        }

        public static ILog GetLogger(string typeString)
        {
            // Each call resolves the log root again through GetLogRootDirectory instead of caching
            // it, so every logger request repeats that lookup.
            return PreferenceSUCommon.GetLogger(typeString, GetLogRootDirectory());
        }

        public static ILog GetLogger(Type type)
        {
            return PreferenceSUCommon.GetLogger(type, GetLogRootDirectory());
        }

        /// <summary>
        /// 製品情報取得
        /// </summary>
        /// <param name="appName">product name</param>
        /// <param name="appVersion">product version</param>
        /// <param name="productVersion">out product version string</param>
        /// <returns>if getting product version is success or not</returns>
        public static bool GetProductVersion(string appName, string appVersion, out string productVersion)
        {
            return SettingsLoaderFromRegistry.GetProductVersion(appName, appVersion, out productVersion);
        }

        /// <summary>
        /// Registry読み込み
        /// key=UninstallKeyNameでsuccess固定です。for SL-CL(SetupUtility), SetupParam(SetupHelper) compatibility
        /// </summary>
        /// <param name="regKeyNames">key for each product in registry</param>
        /// <param name="productInfos">product infomation dictionary</param>
        /// <returns>true if registry values can be read</returns>
        public static bool GetProductInfo(string[] regKeyNames, out Dictionary<string, string>[] productInfos)
        {
            return SettingsLoaderFromRegistry.GetProductInfo(regKeyNames, out productInfos);
        }

        /// <summary>
        /// シナリオフォルダディレクトリを追加(作成)します.
        /// </summary>
        public static bool AddScenarioDirectory(int user, string appName, string appVersion,
            string scenarioLabel, string scenarioDir, string csvFilePath)
        {
            // A new manager is created for each call and then discarded, so this class keeps
            // nothing about scenario directories between calls.
            var manager = new PreferenceSUScenarioDirectoryManager(user, appName, appVersion);
            return manager.AddScenarioDirectory(scenarioLabel, scenarioDir, csvFilePath);
        }

        /// <summary>
        /// シナリオフォルダディレクトリを削除します.
        /// </summary>
        public static bool RemoveScenarioDirectory(int user, string appName, string appVersion, string label)
        {
            // Like AddScenarioDirectory, this call uses its own short-lived manager.
            var manager = new PreferenceSUScenarioDirectoryManager(user, appName, appVersion);
            return manager.RemoveScenarioDirectory(label);
        }

        public static string LocaleEnglish => "en-US";

        public static string GetPreferenceDialogTitle(string appName, bool forAllUser, bool licenseOnly = false)
        {
            // Each label carries its own trailing space only when it is shown, so a hidden part
            // leaves no gap. The app name is shown only if it is both visible and non-empty.
            string appLabel = (IsVisibleItem(appName, VisibleItems.keyApplicationName) && !string.IsNullOrEmpty(appName))
                ? appName + " " : "";
            string seriesLabel = (IsVisibleItem(appName, VisibleItems.keySeriesName) && !string.IsNullOrEmpty(Series.Display))
                ? Series.Display + " " : "";
            // licenseOnly takes precedence, and forAllUser matters only when licenseOnly is false.
            string settingLabel = licenseOnly
                ? Properties.Resources.LicenseSetting
                : (forAllUser ? Properties.Resources.CommonSystemSettings : Properties.Resources.CommonUserSettings);
            // The order is series, then app, then setting. For example, series display "S" and app
            // "A", both visible, with forAllUser true, give "S A " followed by the
            // CommonSystemSettings text. With both hidden, the result is that text alone.
            return seriesLabel + appLabel + settingLabel;
        }
    }
}
