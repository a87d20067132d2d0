/*
 * Backs a WPF settings dialog. One Preference object, loaded for an application name, version and
 * user scope, is exposed through change-notifying properties, visibility flags and commands that
 * are created on first use and bound to the window. Construction loads or takes the Preference,
 * stores the user scope and license-only flag, then Initialize builds the scenario-directory and
 * CAD view-model lists from it. Switching the version, clearing settings or changing the component
 * directory replaces or rebuilds that state and raises notifications so bindings re-read it.
 * Commands save through Preference.Save, run external tools whose license status is shown as text,
 * and open child dialogs.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.ViewModel;
using InstallerHelper;
using SettingUtilImpl.IO;
using SettingUtilImpl.Model;
using SettingUtilImpl.Properties;
using SettingUtilImpl.View;
using Newtonsoft.Json;

namespace SettingUtilImpl.ViewModel
{
    /// <summary>
    /// Most bound properties read straight from the current Preference. Replacing Preference, as
    /// SwitchVersion does, or changing it outside these setters only reaches the view after Refresh
    /// rebuilds the child view models and raises the notifications.
    /// </summary>
    public sealed class PreferenceViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Replaced as a whole by SwitchVersion. The CAD, optimizer and scenario view models are
        /// built from its lists, so they are rebuilt rather than repointed when it changes.
        /// </summary>
        public Preference Preference { get; private set; }
        /// <summary>
        /// Result flag for the caller once the dialog has closed: the OK command sets it to the
        /// outcome of Preference.Save, and Cancel resets it to false.
        /// </summary>
        public bool IsOk { get; set; }
        /// <summary>
        /// Filled once in Initialize, and only when the versions argument is non-empty and the
        /// version list item is visible for the app; nothing in this class clears it afterward.
        /// </summary>
        public ObservableCollection<string> VersionsComboBoxCollection { get; } = new ObservableCollection<string>();
        /// <summary>
        /// May be null. ConfirmVersionSwitching treats a null instance as consent, and the same
        /// reference is handed to every child view model and directory selector built here.
        /// </summary>
        private readonly UserInteraction _userInteraction;
        private readonly Window _ownerWindow;
        /// <summary>
        /// Tracks the combo box choice. It starts at the loaded version and is put back to
        /// Preference.Version when a switch is declined or the load fails.
        /// </summary>
        private string _selectedVersion = string.Empty;
        // 現在のSmartLaucher API(lib)バージョン
        private string SLVersion;
        /// <summary>
        /// -1 and 0 both mean the all-user scope in SaveToAllUser; any other value is passed on to
        /// the loader unchanged.
        /// </summary>
        private int _user = -1;
        private int User { get => _user; set => _user = value; }
        /// <summary>
        /// When true, the dialog shows only license settings: CAD, optimizer, advanced, clear and
        /// help items collapse, and ElysiumLicenseConfigurationVisibility is forced visible.
        /// </summary>
        private bool LicenseOnly { get => _licenseOnly; set => _licenseOnly = value; }

        /// <summary>
        /// Null means not computed yet. The ComponentTimeout getter fills it from Preference, and
        /// Refresh sets it back to null.
        /// </summary>
        private int? _componentTimeout;
        /// <summary>
        /// Created by the property initializer, which runs before any constructor body, so
        /// LoadPreference can already use it from the first constructor.
        /// </summary>
        private IPreferenceLoader PreferenceLoader { set; get; } = new PreferenceLoader();
        /// <summary>
        /// Kept apart from _scenarioDirectoryViewModelList. The first scenario directory is built
        /// with false as its second argument and never enters the observable list that add and
        /// delete work on.
        /// </summary>
        private ScenarioDirectoryViewModel _firstScenarioDirectoryViewModel;
        private ObservableCollection<ScenarioDirectoryViewModel> _scenarioDirectoryViewModelList;
        private CommandViewModel _addScenarioCommandViewModel;
        private DirectorySelectionCommandViewModel _workingDirectorySelectionCommandViewModel;
        private DirectorySelectionCommandViewModel _componentDirectorySelectionCommandViewModel;
        private DirectorySelectionCommandViewModel _customComponentDirectorySelectionCommandViewModel;
        private CommandViewModel _clearSettingsCommandViewModel;
        private CommandViewModel _applyCommandViewModel;
        /// <summary>
        /// Rebuilt in full by InitializeCadPreferenceViewModelList. It holds entries whose
        /// IsCadConfigurationList is true, while _optimizerPreferenceViewModelList holds all the
        /// others.
        /// </summary>
        private List<CadPreferenceViewModel> _cadPreferenceViewModelList;
        private List<CadPreferenceViewModel> _optimizerPreferenceViewModelList;
        private CommandViewModel _aboutLicensesCommandViewModel;
        private CommandViewModel _prepareCadStartupCommandViewModel;
        private CommandViewModel _okCommandViewModel;
        private CommandViewModel _cancelCommandViewModel;
        private DirectorySelectionCommandViewModel _logRootDirectorySelectionCommandViewModel;
        /// <summary>
        /// Null means not resolved yet. The SelectedLengthUnit getter looks it up from
        /// Preference.LengthUnit, and Refresh resets it.
        /// </summary>
        private LengthUnitComboBoxData _selectedLengthUnit = null;
        private CommandViewModel _showLicenseStatusCommandViewModel;
        private CommandViewModel _about3DxSUITECommandViewModel;

        /// <summary>
        /// Set in Initialize only. EnableCadShortcutButton treats a hidden version list as enough
        /// to enable shortcuts.
        /// </summary>
        public bool VersionsComboBoxCollectionVisibility { get; private set; }

        /// <summary>
        /// Maps between the stored timeout, where 0 stands for the default, and the shown value,
        /// which is never 0. Convert(0) gives 360 and Convert(120) gives 120, while
        /// ConvertBack(360) gives 0 and ConvertBack(120) gives 120, so choosing the default in the
        /// UI stores 0.
        /// </summary>
        private class TimeoutConverter
        {
            private static readonly int _defaultComponentTimeout = 360;
            public static int DefaultComponentTimeout { get => _defaultComponentTimeout; }
            public static int Convert(int value) { return value != 0 ? value : _defaultComponentTimeout; }
            public static int ConvertBack(int value) { return value != _defaultComponentTimeout ? value : 0; }
        }

        /// <summary>
        /// Reads the Preference from storage for the app, version and user. User and _licenseOnly
        /// must be assigned before Initialize, because SaveToAllUser and the dialog title depend on
        /// them.
        /// </summary>
        public PreferenceViewModel(String appName, String appVersion, UserInteraction userInteraction, IEnumerable<String> versions = null, int user = -1, bool licenseOnly = false, Window ownerWindow = null)
        {
            IsOk = false;
            Preference = LoadPreference(appName, appVersion, user);
            _userInteraction = userInteraction;
            User = user;
            _selectedVersion = appVersion;
            _ownerWindow = ownerWindow;
            _licenseOnly = licenseOnly;
            // SaveToAllUser is evaluated here from User, so a user of -1 or 0 builds the title for
            // the all-user scope.
            Initialize(SaveToAllUser, versions);
        }

        /// <summary>
        /// Takes an already loaded Preference instead of reading storage; the selected version
        /// starts at that Preference's own Version.
        /// </summary>
        public PreferenceViewModel(Preference preference, UserInteraction userInteraction, IEnumerable<String> versions = null, int user = -1, bool licenseOnly = false, Window ownerWindow = null)
        {
            IsOk = false;
            Preference = preference;
            _userInteraction = userInteraction;
            User = user;
            _selectedVersion = preference.Version;
            _ownerWindow = ownerWindow;
            _licenseOnly = licenseOnly;

            Initialize(SaveToAllUser, versions);
        }

        /// <summary>
        /// Order matters: the scenario list is built first, then
        /// VersionsComboBoxCollectionVisibility and SLVersion are settled, and only then are the
        /// CAD view models created, because EnableCadShortcutButton is read while each of them is
        /// constructed. A second call appends the versions to VersionsComboBoxCollection again.
        /// </summary>
        public void Initialize(bool saveToAllUser, IEnumerable<String> versions)
        {
            // The title depends on the app name, the all-user scope and the license-only flag.
            DisplayName = PreferenceSU.GetPreferenceDialogTitle(Preference.AppName, saveToAllUser, LicenseOnly);
            InitializeScenarioDirectoryList();
            // The version list is shown only when versions has at least one entry and the app's
            // visible-item setting enables the version list.
            if (versions != null && versions.Any() && PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyVersionList))
            {
                VersionsComboBoxCollectionVisibility = true;
                foreach (String version in versions)
                {
                    VersionsComboBoxCollection.Add(version);
                }
                // ST-FR-021 現在のSmartLaucher API(lib)バージョンをジャンクションフォルダを利用して
                // 取得する。
                if (!AdtInstallation.IsModifiedProductInfo)
                {
                    // Stays null when the product version can't be read or no entry in versions
                    // has the same major and minor numbers. EnableCadShortcutButton then holds
                    // only through its other two conditions.
                    SLVersion = GetSmartLauncherVersion(versions);
                }
            }
            // Must run after SLVersion is set: the shortcut flag handed to each CAD view model is
            // the bool value read at this point.
            InitializeCadPreferenceViewModelList();
            // The upload account comes from the environment, not from the code.
            AtsLoginName = Environment.GetEnvironmentVariable("ELY_ATS_LOGIN_NAME");
            AtsPassword = Environment.GetEnvironmentVariable("ELY_ATS_PASSWORD");
            AtsUploadFileServerId = 1;
            AtsUploadFileServerPath = "\\\\fileshare.example\\workdir\\atstest\\upload";
        }

        /// <summary>
        /// Reads the installed product version for the default application and returns the first
        /// entry of versions with the same major.minor, or null if either step fails. Example:
        /// product version 1.5 with versions 1.4.2, 1.5.0 and 1.5.1 gives 1.5.0.
        /// </summary>
        private string GetSmartLauncherVersion(IEnumerable<String> versions)
        {
            if (!PreferenceSU.GetProductVersion(AdtInstallation.ApplicationDefault,
                                                 null,
                                                 out string productVersion))
            {
                return null;
            }
            if (FindTargetVersion(versions, productVersion,out string targetVersion))
            {
                return targetVersion;
            }
            return null;
        }

        /// <summary>
        /// Takes the first digits.digits run anywhere in the string, so v11.2.3 gives 11 and 2,
        /// while a bare 11 fails. It also returns false when either number does not fit in an int.
        /// </summary>
        private static bool SplitVersion(string versionString, out int major, out int minor)
        {
            major = 0;
            minor = 0;
            string pattern = @"(\d+)\.(\d+)";
            Match m = Regex.Match(versionString, pattern);
            if (!m.Success)
                return false;

            if (!int.TryParse(m.Groups[1].Value, out major) || !int.TryParse(m.Groups[2].Value, out minor))
                return false;
            return true;
        }

        /// <summary>
        /// A candidate needs at least two dot-separated tokens, and each of the first two must
        /// contain exactly one run of digits: 1a.5 counts as 1 and 5, but 1.5b2 is skipped because
        /// its second token holds two runs. Such a token breaks out with -1 left in place, and -1
        /// never equals a product number parsed from digits. The first match in enumeration order
        /// wins, and an unparsable product version returns false before any candidate is read.
        /// </summary>
        private bool FindTargetVersion(IEnumerable<String> suVersions, string productVersion, out string targetVersion)
        {
            targetVersion = null;
            // プロダクトバージョンはAPI(Lib)ディレクトリ名に拡張子を付けたもの
            // 例）"1.5"
            if (!SplitVersion(productVersion, out int productMajorNumber, out int productMinorNumber))
                return false;

            // MajorとMinorが同じValueを検索する
            foreach (var version in suVersions)
            {
                string[] tokens = version.Split('.');
                if (tokens.Count() >= 2)
                {
                    var versionNumbers = new int[] { -1, -1 };
                    for (int i = 0; i < 2; i++)
                    {
                        Regex reg = new Regex(@"\d+");
                        var matches = reg.Matches(tokens[i]);
                        if ((matches.Count != 1) || !int.TryParse(matches[0].Value, out versionNumbers[i]))
                        {
                            break;
                        }
                    }
                    // 検索したメジャーVersion、マイナーVersionがプロダクトバージョンと一致した場合、
                    // SmartLauncherUtilityのバージョンを返す
                    if ((versionNumbers[0] == productMajorNumber) &&
                        (versionNumbers[1] == productMinorNumber))
                    {
                        targetVersion = version;
                        return true;
                    }
                }
            }
            return false;
        }

        /// ロード
        private Preference LoadPreference(String appName, String appVersion, int user = -1)
        {
            // The directory lookup uses scope 0 only when user is 0 and -1 otherwise, while the
            // loader itself gets the user unchanged. The ComponentModule path read here is passed
            // as the loader's directory argument.
            var readUser = user == 0 ? 0 : -1;
            SUSettingsManager.GetInstance().ReadDirectoryPath("ComponentModule", out String componentDirectory, readUser, appName, appVersion);
            return PreferenceLoader.Load(componentDirectory, appName, appVersion, user);
        }

        /// <summary>
        /// Asks the Asfalis configuration whether the adapter component for cadId is installed
        /// under the module directory held in the current Preference.
        /// </summary>
        private bool IsAdapterInstalled(string cadId)
        {
            return Preference.AsfalisConfiguration.IsAdapterComponentInstalled(Preference.AsfalisModuleDirectory, cadId, null);
        }

        /// <summary>
        /// A null or empty ConfigurationList has no config definitions to show.
        /// </summary>
        private bool IsCadPreferenceVisible(Preference.CadConfigurationList list)
        {
            // A list is also shown when the Asfalis configuration requires an install directory
            // for its CAD id. The null-conditional chain makes a missing first configuration
            // compare as false instead of throwing.
            return list.ConfigurationList?.FirstOrDefault()?.ConfigDefinitionList.Count() > 0 ||
                    Preference.AsfalisConfiguration.IsInstallDirectorySettingRequired(list.CadId);
        }

        /// <summary>
        /// Every call replaces both lists with new view models. Instances already held by bindings
        /// go stale until CadPreferenceViewModelList and OptimizerPreferenceViewModelList are
        /// notified again, as Refresh and the ComponentDirectory setter do.
        /// </summary>
        private void InitializeCadPreferenceViewModelList()
        {
            _cadPreferenceViewModelList = Preference.CadConfigurationListList.FindAll(
                list => list.IsCadConfigurationList && IsCadPreferenceVisible(list))
                                                        .ConvertAll(list =>
                                                        {
                                                            // The adapter flag is true only when the CAD id maps
                                                            // to a standalone id and the adapter for that
                                                            // standalone id is installed.
                                                            bool isAdapterInstalled = false;
                                                            string standaloneCadId = Preference.AsfalisConfiguration.FindStandaloneCadId(list.CadId);
                                                            if ((standaloneCadId != null) && IsAdapterInstalled(standaloneCadId))
                                                            {
                                                                isAdapterInstalled = true;
                                                            }
                                                            return new CadPreferenceViewModel(list, this, EnableCadShortcutButton, _userInteraction, isAdapterInstalled, _ownerWindow);
                                                        }
                                                 );

            // Selection starts at the first entry and is overwritten by each later entry that has
            // a configured version, so the last configured CAD wins: with A, B and C where A and C
            // are configured, C is selected. An empty list leaves SelectedCadPreferenceViewModel
            // at its previous value.
            if (_cadPreferenceViewModelList.Any())
            {
                SelectedCadPreferenceViewModel = _cadPreferenceViewModelList[0];
                foreach (var cadPreferenceViewModel in _cadPreferenceViewModelList)
                {
                    cadPreferenceViewModel.CadVersionPreferenceViewModelList.ForEach(
                        delegate (CadVersionPreferenceViewModel viewModel)
                        {
                            if (viewModel.IsConfigured)
                            {
                                SelectedCadPreferenceViewModel = cadPreferenceViewModel;
                            }
                        });
                }
            }

            // Optimizer entries skip the visibility filter and always get false as the adapter
            // flag.
            _optimizerPreferenceViewModelList = Preference.CadConfigurationListList.FindAll(
                list => !list.IsCadConfigurationList)
                                                    .ConvertAll(list => new CadPreferenceViewModel(list, this, EnableCadShortcutButton, _userInteraction, false, _ownerWindow));
        }

        /// <summary>
        /// True when product info is modified, when no version list is shown, or when the loaded
        /// version equals SLVersion. For example, with versions shown and SLVersion 1.5.0, loading
        /// 1.4.2 gives false.
        /// </summary>
        private bool EnableCadShortcutButton =>
            AdtInstallation.IsModifiedProductInfo || !VersionsComboBoxCollectionVisibility || Preference.Version == SLVersion;

        /// <summary>
        /// Inserts one empty scenario entry into Preference when the list is null or empty, so the
        /// first-entry view model always exists. The rest are filtered by reference, so only that
        /// first object is left out of the observable list.
        /// </summary>
        private void InitializeScenarioDirectoryList()
        {
            if (Preference.ScenarioDirectoryList == null || Preference.ScenarioDirectoryList.Count == 0)
            {
                Preference.ScenarioDirectoryList = new List<Preference.ScenarioDirectory> { new Preference.ScenarioDirectory() };
            }
            var firstScenario = Preference.ScenarioDirectoryList.First();
            _firstScenarioDirectoryViewModel = new ScenarioDirectoryViewModel(firstScenario, false, this, _userInteraction, _ownerWindow);
            _scenarioDirectoryViewModelList = new ObservableCollection<ScenarioDirectoryViewModel>(Preference.ScenarioDirectoryList.Where(
                scenario => scenario != firstScenario).Select(
                    scenario => new ScenarioDirectoryViewModel(scenario, true, this, _userInteraction, _ownerWindow)));
        }

        /// <summary>
        /// Rebuilds the lists and drops the cached timeout and length unit before raising
        /// notifications, so bindings read the new Preference.
        /// </summary>
        private void Refresh()
        {
            InitializeCadPreferenceViewModelList();
            InitializeScenarioDirectoryList();
            _componentTimeout = null;
            _selectedLengthUnit = null;

            OnPropertyChanged("LicenseServer");
            OnPropertyChanged("LicensePort");
            OnPropertyChanged("ComponentDirectory");
            OnPropertyChanged("CadPreferenceViewModelList");
            OnPropertyChanged("OptimizerPreferenceViewModelList");
            OnPropertyChanged("ComponentTimeout");
            OnPropertyChanged("EnvironmentVariables");
            OnPropertyChanged("UseAsfalisFeature");
            OnPropertyChanged("SavePreviousTranslationOption");
            OnPropertyChanged("UseEnglish");
            OnPropertyChanged("WorkingDirectory");
            OnPropertyChanged("FirstScenarioDirectoryViewModel");
            OnPropertyChanged("ScenarioDirectoryViewModelList");
            OnPropertyChanged("CustomComponentDirectory");
            OnPropertyChanged("SelectedLengthUnit");
            OnPropertyChanged("LogRootDirectory");
            OnPropertyChanged("LicenseFile");
            // Both license visibilities are raised again because _isRzLicense depends on
            // SelectedVersion, which a version switch changes.
            OnPropertyChanged("LicenseServerPortVisibility");        //"license_serverport_visibility"
            OnPropertyChanged("LicenseFileVisibility");              //"license_file_visibility"
        }

        /// <summary>
        /// This setter and the other plain ones below write through to Preference and notify only
        /// on a real change, so assigning the same value again raises nothing.
        /// </summary>
        public String LicenseServer
        {
            get
            {
                return Preference.LicenseServer;
            }
            set
            {
                if (Preference.LicenseServer != value)
                {
                    Preference.LicenseServer = value;
                    OnPropertyChanged("LicenseServer");
                }
            }
        }

        /// <summary>
        /// Passed together with LicenseServer to every license status query made when _isRzLicense
        /// is false.
        /// </summary>
        public String LicensePort
        {
            get
            {
                return Preference.LicensePort;
            }
            set
            {
                if (Preference.LicensePort != value)
                {
                    Preference.LicensePort = value;
                    OnPropertyChanged("LicensePort");
                }
            }
        }

        /// <summary>
        /// Handed to the status tool through the ELYSIUM_LICENSE_FILE environment variable when
        /// _isRzLicense holds.
        /// </summary>
        public String LicenseFile
        {
            get
            {
                return Preference.LicenseFile;
            }
            set
            {
                if (Preference.LicenseFile != value)
                {
                    Preference.LicenseFile = value;
                    OnPropertyChanged("LicenseFile");
                }
            }
        }

        //SU3DxSUITEでかつ、リリース11.0以降の場合はLicenseServerPortを表示しない"license_serverport_visibility"
        private bool _isRzLicense =>
            !PreferenceSUCommon.Is3DxSUITE() ||
            (SplitVersion(SelectedVersion, out int aMajor, out int aMinor) && !(aMajor < 11));

        /// <summary>
        /// Exclusive with LicenseFileVisibility. This one needs _isRzLicense to be false, which
        /// happens only for a 3DxSUITE build whose SelectedVersion does not parse or has a major
        /// below 11: 10.3 shows server and port, while 11.0 shows the license file.
        /// </summary>
        public Visibility LicenseServerPortVisibility
        {
            get
            {
                return !_isRzLicense &&
                    PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyLicenseServerPort) ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        // リリース11.0以降の新ライセンス画面のVisibillity判定
        public Visibility LicenseFileVisibility
        {
            // _isRzLicense is true for any build that isn't 3DxSUITE and for 3DxSUITE versions
            // with major 11 or above; the license-file item must also be visible for the app.
            get
            {
                return _isRzLicense &&
                   PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyLicenseFile) ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A new module directory regenerates the CAD configuration lists inside Preference and
        /// then the view models built from them. Both list notifications are needed because both
        /// list instances are replaced.
        /// </summary>
        public String ComponentDirectory
        {
            get
            {
                return Preference.AsfalisModuleDirectory;
            }
            set
            {
                if (Preference.AsfalisModuleDirectory != value)
                {
                    Preference.AsfalisModuleDirectory = value;
                    Preference.CreateCadConfigurationListList();
                    InitializeCadPreferenceViewModelList();
                    OnPropertyChanged("ComponentDirectory");
                    OnPropertyChanged("CadPreferenceViewModelList");
                    OnPropertyChanged("OptimizerPreferenceViewModelList");
                }
            }
        }

        /// <summary>
        /// True for -1 and 0 and false for any other user value. It selects the scope used by Save,
        /// NeedToBeSaving, ClearUserSettings and the reload after shortcut creation.
        /// </summary>
        public bool SaveToAllUser
        {
            get
            {
                return User == -1 || User == 0;
            }
        }

        /// <summary>
        /// The getter shows the converted value, which is never 0. The setter caches the shown
        /// value and stores its ConvertBack form, notifying only if the stored number changed:
        /// entering 360 over a stored 0 caches 360, stores 0 and raises nothing.
        /// </summary>
        public int ComponentTimeout
        {
            get
            {
                // Cached until Refresh drops it for a new Preference.
                if (_componentTimeout == null)
                {
                    _componentTimeout = TimeoutConverter.Convert(Preference.ComponentTimeout);
                }

                return _componentTimeout ?? TimeoutConverter.DefaultComponentTimeout;
            }

            set
            {
                _componentTimeout = value;
                int timeout = TimeoutConverter.ConvertBack(value);

                if (Preference.ComponentTimeout != timeout)
                {
                    Preference.ComponentTimeout = timeout;
                    OnPropertyChanged("ComponentTimeout");
                }
            }
        }

        /// <summary>
        /// Kept as the single string Preference holds; no parsing happens here.
        /// </summary>
        public String EnvironmentVariables
        {
            get
            {
                return Preference.EnvironmentVariables;
            }
            set
            {
                if (Preference.EnvironmentVariables != value)
                {
                    Preference.EnvironmentVariables = value;
                    OnPropertyChanged("EnvironmentVariables");
                }
            }
        }

        public bool UseAsfalisFeature
        {
            get
            {
                return Preference.UseAsfalisFeature;
            }
            set
            {
                if (Preference.UseAsfalisFeature != value)
                {
                    Preference.UseAsfalisFeature = value;
                    OnPropertyChanged("UseAsfalisFeature");
                }
            }
        }

        public bool SavePreviousTranslationOption
        {
            get
            {
                return Preference.SavePreviousTranslationOption;
            }
            set
            {
                if (Preference.SavePreviousTranslationOption != value)
                {
                    Preference.SavePreviousTranslationOption = value;
                    OnPropertyChanged("SavePreviousTranslationOption");
                }
            }
        }

        /// <summary>
        /// Also written by WorkingDirectorySelectionCommandViewModel through its setPath callback,
        /// so a picked folder notifies just like a typed one.
        /// </summary>
        public String WorkingDirectory
        {
            get
            {
                return Preference.WorkingDirectory;
            }
            set
            {
                if (Preference.WorkingDirectory != value)
                {
                    Preference.WorkingDirectory = value;
                    OnPropertyChanged("WorkingDirectory");
                }
            }
        }

        /// <summary>
        /// Derived only from WorkingDirectoryVisibility: true exactly when the working-directory
        /// item is hidden for the app.
        /// </summary>
        public bool IsEnvironmentVariableTabSelected
        {
            get
            {
                return WorkingDirectoryVisibility == Visibility.Collapsed;
            }
        }

        public ScenarioDirectoryViewModel FirstScenarioDirectoryViewModel
        {
            get
            {
                return _firstScenarioDirectoryViewModel;
            }
        }

        public ObservableCollection<ScenarioDirectoryViewModel> ScenarioDirectoryViewModelList
        {
            get
            {
                return _scenarioDirectoryViewModelList;
            }
        }

        /// <summary>
        /// Created on first read and then reused. Each run appends a new empty entry to both
        /// Preference.ScenarioDirectoryList and the observable list, with true as the second
        /// argument like every entry after the first. The lambda reads the fields when it runs, so
        /// it still works after Refresh swaps the lists.
        /// </summary>
        public CommandViewModel AddScenarioCommandViewModel
        {
            get
            {
                if (_addScenarioCommandViewModel == null)
                {
                    var addCommand = new RelayCommand(delegate (Object param)
                    {
                        var scenarioDirectory = new Preference.ScenarioDirectory();
                        Preference.ScenarioDirectoryList.Add(scenarioDirectory);
                        _scenarioDirectoryViewModelList.Add(new ScenarioDirectoryViewModel(scenarioDirectory, true, this, _userInteraction, _ownerWindow));
                    });

                    _addScenarioCommandViewModel = new CommandViewModel("...", addCommand);
                }
                return _addScenarioCommandViewModel;
            }
        }

        /// <summary>
        /// Removes the entry from Preference and its view model from the observable list, keeping
        /// the two in step as the add command does.
        /// </summary>
        public void DeleteScenarioDirectory(ScenarioDirectoryViewModel viewModel)
        {
            Preference.ScenarioDirectoryList.Remove(viewModel.ScenarioDirectory);
            _scenarioDirectoryViewModelList.Remove(viewModel);
        }

        /// <summary>
        /// Derived only from ScenarioDirectoryVisibility: true when the scenario directory item is
        /// hidden.
        /// </summary>
        public bool IsComponentTabSelected
        {
            get
            {
                return ScenarioDirectoryVisibility == Visibility.Collapsed;
            }
        }

        public String CustomComponentDirectory
        {
            get
            {
                return Preference.CustomComponentDirectory;
            }
            set
            {
                if (Preference.CustomComponentDirectory != value)
                {
                    Preference.CustomComponentDirectory = value;
                    OnPropertyChanged("CustomComponentDirectory");
                }
            }
        }

        /// <summary>
        /// Filled in Initialize. The login and password come from environment variables and are
        /// null when those variables are not set.
        /// </summary>
        public string AtsLoginName { get; set; }
        public string AtsPassword { get; set; }
        public int AtsUploadFileServerId { get; set; }
        public string AtsUploadFileServerPath { get; set; }

        /// <summary>
        /// Built on first read. Both callbacks go through WorkingDirectory, so a chosen folder is
        /// stored in Preference and notified.
        /// </summary>
        public DirectorySelectionCommandViewModel WorkingDirectorySelectionCommandViewModel
        {
            get
            {
                if (_workingDirectorySelectionCommandViewModel == null)
                {
                    _workingDirectorySelectionCommandViewModel = new DirectorySelectionCommandViewModel("...",
                                                                                                        _userInteraction,
                                                                                                        getPath: () => WorkingDirectory,
                                                                                                        setPath: path => WorkingDirectory = path);
                }
                return _workingDirectorySelectionCommandViewModel;
            }
        }

        /// <summary>
        /// The setPath callback goes through the ComponentDirectory setter, so picking a folder
        /// also rebuilds the CAD and optimizer lists.
        /// </summary>
        public DirectorySelectionCommandViewModel ComponentDirectorySelectionCommandViewModel
        {
            get
            {
                if (_componentDirectorySelectionCommandViewModel == null)
                {
                    _componentDirectorySelectionCommandViewModel = new DirectorySelectionCommandViewModel("...",
                                                                                                          _userInteraction,
                                                                                                          getPath: () => ComponentDirectory,
                                                                                                          setPath: path => ComponentDirectory = path);
                }
                return _componentDirectorySelectionCommandViewModel;
            }
        }

        public DirectorySelectionCommandViewModel CustomComponentDirectorySelectionCommandViewModel
        {
            get
            {
                if (_customComponentDirectorySelectionCommandViewModel == null)
                {
                    _customComponentDirectorySelectionCommandViewModel = new DirectorySelectionCommandViewModel("...",
                                                                                                                _userInteraction,
                                                                                                                getPath: () => CustomComponentDirectory,
                                                                                                                setPath: path => CustomComponentDirectory = path);
                }
                return _customComponentDirectorySelectionCommandViewModel;
            }
        }

        /// <summary>
        /// Clears the user settings for the current scope. Refresh then rebuilds the lists and
        /// re-raises every property, because Preference changed underneath the bindings. The
        /// command is always enabled, and ClearSettingsCommandVisibility decides whether it is
        /// shown.
        /// </summary>
        public CommandViewModel ClearSettingsCommandViewModel
        {
            get
            {
                if (_clearSettingsCommandViewModel == null)
                {
                    var clearCommand = new RelayCommand( param =>
                        {
                            Preference.ClearUserSettings(SaveToAllUser);
                            Refresh();
                        },
                        param => true
                    );

                    _clearSettingsCommandViewModel = new CommandViewModel(Resources.ClearSettings, clearCommand);
                }
                return _clearSettingsCommandViewModel;
            }
        }

        public Visibility ClearSettingsCommandVisibility
        {
            get
            {
                // ライセンス設定画面、又はオールユーザ設定画面では、非表示にする。
                return LicenseOnly || SaveToAllUser ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Saves without closing the dialog. CanExecute follows IsApplyCommandEnabled, so the
        /// command is enabled only while Preference differs from what is stored for the current
        /// scope.
        /// </summary>
        public CommandViewModel ApplyCommandViewModel
        {
            get
            {
                if (_applyCommandViewModel == null)
                {
                    var applyCommand = new RelayCommand( param => {
                            // 設定を保存する。
                            Preference.Save(SaveToAllUser);
                        },
                        param => IsApplyCommandEnabled
                    );

                    _applyCommandViewModel = new CommandViewModel(Resources.Apply, applyCommand);
                }
                return _applyCommandViewModel;
            }
        }

        public bool IsApplyCommandEnabled
        {
            get
            {
                // 設定内容からのいづれかの設定内容と、現在の設定内容が異なっている場合は、trueが返る。
                return Preference.NeedToBeSaving(SaveToAllUser);
            }
        }

        public List<CadPreferenceViewModel> CadPreferenceViewModelList
        {
            get
            {
                return _cadPreferenceViewModelList;
            }
        }

        /// <summary>
        /// Set by InitializeCadPreferenceViewModelList and
        /// SetSelectedCadPreferenceViewModelFromCadId; it raises no change notification of its own.
        /// </summary>
        public CadPreferenceViewModel SelectedCadPreferenceViewModel { get; set; }

        /// <summary>
        /// Selects the first CAD view model whose CadId equals cadId by ordinal string comparison.
        /// When none matches it returns false and leaves the selection as it was.
        /// </summary>
        public bool SetSelectedCadPreferenceViewModelFromCadId(string cadId)
        {
            foreach (var cadPreferenceViewModel in _cadPreferenceViewModelList)
            {
                if (cadPreferenceViewModel.CadConfigurationList.CadId == cadId)
                {
                    SelectedCadPreferenceViewModel = cadPreferenceViewModel;
                    return true;
                }
            }
            return false;
        }

        public List<CadPreferenceViewModel> OptimizerPreferenceViewModelList
        {
            get
            {
                return _optimizerPreferenceViewModelList;
            }
        }

        /// <summary>
        /// Plain property with no notification; nothing in this class assigns it.
        /// </summary>
        public CadPreferenceViewModel SelectedOptimizerPreferenceViewModel { get; set; }

        public Visibility AboutLicensesCommandVisibility
        {
            get
            {
                // ライセンス設定画面、又は"about_menu_visibility"＝Falseの場合、非表示にする。
                return LicenseOnly || !PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyAboutMenu) ?
                    Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the third-party notices path with the shell's default handler. Any exception from
        /// Process.Start is swallowed, so a path that can't be opened does nothing visible.
        /// </summary>
        public CommandViewModel AboutLicensesCommandViewModel
        {
            get
            {
                if (_aboutLicensesCommandViewModel == null)
                {
                    _aboutLicensesCommandViewModel = new CommandViewModel(Resources.AboutLicenses,
                                                                          new RelayCommand(param =>
                                                                                           {
                                                                                               try
                                                                                               {
                                                                                                   Process.Start(Preference.ThirdPartyNoticesPath);
                                                                                               }
                                                                                               catch
                                                                                               {
                                                                                                   return;
                                                                                               }
                                                                                           },
                                                                                           param => true)
                                                                         );
                }
                return _aboutLicensesCommandViewModel;
            }
        }

        // 「ヘルプ」メニューの表示/非表示制御
        public Visibility HelpMenuVisibility
        {
            get
            {
                var visibilities = new Visibility[] { AboutLicensesCommandVisibility, About3DxSUITECommandVisibility };
                // ライセンス設定画面または、AboutLicense, About3DxSUITEが共に非表示の場合、「ヘルプ」メニューを非表示にする
                return (LicenseOnly || !visibilities.Any(item => item == Visibility.Visible)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility CadTabVisibility
        {
            get
            {
                // ライセンス設定画面の場合は非表示にする。
                return LicenseOnly ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapsed in license-only mode or when the optimizer item is hidden for the app.
        /// </summary>
        public Visibility OptimizerVisibility
        {
            get
            {
                return LicenseOnly || !PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyOptimizer) ?
                    Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// License-only mode forces this section visible. Otherwise the section must not be
        /// disabled in the application configuration, the license item must be visible, and the
        /// file or the server/port field must be visible; since those two are exclusive, one of
        /// them decides.
        /// </summary>
        public Visibility ElysiumLicenseConfigurationVisibility
        {
            get
            {
                return (LicenseOnly ||
                        (!Preference.ApplicationConfiguration.IsElysiumLicenseConfigurationDisabled &&
                        PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyLicense) &&
                        (LicenseFileVisibility == Visibility.Visible ||       //"license_file_visibility"
                            LicenseServerPortVisibility == Visibility.Visible)))?  //"license_serverport_visibility"
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// All three conditions must hold: not license-only, the item visible for the app, and the
        /// feature not disabled in the application configuration.
        /// </summary>
        public Visibility UseAsfalisFeatureTabVisibility
        {
            get
            {
                return !LicenseOnly &&
                    PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyUseAsfalisFeature) &&
                    !Preference.ApplicationConfiguration.DisableAsfalisFeature ?
                        Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility AdvancedFeatureVisibility
        {
            get
            {
                // ライセンス設定画面の場合、非表示にする。
                return LicenseOnly ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// These five flags pick the first visible tab in the order CAD, optimizer, license,
        /// Asfalis feature, advanced, and at most one of them is true. Outside license-only mode
        /// CadTabVisibility is always visible, so SelectCadTab holds. In license-only mode CAD and
        /// optimizer collapse and the license section is forced visible, so SelectLicenseTab holds.
        /// </summary>
        public bool SelectCadTab
        {
            get
            {
                return CadTabVisibility == Visibility.Visible;
            }
        }

        public bool SelectOptimizerTab
        {
            get
            {
                return !SelectCadTab && OptimizerVisibility == Visibility.Visible;
            }
        }

        public bool SelectLicenseTab
        {
            get
            {
                return !SelectCadTab && !SelectOptimizerTab && ElysiumLicenseConfigurationVisibility == Visibility.Visible;
            }
        }

        public bool SelectAsfalisFeatureTab
        {
            get
            {
                return !SelectCadTab && !SelectOptimizerTab && !SelectLicenseTab && UseAsfalisFeatureTabVisibility == Visibility.Visible;
            }
        }

        public bool SelectAdvancedFeatureTab
        {
            get
            {
                return !SelectCadTab && !SelectOptimizerTab && !SelectLicenseTab && !SelectAsfalisFeatureTab && AdvancedFeatureVisibility == Visibility.Visible;
            }
        }

        public Visibility ScenarioDirectoryVisibility
        {
            get
            {
                return PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyScenarioDir) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shown only when the application configuration does not disable it and at least one CAD
        /// view model has its advanced options visible; an empty CAD list collapses it.
        /// </summary>
        public Visibility MoreOptionsCadTabVisibility
        {
            get
            {
                if (Preference.ApplicationConfiguration.DisableMoreOptionsCad ||
                    !CadPreferenceViewModelList.Any(item => item.AdvancedOptionVisibility == Visibility.Visible))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public Visibility WorkingDirectoryVisibility
        {
            get
            {
                return PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyWorkingDir) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gathers every configured CAD version across all CAD view models; with none, the command
        /// does nothing. Entries whose CAD plug-in is supported are pre-checked, and the shortcut
        /// dialog opens only if at least one such entry exists. IsCadShortcutCreated is cleared at
        /// the start and set from the dialog result.
        /// </summary>
        public CommandViewModel PrepareCadStartupCommandViewModel
        {
            get
            {
                if (_prepareCadStartupCommandViewModel == null)
                {
                    var prepareCommand = new RelayCommand(param => {
                        IsCadShortcutCreated = false;
                        var cadConfigCommandViewModelList = new List<CadVersionPreferenceViewModel>();
                        CadPreferenceViewModelList.ForEach(cadPreferenceViewModel =>
                        {
                            cadPreferenceViewModel.CadVersionPreferenceViewModelList.ForEach(cadVersionPreferenceViewModel =>
                            {
                                if (cadVersionPreferenceViewModel.IsConfigured)
                                {
                                    cadConfigCommandViewModelList.Add(cadVersionPreferenceViewModel);
                                }
                            });
                        });

                        if (cadConfigCommandViewModelList.Any())
                        {
                            bool isCadPluginSupported = false;
                            var viewModel = new CreateShortcutViewModel(cadConfigCommandViewModelList, Preference, SaveToAllUser);
                            viewModel.CadVersionViewModelList.ForEach(cadVersionViewModel =>
                            {
                                if (cadVersionViewModel.ViewModel.IsCadPluginSupported)
                                {
                                    cadVersionViewModel.IsChecked = true;
                                    isCadPluginSupported = true;
                                }
                            });
                            if (isCadPluginSupported)
                            {
                                var window = new CreateShortcutWindow()
                                {
                                    DataContext = viewModel,
                                    Owner = _ownerWindow
                                };
                                // RequestClose from the dialog's view model closes the window,
                                // which ends the modal ShowDialog call below.
                                viewModel.RequestClose += (a, b) => window.Close();

                                window.ShowDialog();
                                IsCadShortcutCreated = viewModel.IsOk;
                            }

                            // After an accepted dialog, a fresh Preference for the same app,
                            // version and scope is loaded from storage, each checked entry is
                            // enabled in that copy with its install directory, and the copy is
                            // saved. The Preference this dialog edits is neither changed nor saved
                            // by this step.
                            if (viewModel.IsOk)
                            {
                                // SaveToAllUser maps to loader user 0 and anything else to -1; the
                                // directory argument is null here.
                                var loadUser = SaveToAllUser ? 0 : -1;
                                Preference preference = PreferenceLoader.Load(null, Preference.AppName, Preference.Version, loadUser);
                                foreach (var cadConfigurationList in preference.CadConfigurationListList)
                                {
                                    foreach (var configurationCad in cadConfigurationList.ConfigurationList)
                                    {
                                        foreach (var configVm in viewModel.CadVersionViewModelList)
                                        {
                                            // A stored configuration is matched by CAD id and CAD
                                            // version against the checked dialog entries;
                                            // unchecked or unmatched configurations keep their
                                            // stored state.
                                            if (configVm.ViewModel.ConfigurationCad.CadId == cadConfigurationList.CadId &&
                                                configVm.ViewModel.CadVersion == configurationCad.CadVersion &&
                                                configVm.IsChecked)
                                            {
                                                configurationCad.IsEnabled = true;
                                                configurationCad.CadInstallDir = configVm.ViewModel.CadInstallDir;
                                            }
                                        }
                                    }
                                }
                                preference.Save(SaveToAllUser);
                            }
                        }
                    });
                    _prepareCadStartupCommandViewModel = new CommandViewModel(Resources.PrepareCadStartup, prepareCommand);
                }
                return _prepareCadStartupCommandViewModel;
            }
        }
        /// <summary>
        /// False after each run of the prepare command unless the shortcut dialog was shown and
        /// accepted.
        /// </summary>
        public bool IsCadShortcutCreated { get; set; }

        /// <summary>
        /// Closes the dialog only when Save reports success. On failure IsOk stays false and the
        /// dialog stays open.
        /// </summary>
        public CommandViewModel OkCommandViewModel
        {
            get
            {
                if (_okCommandViewModel == null)
                {
                    var okCommand = new RelayCommand(param =>
                        {
                            // ユーザ設定に書き込む場合は、IsOkは常にTrue
                            IsOk = Preference.Save(SaveToAllUser);
                            if (IsOk)
                            {
                                OnRequestClose();
                            }
                        }
                    );

                    _okCommandViewModel = new CommandViewModel(Elysium.ApplicationBase.Properties.Resources.Ok, okCommand);
                }
                return _okCommandViewModel;
            }
        }

        /// <summary>
        /// Closes without saving. Edits the setters already wrote into Preference stay in that
        /// in-memory object.
        /// </summary>
        public CommandViewModel CancelCommandViewModel
        {
            get
            {
                if (_cancelCommandViewModel == null)
                {
                    var cancelCommand = new RelayCommand(param =>
                        {
                            IsOk = false;
                            OnRequestClose();
                        }
                    );

                    _cancelCommandViewModel = new CommandViewModel(Elysium.ApplicationBase.Properties.Resources.Cancel, cancelCommand);
                }
                return _cancelCommandViewModel;
            }
        }

        /// <summary>
        /// Backing field for LicenseOnly, assigned in both constructors before Initialize runs.
        /// </summary>
        private bool _licenseOnly;

        /// <summary>
        /// The setter only stores and notifies. The view must call SelectedVersionChanged to load
        /// the chosen version, and that method also uses this setter to roll back.
        /// </summary>
        public String SelectedVersion
        {
            get
            {
                return _selectedVersion;
            }
            set
            {
                if (_selectedVersion != value)
                {
                    _selectedVersion = value;
                    OnPropertyChanged("SelectedVersion");
                }
            }
        }

        /// <summary>
        /// Does nothing when the selection equals the loaded Preference.Version. Otherwise it asks
        /// for confirmation, loads the new version and refreshes, and on refusal or a failed load
        /// puts SelectedVersion back. Example: with 1.4 loaded and unsaved edits, picking 1.5 and
        /// declining returns SelectedVersion to 1.4 and leaves Preference untouched.
        /// </summary>
        public void SelectedVersionChanged()
        {
            var currentVersion = Preference.Version;
            var selectedVersion = SelectedVersion;
            if (currentVersion == selectedVersion)
            {
                return;
            }
            if (!ConfirmVersionSwitching())
            {
                SelectedVersion = currentVersion;
                return;
            }

            if (SwitchVersion(selectedVersion))
            {
                // Refresh is required because SwitchVersion replaced Preference without notifying
                // any of the properties that read from it.
                Refresh();
            }
            else
            {
                SelectedVersion = currentVersion;
            }
        }

        /// <summary>
        /// Prompts only when the current Preference has unsaved differences and a UserInteraction
        /// exists; with nothing to save, or no interaction object, switching goes ahead without
        /// asking.
        /// </summary>
        public bool ConfirmVersionSwitching()
        {
            return !Preference.NeedToBeSaving(SaveToAllUser) || _userInteraction == null ||
                _userInteraction.Confirm(Resources.ConfirmVersionSwitchingText, string.Empty, null);
        }

        /// <summary>
        /// Loads the version with the stored User and replaces Preference only when the loader
        /// returns non-null. Callers must Refresh afterward, since the cached timeout, length unit
        /// and child view models still reflect the old Preference.
        /// </summary>
        public bool SwitchVersion(String version)
        {
            Preference newPreference = LoadPreference(Preference.AppName, version, User);
            if (newPreference != null)
            {
                Preference = newPreference;
                SelectedVersion = version;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when Language equals LocaleEnglish. Unticking writes an empty string rather
        /// than restoring any other language value.
        /// </summary>
        public bool UseEnglish
        {
            get
            {
                return Preference.Language == PreferenceSU.LocaleEnglish;
            }
            set
            {
                var lang = value ? PreferenceSU.LocaleEnglish : "";
                if (Preference.Language != lang)
                {
                    Preference.Language = lang;
                    OnPropertyChanged("UseEnglish");
                }
            }
        }

        // 言語と長さ単位で表示/非表示 を判定
        public Visibility LocaleTabVisibility
        {
            get
            {
                var visibilities = new Visibility[] { LanguageVisibility, LengthUnitVisibility };
                return (visibilities.Any(item => item == Visibility.Visible)) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // 「言語」欄の表示/非表示を判定
        public Visibility LanguageVisibility
        {
            get
            {
                return PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyLanguage) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public String LogRootDirectory
        {
            get
            {
                return Preference.LogRootDirectory;
            }
            set
            {
                if (Preference.LogRootDirectory != value)
                {
                    Preference.LogRootDirectory = value;
                    OnPropertyChanged("LogRootDirectory");
                }
            }
        }

        public Visibility LogRootDirectoryVisibility
        {
            get
            {
                return PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyLogRootDir) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Wraps one length unit entry for the combo box: ToString supplies the shown label, and
        /// Index is the number stored in Preference.LengthUnit.
        /// </summary>
        public class LengthUnitComboBoxData
        {
            public LengthUnitComboBoxData(PreferenceSUData.LengthUnitInfo info)
            {
                _info = info;
            }

            public override string ToString()
            {
                return _info.Label;
            }

            public int Index => _info.Index;

            PreferenceSUData.LengthUnitInfo _info;
        }

        /// <summary>
        /// Built once per view model from PreferenceSUData.LengthUnits in array order; Refresh
        /// resets only the selection, not this collection.
        /// </summary>
        public ObservableCollection<LengthUnitComboBoxData> LengthUnitComboBoxCollection { get; } = new ObservableCollection<LengthUnitComboBoxData>(
            Array.ConvertAll(PreferenceSUData.LengthUnits, item => new LengthUnitComboBoxData(item)));

        /// <summary>
        /// The getter finds the entry whose Index equals Preference.LengthUnit and caches it; if
        /// none matches it returns null and searches again on the next read. The setter writes the
        /// new Index to Preference before caching and notifying.
        /// </summary>
        public LengthUnitComboBoxData SelectedLengthUnit
        {
            get
            {
                if (_selectedLengthUnit == null)
                {
                    _selectedLengthUnit = LengthUnitComboBoxCollection.FirstOrDefault(item => item.Index == Preference.LengthUnit);
                }
                return _selectedLengthUnit;
            }

            set
            {
                if (_selectedLengthUnit != value)
                {
                    Preference.LengthUnit = value.Index;
                    _selectedLengthUnit = value;
                    OnPropertyChanged("SelectedLengthUnit");
                }
            }
        }

        public Visibility LengthUnitVisibility
        {
            get
            {
                return PreferenceSU.IsVisibleItem(Preference.AppName, VisibleItems.keyLengthUnit) ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        public DirectorySelectionCommandViewModel LogRootDirectorySelectionCommandViewModel
        {
            get
            {
                if (_logRootDirectorySelectionCommandViewModel == null)
                {
                    _logRootDirectorySelectionCommandViewModel = new DirectorySelectionCommandViewModel("...",
                                                                                                        _userInteraction,
                                                                                                        getPath: () => LogRootDirectory,
                                                                                                        setPath: path => LogRootDirectory = path);
                }
                return _logRootDirectorySelectionCommandViewModel;
            }
        }


        /// <summary>
        /// Shape of one user entry in the JSON read by GetRzLicenseStatus; node fills the client
        /// column and name fills the user column of the status text.
        /// </summary>
        private class Users
        {
            public string name { get; set; }
            public string node { get; set; }
            public int inuse { get; set; }
        }

        // RZ用のライセンス情報を保持する型
        private class RzLicenseInfo
        {
            public string name { get; set; }
            public string version { get; set; }
            /// <summary>
            /// Number parts that CreateDisplayString joins with slashes; null is shown as
            /// Unlimited.
            /// </summary>
            public int[] expiration { get; set; }
            public bool expired { get; set; }
            public int total { get; set; }
            public int inuse { get; set; }
            public Users[] users { get; set; }

            // ライセンス情報を表示用文字列に変換
            public string CreateDisplayString(string key)
            {
                // Turns one field into column text. A missing name becomes empty; an empty version
                // or 999 shows None; expiration parts are zero-padded to two digits and joined, so
                // 3 and 7 give 03/07; free is total minus inuse, so 10 and 4 give 6. Any other key
                // gives empty text.
                switch (key)
                {
                    case "name":
                        return name ?? "";
                    case "version":
                        if (!string.IsNullOrEmpty(version) && (version != "999"))
                        {
                            return version;
                        }
                        return "None";
                    case "expiration":
                        if (expiration != null)
                        {
                            return string.Join("/", expiration.Select(n => n.ToString("D2")));
                        }
                        return "Unlimited";
                    case "total":
                        return total.ToString();
                    case "free":
                        return (total - inuse).ToString();
                }
                return "";
            }
        }

        // RZ用のライセンス情報の配列
        private class RzLicenseInfoArray
        {
            /// <summary>
            /// Top-level array of the JSON document; each element becomes one numbered block in the
            /// status text.
            /// </summary>
            public RzLicenseInfo[] features { get; set; }

            // ライセンスの状況を文字列に整形して返す。
            public string CreateStatusString()
            {
                // Builds fixed-width text. Each column is as wide as its longest cell or its
                // header, so a feature named alpha_feature widens name from 4 to 13. Cells are
                // padded on the right and joined by two spaces. Each feature gets a row number
                // padded to 4 in front of the header line, then its value line indented by four
                // spaces, then a blank line.
                string result = "";
                // An empty features array gives empty text at once.
                if (features?.Length == 0)
                {
                    return result;
                }

                // 名前でソートをする。
                var potentialFeatures = features.OrderBy(f => f.name);

                // ライセンスの配列を整形して文字列に変換する。
                var columnWidth = new Dictionary<string, int>();
                var columns = new string[] { "name", "version", "expiration", "free", "total" };
                var separatorString = new string(' ', 2);

                // Widths are computed over all features before any row is written, so every block
                // lines up on the same columns.
                foreach (var title in columns)
                {
                    columnWidth[title] = Math.Max(title.Length,
                                                potentialFeatures.Select(x => x.CreateDisplayString(title))
                                                                 .ToArray()
                                                                 .Max(s => s.Length));
                }

                var col1 = String.Join(separatorString, columns.Select(s => s.PadRight(columnWidth[s])));

                // Client and user widths are taken over the users of all features, with the header
                // lengths as the minimum when nobody is listed.
                var potentialClients = potentialFeatures.Where(x => x.users?.Any() == true)
                                                        .SelectMany(x => x.users)
                                                        .Select(x => x.node)
                                                        .ToArray();
                columnWidth["client"] = Math.Max("client".Length, potentialClients.Any() ? potentialClients.Max(s => s.Length) : 0);
                var potentialUsers = potentialFeatures.Where(x => x.users?.Any() == true)
                                                      .SelectMany(x => x.users)
                                                      .Select(x => x.name)
                                                      .ToArray();
                columnWidth["user"] = Math.Max("user".Length, potentialUsers.Any() ? potentialUsers.Max(s => s.Length) : 0);

                var userColumns = new string[] { "client", "user" };
                var col2 = String.Join(separatorString, userColumns.Select(s => s.PadRight(columnWidth[s])));

                // Row numbers start at 1 and follow the name order, not the JSON order.
                int ix = 1;
                foreach (var feature in potentialFeatures)
                {
                    // 行番号
                    var indexText = (ix++).ToString().PadLeft(4, ' ');
                    result = result + indexText + separatorString + col1 + separatorString + "\n";

                    // ライセンス情報
                    var indentText = new string(' ', 4);
                    var text = indentText;
                    foreach (var title in columns)
                    {
                        text = text + separatorString + feature.CreateDisplayString(title).PadRight(columnWidth[title]);
                    }
                    result = result + text + "\n";

                    result = result + "\n";

                    // ユーザー情報
                    if (feature.users?.Length > 0)
                    {
                        // The client/user header is written only for features with at least one
                        // user, followed by one line per user and a closing blank line.
                        result = result + indentText + separatorString + col2 + "\n";

                        foreach (var user in feature.users ?? new Users[] { })
                        {
                            text = indentText;

                            // client の値
                            text = text + separatorString + user.node.PadRight(columnWidth["client"]);
                            // user の値
                            text = text + separatorString + user.name.PadRight(columnWidth["user"]);

                            result = result + text + "\n";
                        }

                        result = result + "\n";
                    }

                }

                return result;
            }
        }

        /// <summary>
        /// The values 1, 2 and 3 go into the client utility's -L option, and
        /// CreateClientUtilityArgument compares against them to choose the server and port options.
        /// </summary>
        private enum LicenseType
        {
            NodeLock = 1,
            Floating,
            Commuter
        }

        // ライセンス取得[RMS]
        private static bool GetRmsLicenseStatus(string exeName,LicenseType type, string server, string port, out string result)
        {
            // Runs the client utility for one license type with its output sent to the file named
            // by TempFileManager, waits for it to exit, and reads that file only on exit code 0.
            // It returns true when any text was read. The exit code starts at int.MinValue so it
            // can never pass as success.
            result = "";
            using (TempFileManager tempFileManager = new TempFileManager())
            {
                int exitCode = int.MinValue;
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = exeName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    Arguments = CreateClientUtilityArgument(tempFileManager.FileName,
                                                            (int)type,
                                                            server,
                                                            port)
                };
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                    exitCode = p.ExitCode;
                    p.Close();
                }
                if (exitCode == 0)
                {
                    using (StreamReader sr = new StreamReader(tempFileManager.FileName))
                    {
                        result = sr.ReadToEnd();
                    }
                }
            }
            return !string.IsNullOrEmpty(result);
        }

        // ライセンス取得[RZ]
        private static bool GetRzLicenseStatus(string exeName, string licenseFile, out string result)
        {
            // The license file reaches the status tool only through the ELYSIUM_LICENSE_FILE
            // variable of the child's environment. Its JSON output becomes the status text; a
            // parse error leaves the result empty and a null deserialization makes it null, and
            // both return false.
            result = "";

            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = exeName,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };

            psi.EnvironmentVariables["ELYSIUM_LICENSE_FILE"] = licenseFile;

            using (Process p = Process.Start(psi))
            {
                // Standard output is read to the end before the process is disposed. No exit code
                // is checked, only whether the JSON yields text.
                string output = p.StandardOutput.ReadToEnd();
                try
                {
                    RzLicenseInfoArray jsonResult = JsonConvert.DeserializeObject<RzLicenseInfoArray>(output);

                    result = jsonResult?.CreateStatusString();
                }
                catch
                {
                }
            }

            return !string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Chooses RzlStatExePath when _isRzLicense holds and ClientUtilityExePath otherwise, so on
        /// 3DxSUITE builds the tool follows SelectedVersion.
        /// </summary>
        private string _checkLicStatusExe => _isRzLicense ?
                                                PreferenceSU.RzlStatExePath :
                                                PreferenceSU.ClientUtilityExePath;

        // ライセンス表示
        public CommandViewModel ShowLicenseStatusCommandViewModel
        {
            get
            {
                // Created on first read; CanExecute checks again each time whether the chosen tool
                // exists.
                if (_showLicenseStatusCommandViewModel == null)
                {
                    //ライセンス状態表示コマンド
                    var okCommand = new RelayCommand( param =>
                        {
                            // ライセンス状態表示ウィンドウを表示
                            string result = "";
                            // With _isRzLicense a single query uses the license file. Empty text
                            // from either path shows the failure message box instead of the status
                            // window.
                            if (_isRzLicense)
                            {
                                GetRzLicenseStatus(_checkLicStatusExe, Preference.LicenseFile, out result);
                            }
                            else
                            {
                                // Queries Floating, NodeLock and Commuter in that order and
                                // appends each non-empty answer followed by a newline, so a
                                // partial result still opens the window.
                                foreach (var type in new LicenseType[]
                                                    {
                                                        LicenseType.Floating,
                                                        LicenseType.NodeLock,
                                                        LicenseType.Commuter
                                                    })
                                {
                                    if (GetRmsLicenseStatus(_checkLicStatusExe, type, Preference.LicenseServer, Preference.LicensePort, out string status))
                                    {
                                        result = result + status + "\n";
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(result))
                            {
                                MessageBox.Show(Resources.FailedToGetLicenseStatus);
                                return;
                            }
                            LicenseStatusViewModel viewModel = new LicenseStatusViewModel(result);
                            var window = new LicenseStatusWindow()
                            {
                                DataContext = viewModel
                            };
                            window.ShowDialog();
                        },
                        param => IsShowLicenseStatusCommandEnabled
                    );

                    _showLicenseStatusCommandViewModel = new CommandViewModel(Resources.LicenseStatus, okCommand);
                }
                return _showLicenseStatusCommandViewModel;
            }
        }

        /// <summary>
        /// Checks whichever file _checkLicStatusExe selects at the moment of the call, so the
        /// answer can change after a version switch.
        /// </summary>
        public bool IsShowLicenseStatusCommandEnabled
        {
            get
            {
                return File.Exists(_checkLicStatusExe);
            }
        }

        // clientutilityの実行引数を生成する。
        private static string CreateClientUtilityArgument(string fileName, int type, string server, string port)
        {
            // Example with file lic.tmp, server srv and port 1234: type 2 gives -L2 -F"lic.tmp"
            // -S"srv" -P"1234", type 3 gives -L3 -F"lic.tmp" -Sno-net, and type 1 gives -L1
            // -F"lic.tmp" -P"1234".
            string argument = string.Format("-L{0} -F\"{1}\"", type, fileName);

            // ライセンスタイプがフローティングの場合、ライセンスサーバーを設定する。
            // ライセンスタイプがコミューターの場合、-Sno-net を設定する。
            if (type == (int)LicenseType.Floating)
            {
                argument = argument + " -S" + QuoteArgument(server);
            }
            else if (type == (int)LicenseType.Commuter)
            {
                argument += " -Sno-net";
            }

            // "-Pポート番号" オプションを付ける。
            if ((type == (int)LicenseType.Floating) || (type == (int)LicenseType.NodeLock))
            {
                argument = argument + " -P" + QuoteArgument(port);
            }

            return argument;
        }

        // 引数の値を1つの引数として引用符で囲む。
        private static string QuoteArgument(string value)
        {
            // Null becomes an empty quoted argument. Embedded double quotes are removed and
            // trailing backslashes trimmed, because under the usual Windows argument parsing a
            // backslash right before the closing quote would escape it. Example: a"b\ gives "ab".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        // RZ製品用の動作バージョン情報を取得する
        public CommandViewModel About3DxSUITECommandViewModel
        {
            get
            {
                if (_about3DxSUITECommandViewModel == null)
                {
                    // Opens the about window modally with a new view model on each run; unlike the
                    // shortcut dialog, it sets no Owner.
                    var command = new RelayCommand( param =>
                        {
                            About3DxSUITEViewModel viewModel = new About3DxSUITEViewModel();
                            var window = new About3DxSUITEWindow()
                            {
                                DataContext = viewModel
                            };
                            window.ShowDialog();
                        },
                        param => true
                    );

                    _about3DxSUITECommandViewModel = new CommandViewModel(Resources.About3DxSUITE, command);
                }
                return _about3DxSUITECommandViewModel;
            }
        }

        public Visibility About3DxSUITECommandVisibility
        {
            get
            {
                // Uses the same 3DxSUITE check as _isRzLicense, and is one of the two inputs to
                // HelpMenuVisibility.
                return PreferenceSUCommon.Is3DxSUITE() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

    }
}
