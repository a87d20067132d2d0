/*
 * Holds an application's settings in memory and moves them between the stored settings and the
 * running program. The static Load resolves the installation and reads the definition file into
 * AsfalisConfiguration. It then builds one CadConfigurationList per installed CAD or standalone
 * service through CreateCadConfigurationListList, and Initialize lays product defaults and then
 * stored values over those lists. Save turns the current state back into a PreferenceSUData,
 * merges it with what is already stored, and writes only when something changed. The class also
 * resolves product directories, and it creates and removes desktop and program-menu shortcuts
 * whose paths it records under registry subkeys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using SettingUtilImpl.Model.Asfalis;
using SettingUtilImpl.Model.UseCase;

namespace SettingUtilImpl.Model
{
	/// <summary>
	/// Instances are made only through the private constructors, which the static Load overloads
	/// wrap. A copy rebuilds the CAD lists and their entries as new objects, but it shares every
	/// other reference-typed field with its source.
	/// </summary>
	public class Preference
	{
		#region static members

		/// <summary>
		/// Registry subkeys that record created shortcuts. Each has one child key per CadId, and
		/// within it one value per CAD version that holds the shortcut file path, which
		/// RemoveShortcuts later reads back.
		/// </summary>
		private const string RegistrySubKeyDesktopShortcuts = "ShortcutsDesktop";
		private const string RegistrySubKeyProgramMenuShortcuts = "ShortcutsProgramMenu";

		#endregion

		#region field

		/// <summary>
		/// Built after the installation lookup, from the company and ProductName. It stores and
		/// opens shortcut records in either the current-user or the local-machine hive.
		/// </summary>
		private readonly Elysium.ApplicationBase.Model.RegistryHandler _registryHandler;
		/// <summary>
		/// Looked up once in the constructor and may be null. When it is null, ProductName and
		/// ProgramMenuDirectoryName fall back to "Elysium", ProductMode to an empty string, and
		/// InstallDirectory to the settings manager.
		/// </summary>
		private readonly InstallerHelper.AdtInstallation _adtInstallation;

		private readonly string _preferenceJsonPath;

		#region For Plugins

		/// <summary>
		/// Backing field for CadPluginRootDir, whose getter fills it from the installation location
		/// whenever it is empty.
		/// </summary>
		private string _cadPluginRootDir;

		/// <summary>
		/// The three settings services are passed to the constructor. Initialize, ClearUserSettings
		/// and the save path call them without a null check, so an instance built with nulls here
		/// cannot load or save.
		/// </summary>
		private IPreferenceSUSettingsLoader SettingsLoader { get; }

		private IPreferenceSUSettingsWriter SettingsWriter { get; }

		private IPreferenceSUSettingsLoaderRecursively SettingsLoaderRecursively { get; }

		#endregion

		#endregion

		#region properties

		private static log4net.ILog Logger
		{
			// Creates the logger on first use, named after the declaring type, and keeps it in the
			// static _logger field.
			get { return _logger ?? (_logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType)); }
		}

		public string AppName { get; private set; }

		public string Version { get; private set; }

		/// <summary>
		/// Settings directory of the LocalAppData scope, or null when the settings manager reports
		/// failure. GetPathInProductApplicationData uses it as its base directory.
		/// </summary>
		private string AppDataDirectory { get; set; }

		/// <summary>
		/// Settings directory of the AllUser scope, or null on failure. It is the base for
		/// public-document paths and for the shortcut batch directory.
		/// </summary>
		private string PublicDocumentDirectory { get; set; }

		public string LicenseServer { get; set; }

		public string LicensePort { get; set; }

		public string LicenseFile { get; set; }

		public int ComponentTimeout { get; set; }

		public string EnvironmentVariables { get; set; }
		public string AsfalisModuleDirectory { get; set; }

		public List<ScenarioDirectory> ScenarioDirectoryList { get; set; }

		/// <summary>
		/// Recomputed on every read from the current Version, so it changes once Load assigns
		/// Version.
		/// </summary>
		public string ThirdPartyNoticesPath => PreferenceSU.GetThirdPartyNoticesPath(Version);

		public string CustomComponentDirectory { get; set; }

		public bool UseAsfalisFeature { get; set; }

		public bool SavePreviousTranslationOption { get; set; }

		public string WorkingDirectory { get; set; }

		public ApplicationConfiguration ApplicationConfiguration { get; set; }

		public List<CadConfigurationList> CadConfigurationListList { get; set; }

		public string LogRootDirectory { get; set; }

		public int? LengthUnit { get; set; }

		public string Language { get; set; }

		public AsfalisConfiguration AsfalisConfiguration { get; set; }

		internal InstallerHelper.AdcHelper.AdcInstallation AdcInstallation { get; set; }

		public string ProductName => _adtInstallation != null ? _adtInstallation.ProductName : "Elysium";

		public string ProductMode => _adtInstallation != null ? _adtInstallation.ProductMode : "";

		/// <summary>
		/// Returns the installation location when an installation was found. Otherwise it asks the
		/// settings manager with the current AppName and Version and returns null for any nonzero
		/// result code.
		/// </summary>
		private string InstallDirectory
		{
			get
			{
				if (_adtInstallation != null)
				{
					return _adtInstallation.Location;
				}

				var ret = _settingManager.GetInstallDirectory(out string installDirectory, AppName, Version);
				return ret == 0 ? installDirectory : null;
			}
		}

		public string ProgramMenuDirectoryName => _adtInstallation != null ? _adtInstallation.ProgramMenuDirectoryName : "Elysium";

		#endregion

        public bool IsApplicationUsersOnlyCurrentUser()
        {
            // The null-conditional makes this false when no installation was found. When true,
            // shortcuts go to the current-user registry hive and product data goes under
            // LocalApplicationData.
            return _adtInstallation?.ApplicationUsers == "OnlyCurrentUser";
        }

        /// <summary>
        /// When the application configuration names a fixed scenario directory, this replaces the
        /// whole list with that one directory under the install directory. It runs after each
        /// assignment of the list in the constructor and in Initialize, so the fixed directory wins
        /// over stored and default ones.
        /// </summary>
        private void OverrideByFixedScenarioDirectory()
        {
            if (ApplicationConfiguration == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(ApplicationConfiguration.FixedScenarioDirectory))
            {
                ScenarioDirectoryList = new List<ScenarioDirectory>
                {
                    new ScenarioDirectory(Path.Combine(InstallDirectory, ApplicationConfiguration.FixedScenarioDirectory))
                };
            }
        }

        /// <summary>
        /// Passing no source preference selects the fresh-installation path of the main
        /// constructor, with no settings services.
        /// </summary>
        private Preference() : this(null, null, null, null) { }

		/// <summary>
		/// Has two paths. With a source, it copies that instance, deep-copying the CAD lists.
		/// Without one, it seeds the scenario directory from the other installation and sets the
		/// module and plugin directories. Both paths look up the installation first.
		/// </summary>
		private Preference(Preference preference,
			IPreferenceSUSettingsLoader settingsLoader, IPreferenceSUSettingsWriter settingsWriter, IPreferenceSUSettingsLoaderRecursively settingsLoaderRecursively,
			string asfalisModuleDirectory = null)
		{
			SettingsLoader = settingsLoader;
			SettingsWriter = settingsWriter;
			SettingsLoaderRecursively = settingsLoaderRecursively;

			_adtInstallation = InstallerHelper.AdtInstallation.FindAdtInstallation();
			if (_adtInstallation == null)
			{
				Logger.Error("_adtIntstalaltion = null");
			}
			else
			{
				Logger.Debug("location = " + _adtInstallation.Location);
				Logger.Debug("ProductMode = " + _adtInstallation.ProductMode);
				Logger.Debug("ProductName = " + _adtInstallation.ProductName);
				Logger.Debug("ProgramMenuDirectoryName = " + _adtInstallation.ProgramMenuDirectoryName);
			}
			// This must follow the assignment of _adtInstallation, because ProductName reads that
			// field. Built any earlier, the handler would always use the fallback name.
			_registryHandler = new Elysium.ApplicationBase.Model.RegistryHandler(PreferenceSU.Company, ProductName);

			// The list always starts empty and never null. The fresh path leaves it empty until
			// CreateCadConfigurationListList fills it.
			CadConfigurationListList = new List<CadConfigurationList>();

			if (preference != null)
			{
				AsfalisConfiguration = preference.AsfalisConfiguration;
				ApplicationConfiguration = preference.ApplicationConfiguration;

				AdcInstallation = preference.AdcInstallation;
				LicenseServer = preference.LicenseServer;
				LicensePort = preference.LicensePort;
				LicenseFile = preference.LicenseFile;
				ComponentTimeout = preference.ComponentTimeout;
				EnvironmentVariables = preference.EnvironmentVariables;
				AsfalisModuleDirectory = preference.AsfalisModuleDirectory;
				CadPluginRootDir = preference.CadPluginRootDir;

				UseAsfalisFeature = preference.UseAsfalisFeature;
				AppName = preference.AppName;
				Version = preference.Version;
				AppDataDirectory = preference.AppDataDirectory;
				PublicDocumentDirectory = preference.PublicDocumentDirectory;

				// Each list and entry is rebuilt, so changing the copy's flags, versions or
				// parameters leaves the source alone. ConfigDefinitionList is still shared by
				// reference.
				preference.CadConfigurationListList.ForEach(cadConfigurationList => 
				{
					CadConfigurationListList.Add(new CadConfigurationList(cadConfigurationList.CadId, cadConfigurationList.Label, cadConfigurationList.IsOnMemoryModeSupported, cadConfigurationList.IsWriterOnMemoryModeSupported) 
					{
						ConfigurationList = new ObservableCollection<ConfigurationCad>(cadConfigurationList.ConfigurationList.Select(existingConfigurationCad => 
						{
							// The clone gets null as its source, so its install directory comes
							// from the initializer. Its constructor pre-seeds the parameter keys
							// for the CAD, and the loop below then overwrites them.
							var clone = new ConfigurationCad(cadConfigurationList.CadId, existingConfigurationCad.CadVersion, existingConfigurationCad.CadVersionDisplayName, existingConfigurationCad.ConfigDefinitionList, null, existingConfigurationCad.IsCadConfig) 
							{ 
								CadInstallDir = existingConfigurationCad.CadInstallDir,
								IsConfigured = existingConfigurationCad.IsConfigured,
								ConfigDefinitionList = existingConfigurationCad.ConfigDefinitionList,
								WriterAdapterType = existingConfigurationCad.WriterAdapterType,
								ReaderAdapterType = existingConfigurationCad.ReaderAdapterType,
								IsEnabled = existingConfigurationCad.IsEnabled,
							};
							// Values are copied key by key onto the pre-seeded dictionary. A key
							// present in the source overwrites its seeded entry, and a seeded key
							// missing from the source stays null.
							foreach (var pair in existingConfigurationCad.ConfigurationParameterDictionary)
							{
								clone.ConfigurationParameterDictionary[pair.Key] = pair.Value;
							}

							return clone;
						})),
						PrimaryCadVersion = cadConfigurationList.PrimaryCadVersion,
						IsOnMemoryMode = cadConfigurationList.IsOnMemoryMode,
						IsWriterOnMemoryMode = cadConfigurationList.IsWriterOnMemoryMode,
						UseStandaloneAdapter = cadConfigurationList.UseStandaloneAdapter,
					});
				});

				WorkingDirectory = preference.WorkingDirectory;
				// The scenario list reference is shared with the source. If a fixed directory is
				// configured, the next call points only this copy at a new list.
				ScenarioDirectoryList = preference.ScenarioDirectoryList;
				OverrideByFixedScenarioDirectory();
				CustomComponentDirectory = preference.CustomComponentDirectory;
				LogRootDirectory = preference.LogRootDirectory;
				LengthUnit = preference.LengthUnit;
				Language = preference.Language;
				SavePreviousTranslationOption = preference.SavePreviousTranslationOption;
				_preferenceJsonPath = preference._preferenceJsonPath;
			}
			else
			{
				// On a fresh instance, the other installation's scenario directory, when one is
				// found, becomes the single default entry.
				AdcInstallation = InstallerHelper.AdcHelper.GetInstallation();
				if (AdcInstallation != null)
				{
					ScenarioDirectoryList = new List<ScenarioDirectory>
					{
						new ScenarioDirectory(AdcInstallation.ScenarioDirectory)
					};
				}

				OverrideByFixedScenarioDirectory();
				// A null argument becomes an empty string, so Load's empty check then falls back
				// to the stored module directory.
				AsfalisModuleDirectory = asfalisModuleDirectory ?? "";
				// During construction, AppName and Version are still null, so without an
				// installation this asks the settings manager with null values. An empty result is
				// later replaced by the installation location in the getter.
				CadPluginRootDir = InstallDirectory;
			}
		}

		/// <summary>
		/// Deletes the stored settings of one scope, then reloads whatever stored settings remain.
		/// The CAD lists are rebuilt in the same order Load and Initialize use: create, apply
		/// product defaults, then apply stored values. Without that order, the stored values would
		/// be overwritten by the defaults.
		/// </summary>
		public void ClearUserSettings(bool allUser)
		{
			var user = allUser ? UserType.AllUser : UserType.LocalAppData;
			ClearSettings(user, AppName, Version);

			// After clearing the LocalAppData scope, the reload uses Unspecified rather than the
			// cleared scope, which is the same value Initialize uses for loads that are not for
			// all users.
			if (!allUser) user = UserType.Unspecified;
			PreferenceSUData preference;
			SettingsLoaderRecursively.LoadSettingsRecursively((int)user, AppName, Version, out preference);

			LicensePort = preference.LicensePort;
			LicenseServer = preference.LicenseServer;
			// A missing EnableScenarioExecute counts as true.
			UseAsfalisFeature = preference.EnableScenarioExecute ?? true;
			EnvironmentVariables = preference.EnvironmentVariables;
			CreateCadConfigurationListList();
			ApplyCadConfigurationDefaults();
			InitializeCadConfigurationListList(preference);
			WorkingDirectory = preference.WorkingDirectory;
			// A missing timeout becomes 0.
			ComponentTimeout = preference.ComponentTimeout.GetValueOrDefault();
			SavePreviousTranslationOption = preference.SavePreviousTranslationOption ?? true;

			// A null stored list becomes an empty list, never null.
			ScenarioDirectoryList = new List<ScenarioDirectory>(preference.ScenarioDirectoryList?.Select(v => new ScenarioDirectory(v)) ?? Enumerable.Empty<ScenarioDirectory>());
			AsfalisModuleDirectory = preference.ComponentModuleDirectory;
			CustomComponentDirectory = preference.CustomComponentDirectory;
			LogRootDirectory = preference.LogRootDirectory;
			LengthUnit = preference.LengthUnit;
			Language = preference.Language;
		}

		/// <summary>
		/// Rebuilds the CAD lists from the definitions held in AsfalisConfiguration, which must
		/// already be set. Each CAD gets a list of the versions whose adapter component is
		/// installed. Each installed standalone service that has configs gets a one-entry list. The
		/// old lists are always cleared first.
		/// </summary>
		public void CreateCadConfigurationListList()
		{
			// The labels are chosen by the two-letter UI language of the current thread, for
			// example "en".
			var language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

			var config = AsfalisConfiguration.ConfigSetting;

			CadConfigurationListList.Clear();

			// When the module directory is missing or empty, the lists are left empty. That
			// happens after Load when neither an argument nor stored data gave a directory.
			if (!Directory.Exists(AsfalisModuleDirectory))
			{
				return;
			}			

			foreach (var cadInfo in config.CadInfoList.Items)
			{
				var list = new ObservableCollection<ConfigurationCad>();
				var cadId = config.FindCadIdByCadInfoId(cadInfo.Id);
				if (cadId == null)
				{
					continue;
				}

				if (cadInfo.CadVersionList != null)
				{
					foreach (var cadVersion in cadInfo.CadVersionList.Items)
					{
						if (!AsfalisConfiguration.IsAdapterComponentInstalled(AsfalisModuleDirectory, cadId, cadVersion.Id))
						{
							continue;
						}

						// An empty installation key falls back to the version id for the
						// install-path lookups.
						var installationKey = cadVersion.InstallationKey;
						if (string.IsNullOrEmpty(installationKey))
						{
							installationKey = cadVersion.Id;
						}

						var item = new ConfigurationCad(cadId, cadVersion.Id, cadVersion.Label, cadInfo.ConfigList.Items);
						// A found install path marks the entry configured, and enables it only
						// when the directory actually exists.
						var cadInstalledPath = InstallerHelper.Common.GetCadInstalledPath(cadId, installationKey);
						if (!string.IsNullOrEmpty(cadInstalledPath))
						{
							item.CadInstallDir = cadInstalledPath;
							item.IsConfigured = true;
							item.IsEnabled = Directory.Exists(cadInstalledPath);
						}
						// These branches override the install-path result. Single-dummy entries,
						// QIF and Inventor are always configured and enabled. InventorCf is
						// enabled only when an Inventor install directory is found for the key.
						if (item.IsSingleDummyCadVersion)
						{
							item.IsConfigured = true;
							item.IsEnabled = true;
						}
						else if (item.CadId == CadId.Qif || item.CadId == CadId.Inventor)
						{
							item.IsConfigured = true;
							item.IsEnabled = true;
						}
						else if (item.CadId == CadId.InventorCf)
						{
							item.IsConfigured = true;							
							item.IsEnabled = !string.IsNullOrEmpty(InstallerHelper.Inventor.GetInventorInstallDir(installationKey));
						}
						list.Add(item);
					}
				}

				// A CAD with no installed version gets no list at all.
				if (!list.Any())
				{
					continue;
				}

				var label = cadInfo.GetLabel(language);
				// The support flags are strings, and only "1" means supported. Any other value,
				// including null, gives false.
				CadConfigurationListList.Add(new CadConfigurationList(cadId, label, cadInfo.IsOnMemoryModeSupported == "1", cadInfo.IsWriterOnMemoryModeSupported == "1") { ConfigurationList = list });
			}

			foreach (var serviceInfo in config.ServiceList.Items)
			{
				// Services bound to a CAD are skipped here, so only standalone services get their
				// own list.
				if (!string.IsNullOrEmpty(serviceInfo.CadId))
				{
					continue;
				}

				if (!AsfalisConfiguration.IsOptimizerComponentInstalled(AsfalisModuleDirectory, serviceInfo.Id))
				{
					continue;
				}

				if (!serviceInfo.ConfigList.Items.Any())
				{
					continue;
				}

				var label = serviceInfo.GetLabel(language);

				// The service id stands in as the CadId and the version is null. isCadConfig is
				// false, which makes IsSingleDummyCadVersion true and keeps the list out of the
				// per-CAD mode maps when saving.
				var item = new ConfigurationCad(serviceInfo.Id, null, label, serviceInfo.ConfigList.Items, null, false);
				item.IsConfigured = true;
				item.IsEnabled = true;
				var list = new ObservableCollection<ConfigurationCad>
				{
					item
				};

				CadConfigurationListList.Add(new CadConfigurationList(serviceInfo.Id, label, false, false, false) { ConfigurationList = list });
			}
		}

		/// <summary>
		/// The user environment goes to the AllUser settings directory for an all-user save, and
		/// otherwise to the LocalAppData directory.
		/// </summary>
		private string GetDirectoryToWriteUserEnvironment(bool saveAllUser)
		{
			var user = saveAllUser ? UserType.AllUser : UserType.LocalAppData;
			return PreferenceSU.GetSettingsDirectory((int)user, AppName, Version);
		}

		/// <summary>
		/// Runs the full merge and comparison but discards the merged data, so it reports only
		/// whether Save would write.
		/// </summary>
		public bool NeedToBeSaving(bool saveAllUser = false)
		{
			return NeedToBeSaving(out _, saveAllUser);
		}

		/// <summary>
		/// Snapshots the current in-memory state into a new PreferenceSUData.
		/// CreatePreferenceForSave then decides whether that snapshot differs from what is stored
		/// and builds the data to write.
		/// </summary>
		private bool NeedToBeSaving(out PreferenceSUData preferenceSUData, bool saveAllUser = false)
		{
			var preferenceData = new PreferenceSUData(false)
			{
				LicensePort = LicensePort,
				LicenseServer = LicenseServer,
				EnableScenarioExecute = UseAsfalisFeature,
				LicenseFile = LicenseFile,

				EnvironmentVariables = EnvironmentVariables,
			};

			// Only real CAD lists contribute primary version and mode flags. Service lists are
			// skipped here, but their configured entries are still written below.
			foreach (var cadConfiguration in CadConfigurationListList)
			{
				if (cadConfiguration.IsCadConfigurationList)
				{
					preferenceData.CadIdToDefaultCadVersion[cadConfiguration.CadId] = cadConfiguration.PrimaryCadVersion;
					preferenceData.CadIdToIsOnMemoryMode[cadConfiguration.CadId] = cadConfiguration.IsOnMemoryMode;
					preferenceData.CadIdToIsWriterOnMemoryMode[cadConfiguration.CadId] = cadConfiguration.IsWriterOnMemoryMode;
					preferenceData.CadIdToUseStandaloneAdapter[cadConfiguration.CadId] = cadConfiguration.UseStandaloneAdapter;
				}
			}
			preferenceData.WorkingDirectory = WorkingDirectory;
			preferenceData.ComponentTimeout = ComponentTimeout;
			preferenceData.SavePreviousTranslationOption = SavePreviousTranslationOption;
			// A null scenario list is saved as an empty list.
			preferenceData.ScenarioDirectoryList = new List<PreferenceSUData.ScenarioInfo>(ScenarioDirectoryList?.Select(v => new PreferenceSUData.ScenarioInfo(v.Path, v.Label)) ?? Enumerable.Empty<PreferenceSUData.ScenarioInfo>());
			preferenceData.ComponentModuleDirectory = AsfalisModuleDirectory;
			preferenceData.CustomComponentDirectory = CustomComponentDirectory;
			preferenceData.Language = Language;
			preferenceData.LengthUnit = LengthUnit;
			preferenceData.LogRootDirectory = LogRootDirectory;

			// Only configured entries are written. Each carries its install directory under
			// KeyCadInstallDir together with its parameters.
			CadConfigurationListList.ForEach(cadConfigurationList =>
			{
				foreach (var cadConfiguration in cadConfigurationList.ConfigurationList)
				{
					if (!cadConfiguration.IsConfigured)
					{
						continue;
					}

					var cadConfig = new PreferenceSUData.CadConfiguration
					{
						CadId = cadConfigurationList.CadId,
						ElVersion = cadConfiguration.CadVersion,
						WriterAdapterType = cadConfiguration.WriterAdapterType,
						ReaderAdapterType = cadConfiguration.ReaderAdapterType,
						IsEnabled = cadConfiguration.IsEnabled,
					};
					cadConfig.ParameterDictionary[PreferenceSUData.KeyCadInstallDir] = cadConfiguration.CadInstallDir;
					foreach (var pair in cadConfiguration.ConfigurationParameterDictionary)
					{
						// Blank values are normalised to null, so " " and "" are stored the same
						// way as a missing value.
						if( !string.IsNullOrWhiteSpace(pair.Value) )
						{
							cadConfig.ParameterDictionary[pair.Key] = pair.Value;
						}
						else
						{
							cadConfig.ParameterDictionary[pair.Key] = null;
						}
					}
					preferenceData.CadConfigurationList.Add(cadConfig);
				}
			});

			return CreatePreferenceForSave(saveAllUser, preferenceData, out preferenceSUData);
		}

		/// <summary>
		/// Returns true without writing when nothing changed. Otherwise it writes the user
		/// environment first and then returns the result of the settings writer for the chosen
		/// scope.
		/// </summary>
		public bool Save(bool saveAllUser = false)
		{
			PreferenceSUData savePref;

			if (!NeedToBeSaving(out savePref, saveAllUser))
			{
				return true;
			}

			var envVariables = savePref.EnvironmentVariables;
			if (envVariables != null)
			{
				// The environment is written only when the merged data carries environment
				// variables.
				InstallerHelper.Common.WriteUserEnvironment(GetDirectoryToWriteUserEnvironment(saveAllUser), envVariables);
			}

			var userType = saveAllUser ? UserType.AllUser : UserType.LocalAppData;
			return SettingsWriter.WriteSettings((int)userType, AppName, Version, savePref, out _);
		}

		/// <summary>
		/// Loads the effective stored settings, all-user or Unspecified, using an empty baseline if
		/// the load fails. CreateUpdatePreference merges the current state into them and reports a
		/// change flag. Returns false when the merge yields nothing or nothing changed. Otherwise
		/// savePref is the merged data itself for an all-user save handled in a separate process,
		/// or the target scope's own stored data overwritten with the merged result.
		/// </summary>
		private bool CreatePreferenceForSave(bool saveAllUser, PreferenceSUData currentPref, out PreferenceSUData savePref)
		{
			savePref = null;
			var userType = saveAllUser ? UserType.AllUser : UserType.Unspecified;


			PreferenceSUData loadPref;
			if (!SettingsLoaderRecursively.LoadSettingsRecursively((int)userType, AppName, Version, out loadPref))
			{
				loadPref = new PreferenceSUData(false);
			}

			var newPref = loadPref.CreateUpdatePreference(currentPref, out var updateFlag);

			if (newPref == null || !updateFlag)
			{
				return false;
			}

			if (saveAllUser && PreferenceSU.IsSavedInSeparateProcess)
			{
				savePref = newPref;
			}
			else
			{
				var saveUserType = saveAllUser ? UserType.AllUser : UserType.LocalAppData;
				// The target scope is read on its own, here LocalAppData rather than Unspecified
				// for a per-user save, so that OverwriteSettings is applied on top of that scope's
				// stored data.
				if (!SettingsLoader.LoadSettings((int)saveUserType, AppName, Version, DateTime.MinValue, out savePref, out _))
				{
					savePref = new PreferenceSUData(false);
				}

				savePref.OverwriteSettings(newPref);
			}

			return true;
		}

		/// <summary>
		/// Returns true unless an application configuration exists with a non-empty
		/// ReaderEnabledCadIdList. In that case it returns true only when cadId is a key of
		/// ReaderCadIdToParameterList.
		/// </summary>
		public bool IsReaderConfigurationEnabled(string cadId)
		{
			bool isReaderConfigurationEnabled = true;

			if (ApplicationConfiguration != null && ApplicationConfiguration.ReaderEnabledCadIdList.Any())
			{
				isReaderConfigurationEnabled = ApplicationConfiguration.ReaderCadIdToParameterList.ContainsKey(cadId);
			}

			return isReaderConfigurationEnabled;
		}

		/// <summary>
		/// Checks for the folder cad_plugin\&lt;cadId&gt;\&lt;framework dir&gt; under the plugin
		/// root. When the version converts to null, it checks only cad_plugin\&lt;cadId&gt;.
		/// </summary>
		public bool IsCadPluginSupported(string cadId, string cadVersion)
		{
			if (cadId == null || CadPluginDir == null)
			{
				return false;
			}

			var fwDirectoryName = InstallerHelper.Common.ConvertElVersionToFwDirectoryName(cadId, cadVersion);
			return Directory.Exists(Path.Combine(CadPluginDir, cadId, fwDirectoryName ?? ""));
		}

		/// <summary>
		/// Wraps the private constructor. A null preference gives a fresh instance that has no
		/// AsfalisConfiguration and no CAD lists yet.
		/// </summary>
		internal static Preference Load(Preference preference,
			IPreferenceSUSettingsLoader settingsLoader, IPreferenceSUSettingsWriter settingsWriter, IPreferenceSUSettingsLoaderRecursively settingsLoaderRecursively,
			 string asfalisModuleDirectory = null)
		{
			return new Preference(preference, settingsLoader, settingsWriter, settingsLoaderRecursively, asfalisModuleDirectory);
		}

		/// <summary>
		/// The order matters. Installation info is set up before the instance is built, because the
		/// constructor looks up the installation. AsfalisConfiguration is set before
		/// CreateCadConfigurationListList and Initialize, because both dereference it. AppName and
		/// Version are set before Initialize, because it loads settings with them.
		/// </summary>
		internal static Preference Load(
			IPreferenceSUSettingsLoader settingsLoader, IPreferenceSUSettingsWriter settingsWriter, IPreferenceSUSettingsLoaderRecursively settingsLoaderRecursively,
			string asfalisModuleDirectory = null, string appName = null, string version = null, int user = -1)
		{
			var appVersion = PreferenceSU.Version(version);
			Logger.DebugFormat("Load(asfalisModuleDirectory = {0}, appName = {1}, version = {2}, user = {3}", asfalisModuleDirectory ?? "null", appName ?? "null", appVersion.Version ?? "null", user);

			InstallerHelper.AdtInstallation.Initialize(PreferenceSU.Company, PreferenceSU.Series.Path, appName, appVersion.Registry);
			var configSetting = AsfalisConfigSetting.ConfigSetting.Deserialize(PreferenceSUCommon.GetDefinitionDirectory(appVersion.Version));

			var preference = Load(null, settingsLoader, settingsWriter, settingsLoaderRecursively, asfalisModuleDirectory);

			preference.AsfalisConfiguration = new AsfalisConfiguration(configSetting);

			PreferenceSUData loadPref;
			// The load result is not checked, so loadPref may be null. The null-conditional below
			// allows for that.
			settingsLoaderRecursively.LoadSettingsRecursively(user, appName, appVersion.Version, out loadPref);

			// Precedence for the module directory is the explicit argument, then the stored
			// ComponentModuleDirectory, then an empty string.
			if (string.IsNullOrEmpty(preference.AsfalisModuleDirectory))
			{
				if (!string.IsNullOrEmpty(loadPref?.ComponentModuleDirectory))
				{
					preference.AsfalisModuleDirectory = loadPref.ComponentModuleDirectory;
				}
				else
				{
					preference.AsfalisModuleDirectory = "";
				}
			}
			
			preference.AppName = appName;
			preference.Version = appVersion.Version;
			preference.AppDataDirectory = GetAppDataDirectory(appName, preference.Version);
			preference.PublicDocumentDirectory = GetPublicDocumentDirectory(appName, preference.Version);

			preference.CreateCadConfigurationListList();
			// Passes no JSON paths, so ApplicationConfiguration.Deserialize receives null for its
			// path.
			preference.Initialize(null, null, user);
			return preference;
		}

		/// <summary>
		/// Reads the application configuration, applies product defaults to the CAD lists, and then
		/// lays any stored values over them. ApplicationConfiguration must be assigned before the
		/// defaults run, because ApplyApplicationConfiguration dereferences it.
		/// </summary>
		internal void Initialize(string preferenceJsonPath, string applicationConfigurationJsonPath = null, int user = -1)
		{
			ApplicationConfiguration = ApplicationConfiguration.Deserialize(AsfalisConfiguration, applicationConfigurationJsonPath);

			ApplyCadConfigurationDefaults();
			this.SavePreviousTranslationOption = true;

			// Only AllUser keeps its scope, and every other value loads as Unspecified. For
			// example, user 2 (LocalAppData) becomes -1.
			var userType = user == (int)UserType.AllUser ? (UserType)user : UserType.Unspecified;
			PreferenceSUData preference;
			SettingsLoaderRecursively.LoadSettingsRecursively((int)userType, AppName, Version, out preference);
			// When nothing is stored, the defaults stay, and the scenario list and directories
			// keep the values set during construction and Load.
			if (preference != null)
			{
				LicenseServer = preference.LicenseServer;
				LicensePort = preference.LicensePort;
				LicenseFile = preference.LicenseFile;
				UseAsfalisFeature = preference.EnableScenarioExecute ?? true;
				InitializeCadConfigurationListList(preference);
				WorkingDirectory = preference.WorkingDirectory;
				ComponentTimeout = preference.ComponentTimeout.GetValueOrDefault();
				SavePreviousTranslationOption = preference.SavePreviousTranslationOption ?? true;
				EnvironmentVariables = preference.EnvironmentVariables;

				AppDataDirectory = GetAppDataDirectory(AppName, Version);
				PublicDocumentDirectory = GetPublicDocumentDirectory(AppName, Version);

				ScenarioDirectoryList = new List<ScenarioDirectory>(preference.ScenarioDirectoryList?.Select(v => new ScenarioDirectory(v)) ?? Enumerable.Empty<ScenarioDirectory>());
				// An empty stored list falls back to the other installation's scenario directory,
				// and then the fixed directory, if configured, replaces everything.
				if (ScenarioDirectoryList == null || ScenarioDirectoryList.Count == 0)
				{
					if (AdcInstallation != null)
					{
						ScenarioDirectoryList = new List<ScenarioDirectory>
						{
							new ScenarioDirectory(AdcInstallation.ScenarioDirectory)
						};
					}
				}
				OverrideByFixedScenarioDirectory();
				CustomComponentDirectory = preference.CustomComponentDirectory;
				LogRootDirectory = preference.LogRootDirectory;
				LengthUnit = preference.LengthUnit;
				Language = preference.Language;
			}
		}

		/// <summary>
		/// The product defaults of every CAD list, which the stored values then override.
		/// </summary>
		private void ApplyCadConfigurationDefaults()
		{
			// The primary version starts at the last entry, and then every configured entry
			// overwrites it, so the last configured entry wins. For versions A (configured), B
			// (configured) and C, the result is B. If none is configured, the result is C.
			CadConfigurationListList.ForEach(list =>
			{
				if (list.ConfigurationList.Any())
				{
					list.PrimaryCadVersion = list.ConfigurationList.Last().CadVersion;
					foreach (var item in list.ConfigurationList)
					{
						if (item.IsConfigured)
						{
							list.PrimaryCadVersion = item.CadVersion;
						}
						ApplyApplicationConfiguration(item.CadId, item);
					}
				}

				// On-memory mode defaults to on for these six CAD ids and off for all others, and
				// writer on-memory mode always starts off. Stored values may later change both.
				if ((list.CadId == CadId.Creo) || (list.CadId == CadId.SolidWorks) || (list.CadId == CadId.CatiaV6_Caa) || (list.CadId == CadId.CatiaV6_Xcad) || (list.CadId == CadId.Nx || list.CadId == CadId.CatiaV5))
				{
					list.IsOnMemoryMode = true;
				}
				else
				{
					list.IsOnMemoryMode = false;
				}

				list.IsWriterOnMemoryMode = false;
			});
		}

		/// <summary>
		/// Lays stored values over the defaults. Per list, it applies the primary version, the mode
		/// flags clamped to what the list supports, and the standalone-adapter flag. Per stored
		/// entry matching both CAD id and version, it copies adapter types, enabled state, install
		/// directory and parameters. QIF entries are enabled when nothing about QIF was stored.
		/// </summary>
		private void InitializeCadConfigurationListList(PreferenceSUData preference)
		{
			CadConfigurationListList.ForEach(list =>
			{
				foreach (var pair in preference.CadIdToDefaultCadVersion)
				{
					if (list.CadId == pair.Key)
					{
						var defaultCadVersion = pair.Value;
						// A stored default version is ignored when no entry has it. For example, a
						// stored "v2" with only "v1" installed keeps the default.
						if (list.ConfigurationList.Any(v => v.CadVersion == defaultCadVersion))
						{
							list.PrimaryCadVersion = defaultCadVersion;
						}
					}
				}

				foreach (var pair in preference.CadIdToIsOnMemoryMode)
				{
					if (list.CadId == pair.Key)
					{
						list.IsOnMemoryMode = pair.Value;
					}
				}

				// Donot use Save for temporary files (memory mode) function CAD that does not support
				if (!list.IsOnMemoryModeSupported) { list.IsOnMemoryMode = false; }

				// Set after the support clamp, so these three CAD ids end up in on-memory mode
				// whatever the support flag or the stored value says.
				if ((list.CadId == CadId.SolidWorks) || (list.CadId == CadId.CatiaV6_Caa) || (list.CadId == CadId.CatiaV6_Xcad))
				{
					list.IsOnMemoryMode = true;
				}

				foreach (var pair in preference.CadIdToIsWriterOnMemoryMode)
				{
					if (list.CadId == pair.Key)
					{
						list.IsWriterOnMemoryMode = pair.Value;
					}
				}

				// Donot use Save for temporary files (memory mode) for Adapter function CAD that does not support
				if (!list.IsWriterOnMemoryModeSupported) { list.IsWriterOnMemoryMode = false; }

				foreach(var pair in preference.CadIdToUseStandaloneAdapter)
				{
					if (list.CadId == pair.Key)
					{
						list.UseStandaloneAdapter = pair.Value;
					}
				}
			});

			// Stays true unless the stored data contains at least one QIF entry. In that case the
			// stored enabled flags of QIF are kept instead of enabling every QIF version.
			bool bInitializeQifEnabledFlag = true;

			if (preference.CadConfigurationList != null)
			{
				preference.CadConfigurationList.ForEach(config =>
				{
					if (config.CadId == CadId.Qif)
					{
						bInitializeQifEnabledFlag = false;
					}

					CadConfigurationListList.ForEach(cadConfigurationListList =>
					{
						if (config.CadId == cadConfigurationListList.CadId)
						{
							foreach (var item in cadConfigurationListList.ConfigurationList)
							{
								if (config.ElVersion == item.CadVersion)
								{
									item.WriterAdapterType = config.WriterAdapterType;
									item.ReaderAdapterType = config.ReaderAdapterType;
									item.IsEnabled = config.IsEnabled;

									// Application defaults are reapplied after the stored adapter
									// types, so a positive configured default replaces the stored
									// type. Single-dummy entries are then forced enabled.
									ApplyApplicationConfiguration(config.CadId, item);
									if (item.IsSingleDummyCadVersion)
									{
										item.IsEnabled = true;
									}

									foreach (var pair in config.ParameterDictionary)
									{
										// A non-empty stored install directory replaces the
										// current one. An entry that is still enabled stays
										// enabled only if that path exists as a directory or a
										// file. An empty stored value keeps the current directory.
										// The entry counts as configured whenever some install
										// directory is known.
										if (pair.Key == PreferenceSUData.KeyCadInstallDir)
										{
											if (!string.IsNullOrEmpty(pair.Value))
											{
												var path = pair.Value;
												item.CadInstallDir = path;
												if (item.IsEnabled)
												{
													item.IsEnabled = (Directory.Exists(item.CadInstallDir) || File.Exists(item.CadInstallDir));
												}
											}
											if (!string.IsNullOrEmpty(item.CadInstallDir))
											{
												item.IsConfigured = true;
											}
										}
										else
										{
											// Every other stored key is copied as it is, null
											// included.
											item.ConfigurationParameterDictionary[pair.Key] = pair.Value;
										}
									}
								}
							}
						}
					});
				});
			}

			if (bInitializeQifEnabledFlag)
			{
				var cadListForProduct = CadConfigurationListList.Find(list => list.CadId == CadId.Qif);
				if (cadListForProduct != null)
				{
					foreach (var item in cadListForProduct.ConfigurationList)
					{
						item.IsEnabled = true;
					}
				}
			}
		}

		/// <summary>
		/// For the writer and reader services bound to the CAD, a positive default adapter type
		/// from the application configuration replaces the entry's type. A null, zero or negative
		/// default leaves the type unchanged.
		/// </summary>
		private void ApplyApplicationConfiguration(string cadId, ConfigurationCad configurationCad)
		{
			var writerServiceId = AsfalisConfiguration.FindWriterServiceByCadId(cadId);
			if (writerServiceId != null)
			{
				var defaultAdapterType = ApplicationConfiguration.GetDefaultAdapterTypeForServiceId(writerServiceId);
				if (defaultAdapterType != null && 0 < defaultAdapterType)
				{
					configurationCad.WriterAdapterType = (int)defaultAdapterType;
				}
			}
			
			var readerServiceId = AsfalisConfiguration.FindReaderServiceByCadId(cadId);
			if (readerServiceId != null)
			{
				var defaultAdapterType = ApplicationConfiguration.GetDefaultAdapterTypeForServiceId(readerServiceId);
				if (defaultAdapterType != null && 0 < defaultAdapterType)
				{
					configurationCad.ReaderAdapterType = (int)defaultAdapterType;
				}
			}
		}

		/// <summary>
		/// Picks the base directory: the LocalAppData settings directory when user is true, the
		/// AllUser one otherwise. It falls back to a special folder when the product mode is
		/// "DRAREZA_VPS" or the directory is empty. It creates only that base directory and appends
		/// the relative parts, so a base C:\X with ("logs", "a.txt") gives C:\X\logs\a.txt.
		/// </summary>
		internal string GetPathInProductApplicationDataImpl(bool user, params string[] relativePaths)
		{
			var vendorDirName = ProductMode == "DRAREZA_VPS" ? "Pelvitia" : "Elysium";
			var productSpecifiedPath = user ? AppDataDirectory : PublicDocumentDirectory;
			if (ProductMode == "DRAREZA_VPS" || String.IsNullOrEmpty(productSpecifiedPath))
			{
				// The fallback root is CommonDocuments, or LocalApplicationData for
				// current-user-only installs, whichever scope was asked for.
				var rootPath = Environment.SpecialFolder.CommonDocuments;
				if (IsApplicationUsersOnlyCurrentUser())
				{
					rootPath = Environment.SpecialFolder.LocalApplicationData;
				}
				productSpecifiedPath = Path.Combine(Environment.GetFolderPath(rootPath), vendorDirName, ProductName);
			}

			if (!Directory.Exists(productSpecifiedPath))
			{
				Directory.CreateDirectory(productSpecifiedPath);
			}

			var pathList = new List<string> { productSpecifiedPath };
			pathList.AddRange(relativePaths);

			return Path.Combine(pathList.ToArray());
		}

		internal string GetPathInProductApplicationData(params string[] relativePaths) { return GetPathInProductApplicationDataImpl(true, relativePaths); }
		internal string GetPathInProductPublicDocument(params string[] relativePaths) { return GetPathInProductApplicationDataImpl(false, relativePaths); }

		#region Plugins

		public string CadPluginRootDir
		{
			get
			{
				if (String.IsNullOrEmpty(_cadPluginRootDir) && _adtInstallation != null)
				{
					_cadPluginRootDir = _adtInstallation.Location;
				}
				return _cadPluginRootDir;
			}
			set { _cadPluginRootDir = value; }
		}

		/// <summary>
		/// Never null. With no plugin root, Path.Combine("", "cad_plugin") yields the relative path
		/// "cad_plugin".
		/// </summary>
		internal string CadPluginDir => Path.Combine(CadPluginRootDir ?? "", "cad_plugin");

		#endregion

		/// <summary>
		/// Enables the configured entries of any list that has no enabled entry, and sets adapter
		/// types from the application defaults. It then saves, and unless DT_NOT_BASE_INSTALL is
		/// "1", sets the scenario feature flag from the configuration and saves again. Each Save
		/// writes only if the merge finds a change.
		/// </summary>
		public void InitializeOnInstallation(bool save = true)
		{
			if (CadConfigurationListList != null)
			{
				foreach (var cadConfigurationList in CadConfigurationListList)
				{
					// All is true for an empty list, but then the inner loop has nothing to
					// enable.
					if (cadConfigurationList.ConfigurationList.All(cadConfiguration => !cadConfiguration.IsEnabled))
					{
						foreach (var cadConfiguration in cadConfigurationList.ConfigurationList)
						{
							if (cadConfiguration.IsConfigured)
							{
								Logger.InfoFormat("Enable {0}/{1}", cadConfigurationList.Label, cadConfiguration.CadVersion);
								cadConfiguration.IsEnabled = true;
							}
						}
					}

					foreach (var cadConfiguration in cadConfigurationList.ConfigurationList)
					{
						var writerServiceId = AsfalisConfiguration.FindWriterServiceByCadId(cadConfigurationList.CadId);
						if (writerServiceId != null)
						{
							var defaultAdapterType = ApplicationConfiguration.GetDefaultAdapterTypeForServiceId(writerServiceId);
							// Unlike ApplyApplicationConfiguration, any non-null default is
							// applied here, including zero or negative values.
							if (defaultAdapterType != null)
							{
								Logger.InfoFormat("Changing adapter type of {0}/{1} to {2}", writerServiceId, cadConfiguration.CadVersion, (int)defaultAdapterType);
								cadConfiguration.WriterAdapterType = (int)defaultAdapterType;
							}
						}

						var readerServiceId = AsfalisConfiguration.FindReaderServiceByCadId(cadConfigurationList.CadId);
						if (readerServiceId != null)
						{
							var defaultAdapterType = ApplicationConfiguration.GetDefaultAdapterTypeForServiceId(readerServiceId);
							if (defaultAdapterType != null)
							{
								Logger.InfoFormat("Changing adapter type of {0}/{1} to {2}", readerServiceId, cadConfiguration.CadVersion, (int)defaultAdapterType);
								cadConfiguration.ReaderAdapterType = (int)defaultAdapterType;
							}
						}
					}
				}

				if (save)
				{
					Save();
				}
			}

			// This returns before the feature flag is touched and before the second save.
			if (Environment.GetEnvironmentVariable("DT_NOT_BASE_INSTALL") == "1")
			{
				return;
			}

			if (ApplicationConfiguration.DisableAsfalisFeature)
			{
				Logger.Info("Disabling ASFALIS feature");
				UseAsfalisFeature = false;
			}
			else
			{
				UseAsfalisFeature = ApplicationConfiguration.UseAsfalisFeature;
			}

			if (save)
			{
				Save();
			}
		}

		/// <summary>
		/// Opens the desktop shortcut record key writable in the current-user or local-machine
		/// hive, depending on the install scope. A null cadId removes the shortcuts of every CAD.
		/// The key is closed after use.
		/// </summary>
		public void RemoveShortcutsInDesktop(string cadId = null)
		{
			if (cadId == null)
			{
				Logger.Info("Removing all shortcuts in desktop");
			}

			var shortcutsKey = IsApplicationUsersOnlyCurrentUser() ?
				_registryHandler.OpenCurrentUserSubKey(Preference.RegistrySubKeyDesktopShortcuts, true) :
				_registryHandler.OpenLocalMachineSubKey(Preference.RegistrySubKeyDesktopShortcuts, true, null);

			RemoveShortcuts(cadId, shortcutsKey);
			shortcutsKey?.Close();
		}

		public void RemoveShortcutsInProgramMenu(string cadId = null)
		{
			if (cadId == null)
			{
				Logger.Info("Removing all shortcuts in program menu");
			}

			var shortcutsKey = IsApplicationUsersOnlyCurrentUser() ?
				_registryHandler.OpenCurrentUserSubKey(Preference.RegistrySubKeyProgramMenuShortcuts, true) :
				_registryHandler.OpenLocalMachineSubKey(Preference.RegistrySubKeyProgramMenuShortcuts, true, null);

			RemoveShortcuts(cadId, shortcutsKey);
			shortcutsKey?.Close();
		}

		/// <summary>
		/// Each string value under a CAD subkey holds a shortcut path. The file is deleted if it
		/// exists, and the value is removed only once the file is gone, so a failed delete keeps
		/// the record for a later call. A subkey with no values left is removed. Errors are logged
		/// and never rethrown, and non-string values are skipped and kept.
		/// </summary>
		private void RemoveShortcuts(string cadId, RegistryKey shortcutsKey)
		{
			if (shortcutsKey == null)
			{
				return;
			}

			foreach (var subKeyName in shortcutsKey.GetSubKeyNames())
			{
				if (cadId != null)
				{
					if (subKeyName != cadId)
					{
						continue;
					}
				}

				var subKey = shortcutsKey.OpenSubKey(subKeyName, true);
				if (subKey == null)
				{
					continue;
				}
				foreach (var valueName in subKey.GetValueNames())
				{
					if (!(subKey.GetValue(valueName) is string path))
					{
						continue;
					}

					var fileExists = File.Exists(path);
					if (fileExists)
					{
						try
						{
							Logger.InfoFormat("Removing {0}", path);
							File.Delete(path);
							fileExists = false;
						}
						catch (Exception e)
						{
							Logger.Warn(e);
						}
					}

					if (!fileExists)
					{
						try
						{
							subKey.DeleteValue(valueName);
						}
						catch (Exception e)
						{
							Logger.Warn(e);
						}
					}
				}

				// ValueCount is read after the deletions, so a subkey that still holds kept or
				// non-string values survives.
				if (subKey.ValueCount == 0)
				{
					try
					{
						// Passing false suppresses the exception when the subkey is already gone.
						shortcutsKey.DeleteSubKey(subKeyName, false);
					}
					catch (Exception e)
					{
						Logger.Warn(e);
					}
				}
				subKey.Close();
			}
		}

		/// <summary>
		/// For cadId "X" and version "1" this gives "/Command:LaunchCad /CadId:X /CadVersion:1",
		/// which is passed to AsfalisProc.exe by the shortcuts.
		/// </summary>
		private string CreateLaunchCadArguments(string cadId, string cadVersion)
		{
			return string.Format("/Command:LaunchCad /CadId:{0} /CadVersion:{1}"
				, cadId, cadVersion);
		}

		/// <summary>
		/// When AppName is empty and the product info is not modified, the installation's default
		/// application name is used to resolve the public document directory instead.
		/// </summary>
		private string GetDirectoryForShortcutBatchFile()
		{
			var appName = AppName;
			if (string.IsNullOrEmpty(AppName) && !InstallerHelper.AdtInstallation.IsModifiedProductInfo)
			{
				appName = InstallerHelper.AdtInstallation.ApplicationDefault;
			}

			return GetPublicDocumentDirectory(appName, Version);
		}

		/// <summary>
		/// Only CatiaV6_Xcad has a post-process step, a batch file under its plugin folder. The
		/// arguments are always left null.
		/// </summary>
		private bool GetArgumentForCreateShortcutPostProcess(ConfigurationCad configuration, out string exePath, out string arguments)
		{
			exePath = null;
			arguments = null;

			if (configuration.CadId == CadId.CatiaV6_Xcad)
			{
				exePath = Path.Combine(CadPluginDir, configuration.CadId, "common\\SLP\\post_process.bat");
				return true;
			}

			return false;
		}

		private void CallCreateShortcutPostProcess(ConfigurationCad configuration)
		{
			string exePath;
			string arguments;
			if (GetArgumentForCreateShortcutPostProcess(configuration, out exePath, out arguments))
			{
				if (File.Exists(exePath) == false)
				{
					// A missing post-process file is only logged, and the shortcut and its
					// registry record stay in place.
					Logger.Error(exePath + " does not exist.");
					return;
				}

				// The step runs hidden and blocks until it ends.
				using (var process = new Process())
				{
					process.StartInfo.FileName = exePath;
					process.StartInfo.Arguments = arguments ?? "";
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.CreateNoWindow = true;
					process.Start();
					process.WaitForExit();
				}
			}
		}

		/// <summary>
		/// Writes the CAD start batch first, then creates the desktop shortcut. Only when a
		/// shortcut path comes back does it record the path under the CAD's subkey, with the CAD
		/// version as the value name, and run the post-process step.
		/// </summary>
		public void PrepareCadShortcutInDesktop(ConfigurationCad configuration)
		{
			var args = CreateLaunchCadArguments(configuration.CadId, configuration.CadVersion);
			var specName = InstallerHelper.Common.CreateShortcutSpecName(ProductName, configuration.CadId, configuration.CadVersionDisplayName);

			InstallerHelper.Common.CreateStartCadBatch(configuration.CadId, configuration.CadInstallDir, configuration.CadVersion, GetDirectoryForShortcutBatchFile(), CadPluginDir, configuration.ConfigurationParameterDictionary);

			var shortcutPath = InstallerHelper.Common.CreateShortcutInDesktop(GetAsfalisProcExePath(), args, specName, this.IsApplicationUsersOnlyCurrentUser());
			if (shortcutPath != null)
			{
				var subKeyName = $@"{Preference.RegistrySubKeyDesktopShortcuts}\{configuration.CadId}";
				_registryHandler.SetValue(configuration.CadVersion, shortcutPath, IsApplicationUsersOnlyCurrentUser(), subKeyName);

				CallCreateShortcutPostProcess(configuration);
			}
		}

		/// <summary>
		/// Same as the desktop variant, except that the shortcut is created before the batch file.
		/// The batch is written even when shortcut creation returns null.
		/// </summary>
		public void PrepareCadShortcutInProgramMenu(string subDirectory, ConfigurationCad configuration)
		{
			var args = CreateLaunchCadArguments(configuration.CadId, configuration.CadVersion);
			var specName = InstallerHelper.Common.CreateShortcutSpecName(ProductName, configuration.CadId, configuration.CadVersionDisplayName);
			var shortcutPath = InstallerHelper.Common.CreateShortcutInProgramMenu(subDirectory, GetAsfalisProcExePath(), args, specName, IsApplicationUsersOnlyCurrentUser());

			InstallerHelper.Common.CreateStartCadBatch(configuration.CadId, configuration.CadInstallDir, configuration.CadVersion, GetDirectoryForShortcutBatchFile(), CadPluginDir, configuration.ConfigurationParameterDictionary);

			if (shortcutPath != null)
			{
				var subKeyName = $@"{Preference.RegistrySubKeyProgramMenuShortcuts}\{configuration.CadId}";
				_registryHandler.SetValue(configuration.CadVersion, shortcutPath, IsApplicationUsersOnlyCurrentUser(), subKeyName);

				CallCreateShortcutPostProcess(configuration);
			}
		}

		/// <summary>
		/// Falls back to the temp folder plus ProductMode. With an empty ProductMode, Path.Combine
		/// returns the temp folder itself.
		/// </summary>
		public string GetTemporaryDirectory()
		{
			return String.IsNullOrEmpty(WorkingDirectory) ? Path.Combine(Path.GetTempPath(), ProductMode) : this.WorkingDirectory;
		}

		#region Private Method

		/// <summary>
		/// One settings manager is shared by every instance and static helper. It is created when
		/// the type is initialised and is used for the install and settings directory lookups.
		/// </summary>
		private static readonly SUSettingsManager _settingManager = SUSettingsManager.GetInstance();

		private static int ClearSettings(UserType user, string appName, string appVersion)
		{
			return _settingManager.ClearSettings((int)user, appName, appVersion);
		}

		/// <summary>
		/// Returns an empty string, not null, when no install directory is known, so shortcuts
		/// built from it get an empty target.
		/// </summary>
		public string GetAsfalisProcExePath()
		{
			return String.IsNullOrEmpty(InstallDirectory) ? "" : Path.Combine(InstallDirectory, "bin\\AsfalisProc.exe");
		}

		/// <summary>
		/// The version is passed only when appName is empty or the product info is modified, and
		/// null is passed otherwise. A nonzero result code gives null.
		/// </summary>
		private static string GetAppDataDirectory(string appName, string appGivenVersion)
		{
			string version = (string.IsNullOrEmpty(appName) || InstallerHelper.AdtInstallation.IsModifiedProductInfo) ? appGivenVersion : null;
			string directoryPath;
			var ret = _settingManager.GetSettingsDirectory(out directoryPath, (int)UserType.LocalAppData, appName, version);
			return ret == 0 ? directoryPath : null;
		}

		private static string GetPublicDocumentDirectory(string appName, string appGivenVersion)
		{
			string version = (string.IsNullOrEmpty(appName) || InstallerHelper.AdtInstallation.IsModifiedProductInfo) ? appGivenVersion : null;
			string directoryPath;
			var ret = _settingManager.GetSettingsDirectory(out directoryPath, (int)UserType.AllUser, appName, version);
			return ret == 0 ? directoryPath : null;
		}

		#endregion

		/// <summary>
		/// Both service checks dereference AsfalisConfiguration, so they need an instance built by
		/// Load.
		/// </summary>
		public bool HasWriterService(string cadId)
		{
			return AsfalisConfiguration.FindWriterServiceByCadId(cadId) != null;
		}

		public bool HasReaderService(string cadId)
		{
			return AsfalisConfiguration.FindReaderServiceByCadId(cadId) != null;
		}

        #region

        private static log4net.ILog _logger = null;

		/// <summary>
		/// Paths lose trailing directory separators, so "C:\a\" is stored as "C:\a". The first
		/// constructor turns null arguments into empty strings. The second copies the scenario's
		/// values as they are, so a null path stays null.
		/// </summary>
		public class ScenarioDirectory
		{
			private string _path;

			public ScenarioDirectory(string path = null, string label = null)
			{
				Path = path ?? "";
				Label = label ?? "";
			}

			public ScenarioDirectory(PreferenceSUData.ScenarioInfo scenario)
			{
				this.Path = scenario.Path;
				this.Label = scenario.Label;
			}

			public string Label { get; set; }

			public string Path
			{
				get { return _path; }
				set { _path = value?.TrimEnd(System.IO.Path.DirectorySeparatorChar); }
			}
		}

		/// <summary>
		/// The support flags and the CAD/service kind are fixed at construction, while the mode
		/// flags and primary version stay writable. Service lists pass false for isCadConfig.
		/// </summary>
		public class CadConfigurationList
		{
			public CadConfigurationList(string cadId, string label, bool isOnMemoryModeSupported, bool isWriterOnMemoryModeSupported, bool isCadConfig = true)
			{
				this.CadId = cadId;
				this.Label = label;
				this._isOnMemoryModeSupported = isOnMemoryModeSupported;
				this._isWriterOnMemoryModeSupported = isWriterOnMemoryModeSupported;
				this._isCadConfig = isCadConfig;
			}

			public string CadId { get; private set; }
			public string Label { get; private set; }

			public string PrimaryCadVersion { get; set; }

			public ObservableCollection<ConfigurationCad> ConfigurationList { get; set; }

			private readonly bool _isOnMemoryModeSupported;
			public bool IsOnMemoryMode { get; set; }

			private readonly bool _isWriterOnMemoryModeSupported;

			public bool IsWriterOnMemoryMode { get; set; }

			public bool UseStandaloneAdapter { get; set; }

			public bool IsOnMemoryModeSupported
			{
				get { return _isOnMemoryModeSupported; }
			}
			public bool IsWriterOnMemoryModeSupported
			{
				get { return _isWriterOnMemoryModeSupported; }
			}

			private readonly bool _isCadConfig;

			public bool IsCadConfigurationList
			{
				get { return _isCadConfig; }
			}
		}

		/// <summary>
		/// Version and display name are fixed once built. Adapter types start at 0 and IsConfigured
		/// starts false. The parameter dictionary is pre-seeded with every key listed for the CAD,
		/// each set to null. A given source entry contributes only its install directory.
		/// </summary>
		public class ConfigurationCad
		{
			public static string ElybatchConfigPrefix = "ElybatchConfig_";

			private readonly string _cadVersion;
			private readonly string _cadVersionDisplayName;

			public ConfigurationCad(string cadId, string cadVersion, string cadVersionDisplayName, ObservableCollection<AsfalisConfigSetting.Config> configDefinitionList, ConfigurationCad configurationCad = null, bool isCadConfig = true)
			{
				CadId = cadId;
				_cadVersion = cadVersion;
				_cadVersionDisplayName = cadVersionDisplayName;
				_isCadConfig = isCadConfig;

				ConfigDefinitionList = configDefinitionList;

				this.WriterAdapterType = 0;
				this.ReaderAdapterType = 0;

				if (configurationCad != null)
				{
					CadInstallDir = configurationCad.CadInstallDir;
				}

				IsConfigured = false;

				ConfigurationParameterDictionary = new Dictionary<string, string>();
				foreach (string key in InstallerHelper.Common.GetCadConfigurationKeyList(cadId))
				{
					ConfigurationParameterDictionary[key] = null;
				}
			}

			public string CadId { get; private set; }
			public string CadInstallDir { get; set; }
			public string CadVersion
			{
				get { return _cadVersion; }
			}
			public string CadVersionDisplayName
			{
				get { return _cadVersionDisplayName; }
			}
			/// <summary>
			/// True for every non-CAD (service) entry and for the listed CAD ids. Such entries are
			/// always treated as configured and enabled.
			/// </summary>
			public bool IsSingleDummyCadVersion
			{
				get
				{
					if (!IsCadConfig)
					{
						return true;
					}

					switch (CadId)
					{
						case Asfalis.CadId.Acis:
						case Asfalis.CadId.Parasolid:
						case Asfalis.CadId.CatiaV4:
						case Asfalis.CadId.CadMeister:
						case Asfalis.CadId.Xvl:
						case Asfalis.CadId.SolidWorksSa:
						case Asfalis.CadId.Html:
						case Asfalis.CadId.Mdt:
						case Asfalis.CadId.Icad:
						case Asfalis.CadId.Nastran:
						case Asfalis.CadId.Poc:
						case Asfalis.CadId.Qif:
						case Asfalis.CadId.Xml3d:
						case Asfalis.CadId.SolidEdge:
						case Asfalis.CadId.Cfio:
						case Asfalis.CadId.XpdmXml:
						case Asfalis.CadId.CatiaV5Sa:
						case Asfalis.CadId.CreoSa:
						case Asfalis.CadId.NxSa:
						case Asfalis.CadId.StepBom:
						case Asfalis.CadId.Pdf3D:
						case Asfalis.CadId.Obj:
						case Asfalis.CadId.Stl:
						case Asfalis.CadId.Vrml:
						case Asfalis.CadId.Jt:
						case Asfalis.CadId.CreoView:
						case Asfalis.CadId.Plmxml:
						case Asfalis.CadId.Step:
						case Asfalis.CadId.Iges:
						case Asfalis.CadId.DwgCf:
							return true;
					}

					return false;
				}
			}

			private bool _isCadConfig;
			public bool IsCadConfig
			{
				get { return _isCadConfig; }
			}

			public bool IsConfigured { get; set; }
			public bool IsEnabled { get; set; }

			public Dictionary<string, string> ConfigurationParameterDictionary { get; set; }

			public int WriterAdapterType { get; set; }
			public int ReaderAdapterType { get; set; }
			public ObservableCollection<AsfalisConfigSetting.Config> ConfigDefinitionList { get; set; }
		}

		/// <summary>
		/// The numbers are passed as ints to the settings services: Unspecified is -1, AllUser 0,
		/// AppData 1 and LocalAppData 2.
		/// </summary>
		private enum UserType
		{
			Unspecified = -1,
			AllUser,
			AppData, //Not Using yet
			LocalAppData
		}

        #endregion
    }
}
