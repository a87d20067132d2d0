/*
 * Holds process-wide static state: the current company and series names and the accessors for
 * special folders, files, the version list and the visible-items list. Settings paths, log paths
 * and registry keys are rebuilt from Company and Series on every read. SetCompanyAndSeries
 * therefore moves all of them at once and also rebuilds the version list accessor under the new
 * registry root. Logging is configured once, by whichever of InitializeLogger, GetLogger or the
 * Logger property runs first. Later calls, even with another log root, keep that first
 * configuration. UpdatePreference applies command-line style options to loaded preference data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Elysium.ApplicationBase;
using Elysium.ApplicationUtility;
using Elysium.ApplicationUtility.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using SettingUtilImpl.IO;
using SettingUtilImpl.Model.UseCase;
using SettingUtilImpl.ViewModel;

namespace SettingUtilImpl.Model;

internal static class PreferenceSUCommon
{
    #region 定義

    internal const string FileNamePreference = "preference.json";

    internal const string FileNamePreferenceV1 = "preference_v1.json";

    internal const string FileNamePreferenceSLV1 = "sl_preference_v1.json";

    internal const string FileNameUserEnvironment = "user_environment.bat";

    private const string companyDefault = "Elysium";

    private const string seriesDisplayDefault = "3D-SUITE";

    private const string seriesPathDefault = "3DxSUITE";

    #endregion

    #region CONST

    internal static string Company { get; private set; } = companyDefault;

    /// <summary>
    /// Constructed with null, so it starts as the default series (default display and path names),
    /// matching the default company.
    /// </summary>
    internal static SeriesInfo Series { get; private set; } = new(null);

    #endregion

    #region フィールド
    private static string? _definitionDirectoryForTestOnly = null;

    private static string? _logRootDirectory;

    private static bool _initializedLogger = false;

    private static Level? _loglevel;

    private static ILog? _logger;

    private static ISpecialDirectory SpecialDirectory { get; set; } = null!;

    private static IFileSystemAccessor FileAccessor { get; set; } = null!;

    private static VersionListAccessor VersionListAccessor { get; set; } = null!;

    private static VisibleItemsListAccessor VisibleItemsListAccessor { get; set; } = null!;

    #endregion

    #region コンストラクタ

    /// <summary>
    /// Static field initializers run before this constructor, so Company and Series already hold
    /// their defaults when RegKeyRoot is read during accessor setup.
    /// </summary>
    static PreferenceSUCommon()
    {
        SetDefaultAccessors();
    }

    #endregion

    #region 保守用

    /// <summary>
    /// accessorデフォルト生成
    /// </summary>
    private static void SetDefaultAccessors()
    {
        SetSpecialDirectory(new SpecialDirectory());
        SetFileSystemAccessor(new FileSystemAccessor());
        // The version list gets RegKeyRoot as it stands now, the default company and series;
        // SetCompanyAndSeries rebuilds it for another product.
        SetVersionListAccessor(new VersionListAccessor(SpecialDirectory, FileAccessor, new RegistryAccessor(), RegKeyRoot));
        SetVisibleItemsListAccessor(new VisibleItemsListAccessor(SpecialDirectory, FileAccessor));
    }

    /// <summary>
    /// 特殊フォルダアクセサをセットする（for テスト用途）
    /// </summary>
    /// <param name="specialDirectory"></param>
    private static void SetSpecialDirectory(ISpecialDirectory specialDirectory)
    {
        SpecialDirectory = specialDirectory;
    }

    /// <summary>
    /// ファイルアクセサをセットする（for テスト用途）
    /// </summary>
    /// <param name="accessor"></param>
    private static void SetFileSystemAccessor(IFileSystemAccessor accessor)
    {
        FileAccessor = accessor;
    }

    /// <summary>
    /// バージョン一覧取得アクセサをセットする
    /// </summary>
    /// <param name="accessor"></param>
    private static void SetVersionListAccessor(VersionListAccessor accessor)
    {
        VersionListAccessor = accessor;
    }

    /// <summary>
    /// 可視アイテムアクセサをセットする
    /// </summary>
    /// <param name="accessor"></param>
    private static void SetVisibleItemsListAccessor(VisibleItemsListAccessor accessor)
    {
        VisibleItemsListAccessor = accessor;
    }
    #endregion

    #region 内部

    /// <summary>
    /// Only 1 and 2 select a per-user scope; every other value, including 0 and -1, falls to
    /// AllUser.
    /// </summary>
    private static UserScope GetUserScope(int iUser)
    {
        return iUser switch
        {
            1 => UserScope.UserSpecific,
            2 => UserScope.LocallyBoundUserSpecific,
            _ => UserScope.AllUser
        };
    }

    /// <summary>
    /// Returns a leading backslash plus the series path, or nothing when the series path is empty,
    /// so CompanyAndSeriesPath then becomes the bare company, e.g. "SOFTWARE\C" for company C with
    /// no series.
    /// </summary>
    private static string SeriesPath
    {
        get
        {
            if (!string.IsNullOrEmpty(Series.Path))
                return @"\" + Series.Path;

            return string.Empty;
        }
    }

    private static string CompanyAndSeriesPath => Company + SeriesPath;

    private static string CommonPath => CompanyAndSeriesPath + @"\Config";

    private static string LogDefaultPath => CompanyAndSeriesPath + @"\Logs";

    internal static string RegKeyRoot => @"SOFTWARE\" + CompanyAndSeriesPath;

    internal static string RegKeySettingUtil => RegKeyRoot + @"\SettingUtility";

    internal const string regKeyLicPort = "ElySecPort";

    internal const string regKeyLicServer = "ElySecServer";

    internal const string regKeyScenarioDir = "ScenarioFolder";

    internal const string regKeyLocation = "Location";

    internal const string regKeyProductVersion = "ProductVersion";

    internal const string regKeyComponent = "Component";

    internal const string regKeyPlugin = "Plugin";
    #endregion

    #region 外部に対して

    /// <summary>
    /// Four cases: both empty gives the default company and default series. A company alone gives
    /// an empty series, so paths stop at the company. A series alone keeps the default company.
    /// Both given use both.
    /// </summary>
    public static void SetCompanyAndSeries(string company = "", string series = "")
    {
        Company = string.IsNullOrEmpty(company) ? companyDefault : company;

        if (string.IsNullOrEmpty(series) && !string.IsNullOrEmpty(company))
            Series = new SeriesInfo();
        else
            Series = new SeriesInfo(series);

        // The version list reads under RegKeyRoot, which has just changed, so it is rebuilt here;
        // the other accessors do not depend on company or series.
        SetVersionListAccessor(new VersionListAccessor(SpecialDirectory, FileAccessor, new RegistryAccessor(), RegKeyRoot));

        // The first use of Logger here initializes logging, if nothing initialized it earlier.
        Logger.Info($"company = {Company}, series = {Series}");
    }

    /// <summary>
    /// True only when company, series path and series display all equal the defaults; SeriesInfo
    /// maps either default series name to that same pair.
    /// </summary>
    public static bool Is3DxSUITE()
    {
        return Company == companyDefault && Series.Path == seriesPathDefault && Series.Display == seriesDisplayDefault;
    }

    public static string SettingUtilExePath => Path.Combine(SpecialDirectory.SettingUtilDirectory, "SettingUtil.exe");

    /// <summary>
    /// An environment variable override wins; otherwise the utility is expected beside
    /// SettingUtil.exe.
    /// </summary>
    public static string ClientUtilityExePath =>
        Environment.GetEnvironmentVariable("ELY_LIC_CLIENT_UTILITY_FILE")
        ?? Path.Combine(Directory.GetParent(SettingUtilExePath)!.FullName, "ClientUtility.exe");

    public static string RzlStatExePath => Path.Combine(SpecialDirectory.SettingUtilDirectory, "rzlstat.exe");

    /// <summary>
    /// Each non-empty value adds a leading space and a /Name:"value" switch; with all values empty
    /// the result is an empty string.
    /// </summary>
    public static string CreateArgument(string appName, string appVersion)
    {
        string? arguments = "";

        if (!string.IsNullOrEmpty(Company))
            arguments += " /Company:\"" + Company + "\"";

        if (!string.IsNullOrEmpty(Series.Display))
            arguments += " /Series:\"" + Series.Display + "\"";

        if (!string.IsNullOrEmpty(appName))
            arguments += " /AppName:\"" + appName + "\"";

        if (!string.IsNullOrEmpty(appVersion))
            arguments += " /AppVersion:\"" + appVersion + "\"";

        return arguments;
    }

    public static IEnumerable<AppVersion> Versions => VersionListAccessor.Versions;

    public static IEnumerable<AppVersion> InstalledVersions => VersionListAccessor.InstalledVersions;

    public static AppVersion LatestVersion => VersionListAccessor.LatestVersion;

    public static AppVersion Version(string appVersion) => VersionListAccessor.Version(appVersion);

    public static AppVersion VersionFromRegistry(string regVersion) => VersionListAccessor.VersionFromRegistry(regVersion);

    public static bool IsVisibleItem(string appName, string itemName) => VisibleItemsListAccessor.IsVisible(appName, itemName);

    public static bool ContainsCadIdInVisibleItem(string appName, string itemName, string cadId) => VisibleItemsListAccessor.ContainsCadId(appName, itemName, cadId);

    public static bool ContainsKeyInVisibleItem(string appName, string itemName) => VisibleItemsListAccessor.ContainsKey(appName, itemName);

    /// <summary>
    /// Example: user 1 and app A with a version gives AppdataPath\Company\Series\Config\A\ followed
    /// by that version's File name from the version list.
    /// </summary>
    public static string GetSettingsDirectory(int user, string? appName, string? appVersion)
    {
        return Path.Combine(GetRootDirectory(user), CommonPath, GetAppNameVersionDirectory(appName, appVersion));
    }

    private static string GetRootDirectory(int user)
    {
        return GetUserScope(user) switch
        {
            UserScope.UserSpecific => SpecialDirectory.AppdataPath,
            UserScope.LocallyBoundUserSpecific => SpecialDirectory.LocalPath,
            UserScope.AllUser => SpecialDirectory.PublicPath,
            _ => ""
        };
    }

    /// <summary>
    /// An empty app name becomes "Common" under the default company and series and stays empty
    /// otherwise. A non-empty version adds a subdirectory looked up in the version list.
    /// </summary>
    public static string GetAppNameVersionDirectory(string? appName, string? appVersion)
    {
        string? appDir = string.IsNullOrEmpty(appName) ? Is3DxSUITE() ? "Common" : "" : appName;
        if (!string.IsNullOrEmpty(appVersion))
            appDir = Path.Combine(appDir ?? "", Version(appVersion).File);

        return appDir ?? "";
    }

    /// <summary>
    /// ユーザーが設定したパスをきれいにする
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static string? NormalizePath(string? path)
    {
        // Null or empty input is returned unchanged; anything else goes through Path.GetFullPath,
        // which resolves ".." segments and anchors relative paths at the current directory.
        if (string.IsNullOrEmpty(path))
            return path;

        return Path.GetFullPath(path);
    }

    public static string? GetThirdPartyNoticesPath(string version)
    {
        // Resolved relative to the SettingUtil directory: ..\Doc\third_party_notices.html, or
        // ..\Doc\<version>\third_party_notices.html when a version is given.
        string relativePath = string.IsNullOrEmpty(version) ? @"..\Doc" : @"..\Doc\" + version;
        return NormalizePath(Path.Combine(SpecialDirectory.SettingUtilDirectory, relativePath, "third_party_notices.html"));
    }

    public static string? GetDefinitionDirectory(string? version)
    {
        // When the test-only override is set, it is returned for every version.
        if (_definitionDirectoryForTestOnly is not null)
            return _definitionDirectoryForTestOnly;

        string relativePath = Path.Combine("..", "config", version ?? "");
        return NormalizePath(Path.Combine(SpecialDirectory.SettingUtilDirectory, relativePath));
    }

    private static string GetDefaultLogRootDirectory(int user)
    {
        return Path.Combine(GetRootDirectory(user), LogDefaultPath);
    }

    /// <summary>
    /// An explicit log root replaces the default root; the app and version subdirectory is appended
    /// in both cases.
    /// </summary>
    public static string GetLogDirectory(string? logRootDirectory, int user, string? appName, string? appVersion)
    {
        return Path.Combine(
            string.IsNullOrEmpty(logRootDirectory) ? GetDefaultLogRootDirectory(user) : logRootDirectory,
            GetAppNameVersionDirectory(appName, appVersion)
        );
    }

    /// <summary>
    /// 設定ファイル名
    /// </summary>
    internal static string GetPreferenceFileName(int user, string? appName, string? appVersion)
    {
        return GetSettingsDirectory(user, appName, appVersion) + "\\" + FileNamePreference;
    }

    /// <summary>
    /// 設定ファイル名V1
    /// </summary>
    internal static string GetPreferenceFileNameV1(int user, string? appName, string? appVersion)
    {
        return GetSettingsDirectory(user, appName, appVersion) + "\\" + FileNamePreferenceV1;
    }

    /// <summary>
    /// 設定ファイル名SLV1
    /// </summary>
    internal static string GetPreferenceFileNameSLV1(int user, string? appName, string? appVersion)
    {
        return GetSettingsDirectory(user, appName, appVersion) + "\\" + FileNamePreferenceSLV1;
    }

    /// <summary>
    /// 環境構築ファイル名
    /// </summary>
    internal static string GetUserEnvironmentFileName(int user, string? appName, string? appVersion)
    {
        return GetSettingsDirectory(user, appName, appVersion) + "\\" + FileNameUserEnvironment;
    }

    /// <summary>
    /// Bundles the derived paths for one user, app and version so callers get them all from the
    /// same Company and Series state.
    /// </summary>
    public static PreferenceSUData.DefinedPath CreateSUPreferenceDataDefinedPath(int user, string appName, string appVersion)
    {
        return new PreferenceSUData.DefinedPath()
        {
            SettingDirectory = GetSettingsDirectory(user, appName, appVersion),
            ThirdPartyNoticesPath = GetThirdPartyNoticesPath(appVersion),
            DefinitionDirectory = GetDefinitionDirectory(appVersion),
            DefaultLogRootDirectory = GetDefaultLogRootDirectory(user),
            LogSubDirectory = GetAppNameVersionDirectory(appName, appVersion)
        };
    }

    /// <summary>
    /// For each non-empty option, Overwrite stores it and Clear sets the field to null; empty
    /// options leave their field untouched. A null updateOptions skips every branch. A null
    /// prefData is returned as is.
    /// </summary>
    internal static PreferenceSUData UpdatePreference(this PreferenceSUData prefData, int user, string? appName, string? appVersion, UseCase.InitializeArguments.InitializeUpdateOptions updateOptions, UpdateMethod eMethod, bool clearComponentDir = false)
    {
        bool overwrite = eMethod == PreferenceSUCommon.UpdateMethod.Overwrite;
        if (prefData == null)
            return prefData!;

        // clearComponentDir takes precedence over any ComponentDir option and nulls the field even
        // under Overwrite.
        if (clearComponentDir)
            prefData.ComponentModuleDirectory = null;
        else if (!string.IsNullOrEmpty(updateOptions?.ComponentDir))
            prefData.ComponentModuleDirectory = overwrite ? updateOptions.ComponentDir : null;

        if (!string.IsNullOrEmpty(updateOptions?.LicServer))
            prefData.LicenseServer = overwrite ? updateOptions.LicServer : null;
        if (!string.IsNullOrEmpty(updateOptions?.LicPort))
            prefData.LicensePort = overwrite ? updateOptions.LicPort : null;

        if (!string.IsNullOrEmpty(updateOptions?.LicenseFile))
            prefData.LicenseFile = overwrite ? updateOptions.LicenseFile : null;

        // A given scenario directory always replaces the whole list. Overwrite leaves it with one
        // entry; Clear leaves it empty.
        if (!string.IsNullOrEmpty(updateOptions?.ScenarioDir))
        {
            //初期化の時は、シナリオディレクトリ指定があれば、指定したものになる。
            prefData.ScenarioDirectoryList = [];
            if (overwrite)
                prefData.ScenarioDirectoryList.Add(new PreferenceSUData.ScenarioInfo(updateOptions.ScenarioDir));
        }

        if (!string.IsNullOrEmpty(updateOptions?.CustomComponentDir))
            prefData.CustomComponentDirectory = overwrite ? updateOptions.CustomComponentDir : null;

        if (!string.IsNullOrEmpty(updateOptions?.WorkDir))
            prefData.WorkingDirectory = overwrite ? updateOptions.WorkDir : null;

        // Runs last so CAD initialization sees the component directory as already updated above.
        if (updateOptions?.InitCadConfig == true)
            CommonCadSettings.Initialize(user, appName, appVersion, prefData.ComponentModuleDirectory, ref prefData);

        return prefData;
    }

    /// <summary>
    ///  cad_startup.cmdを準備する
    /// </summary>
    /// <param name="appName"></param>
    /// <param name="version"></param>
    /// 
    public static void PrepareCadStartupCommandExecute(string appName, string version, bool saveToAllUser)
    {
        // Loads preferences for the chosen user value, builds a preference view model over them
        // and the known version list, and runs its prepare command with a null parameter.
        int user = saveToAllUser ? 0 : -1; // AllUser or UserSpecific            
        int viewModelUser = saveToAllUser ? 0 : 2; // AllUser or LocallyBound

        PreferenceViewModel prefVM = new PreferenceViewModel(new PreferenceLoader().Load(null, appName, version, user), new UserInteraction(), Versions.Select(v => v.Version), viewModelUser);
        prefVM.PrepareCadStartupCommandViewModel.Command.Execute(null);
    }

    internal static bool CreateJsonFile(string jsonFile, PreferenceSUData prefData)
    {
        try
        {
            // The && short-circuit writes the file only after its directory was created
            // successfully. Any exception is logged and reported as false.
            return FileAccessor.CreateDirectory(Path.GetDirectoryName(jsonFile))
                   && FileAccessor.Write(jsonFile, prefData.SerializeJson);
        }
        catch (Exception e)
        {
            Logger.Error(e.Message);
            return false;
        }
    }
    #endregion

    public enum EnvMode
    {
        Machine = 0,

        Admin = 1,

        User = 2,
    }

    /// <summary>
    /// Chooses in UpdatePreference whether a supplied option is stored or nulls its field.
    /// </summary>
    public enum UpdateMethod
    {
        Overwrite,

        Clear
    }

    /// <summary>
    /// Values match the integers GetUserScope accepts: 0, 1 and 2.
    /// </summary>
    public enum UserScope
    {
        AllUser = 0,

        UserSpecific = 1,

        LocallyBoundUserSpecific = 2,
    }

    #region ログオプション

    /// <summary>
    /// ロガーの初期化。
    /// この関数を実行前に、<see cref="GetLogger"/>を使用した場合は、
    /// ログのルートディレクトリ指定が、コード実行順によって変更させる可能性があるので、注意。
    /// </summary>
    /// <param name="logRootDirectory"></param>
    public static void InitializeLogger(string? logRootDirectory)
    {
        // The flag is set before configuration starts, so only the first call's log root is used;
        // repeated calls return at once.
        if (_initializedLogger)
            return;

        _initializedLogger = true;
        _logRootDirectory = logRootDirectory;

        var hierarchy = (Hierarchy)LogManager.GetRepository();
        Logger logger = hierarchy.LoggerFactory.CreateLogger(hierarchy, null);
        var appender = GetLogAppender() as RollingFileAppender;
        if (appender is not null)
            logger.AddAppender(appender);

        // Attaches the same appender to the repository's root so loggers obtained through
        // LogManager write to the rolling file.
        log4net.Config.BasicConfigurator.Configure(hierarchy, appender);
    }

    private static IAppender GetLogAppender()
    {
        // Class names are added to each line only at Debug level.
        string option = LogLevel == Level.Debug ? "%class" : "";

        // The process id, padded to width 5, is fixed into the pattern so lines from several
        // processes sharing one file can be told apart.
        int processId = Process.GetCurrentProcess().Id;
        PatternLayout layout = new PatternLayout
        {
            ConversionPattern = $"%date [{processId,5}] [%-5level] {option} %method - %message%newline"
        };
        layout.ActivateOptions();

        var appender = new RollingFileAppender();
        appender.File = GetLogFileName();
        // Rolls by size: at 10MB the file rolls over, keeping up to 10 older files.
        appender.MaximumFileSize = "10MB";
        appender.MaxSizeRollBackups = 10;
        appender.Layout = layout;
        // MinimalLock opens the file only for each write, so other processes can append to the
        // same log between writes.
        appender.LockingModel = new FileAppender.MinimalLock();
        appender.RollingStyle = RollingFileAppender.RollingMode.Size;
        // Passes events from the current LogLevel up to Fatal; Debug events are dropped unless the
        // debug environment variable is set.
        LevelRangeFilter filter = new();
        filter.LevelMax = Level.Fatal;
        filter.LevelMin = LogLevel;
        appender.AddFilter(filter);
        appender.ActivateOptions();

        return appender;
    }

    private static Level LogLevel
    {
        get
        {
            // Read once and cached: the variable being set at all, whatever its value, selects
            // Debug, otherwise Info.
            if (_loglevel == null)
            {
                if (Environment.GetEnvironmentVariable("ELY_SU_DEBUG_LOGLEVEL") != null)
                    _loglevel = Level.Debug;
                else
                    _loglevel = Level.Info;
            }

            return _loglevel;
        }
    }

    private static string GetLogFileName()
    {
        // Uses scope 2 (local per-user folder) for the default root, with no app or version. Under
        // the default company and series the file ends in Logs\Common\setting_utility.log.
        return Path.Combine(GetLogDirectory(_logRootDirectory, 2, null, null), "setting_utility.log");
    }

    /// <summary>
    /// ロガーの取得
    /// </summary>
    /// <param name="typeString"></param>
    /// <param name="logRootDirectory"></param>
    /// <returns></returns>
    public static ILog GetLogger(string typeString, string? logRootDirectory)
    {
        // Initializes first, so a logger requested before InitializeLogger fixes the log root to
        // this caller's value.
        InitializeLogger(logRootDirectory);
        return LogManager.GetLogger(typeString);
    }

    public static ILog GetLogger(Type type, string? logRootDirectory)
    {
        InitializeLogger(logRootDirectory);
        return LogManager.GetLogger(type);
    }

    internal static ILog Logger 
    {
        get
        {
            // Created lazily on first use, taking its log root from
            // PreferenceSU.GetLogRootDirectory at that moment.
            if (_logger == null)
                _logger = GetLogger(typeof(PreferenceSU), PreferenceSU.GetLogRootDirectory());

            return _logger;
        }
    }

    #endregion

    /// <summary>
    /// Holds the series display name and its path segment. The parameterless constructor leaves
    /// both empty, which removes the series from all paths.
    /// </summary>
    internal class SeriesInfo
    {
        public SeriesInfo()
        {
            Display = string.Empty;
            Path = string.Empty;
        }

        public SeriesInfo(string? series)
        {
            // Null or empty selects the default series pair.
            if (string.IsNullOrEmpty(series))
            {
                Display = seriesDisplayDefault;
                Path = seriesPathDefault;
                return;
            }

            // Any other name is used for both display and path, except that either default name
            // maps to the full default pair. Example: passing the default path name yields the
            // default display name.
            Display = series == seriesPathDefault ? seriesDisplayDefault : series;
            Path = series == seriesDisplayDefault ? seriesPathDefault : series;
        }

        public string Display { get; private set; }

        public string Path { get; private set; }
    }
}
