using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Elysium.ApplicationBase;
using Microsoft.Win32;
using SettingUtilImpl;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.Asfalis;
using SettingUtilImpl.ViewModel;
using SettingUtilImpl.ViewModel.CadConfigurationViewModel;
using Xunit;

namespace SettingUtility.Tests
{
    /// <summary>The CAD configuration model's jobs on the shipped definitions, with components, installations and settings made for them.</summary>
    public class PreferenceModelTests : IDisposable
    {
        private const string AdtKey = @"SOFTWARE\Elysium\3DxSUITE\SmartLauncher";
        private const string ProductKey = @"SOFTWARE\Elysium\Suite";

        // Each test has its own version: the settings manager keeps the layers it has read.
        private static int _count;
        /// <summary>
        /// xUnit builds a new instance for each test, so the versions run m1, m2 and so on.
        /// </summary>
        private readonly string _version = "m" + ++_count;
        /// <summary>
        /// Saved so that Dispose can restore the working directory the constructor changes.
        /// </summary>
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();
        private readonly string _root = TestEnvironment.NewDirectory("model");
        private readonly string _modules;
        private readonly SUSettingsManager _manager = SUSettingsManager.GetInstance();

        public PreferenceModelTests()
        {
            // Relative paths resolve inside this test's own root until Dispose restores the old
            // directory.
            Directory.SetCurrentDirectory(_root);
            // PathResolver takes this variable before the registry, as LauncherTests checks.
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", Path.Combine(_root, "su"));
            // Per-user data on Unix goes under XDG_DATA_HOME, so each test starts with empty user
            // data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", TestEnvironment.NewDirectory("local"));
            // The shipped definitions, with a QIF entry and two services whose component path is empty, are the
            // definitions of this test's version.
            string definitions = File.ReadAllText(Path.Combine(TestEnvironment.OutputDirectory, "..", "config", "EX9.1", "AsfalisConfigSetting.xml"))
                .Replace("  </CadInfoList>", "    <CadInfo id=\"Qif\" cadId=\"161\"><Label lang=\"en\">QIF</Label><CadVersionList><CadVersion id=\"Q3\" label=\"QIF 3\" /></CadVersionList></CadInfo>\n  </CadInfoList>")
                .Replace("  </ServiceList>", "    <Service id=\"QifWriter\" cadId=\"161\" isWriter=\"1\"><ConditionList><Condition cadVersion=\"Q3\" componentPath=\"QifWriter\" /></ConditionList></Service>\n"
                    + "    <Service id=\"EmptyWriter\" cadId=\"999\" isWriter=\"1\"><ConditionList><Condition cadVersion=\"E1\" componentPath=\"\" /></ConditionList></Service>\n"
                    + "    <Service id=\"EmptyOptimizer\" cadId=\"\"><ConditionList><Condition componentPath=\"\" /></ConditionList><ConfigList><Config key=\"Out\" type=\"directory\" /></ConfigList></Service>\n  </ServiceList>");
            Directory.CreateDirectory(Path.Combine(_root, "config", _version));
            File.WriteAllText(Path.Combine(_root, "config", _version, "AsfalisConfigSetting.xml"), definitions);
            _modules = Path.Combine(_root, "modules");
            // Only these component folders exist. The version lists the tests expect follow from
            // them.
            foreach (string component in new[] { @"CatiaV5Writer\R2022", @"3DEXPERIENCEWriter\R2022x", "QifWriter", "Optimizer" })
            {
                Directory.CreateDirectory(Path.Combine(_modules, component));
            }
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldDirectory);
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", null);
            // File.Delete does not throw when a test wrote no configuration.
            File.Delete(ApplicationConfigurationPath);
            // false means no error when a test created none of these keys.
            Registry.LocalMachine.DeleteSubKeyTree(AdtKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(ProductKey, false);
        }

        /// <summary>
        /// Tests that need component default adapter types write it. Dispose deletes it again.
        /// </summary>
        private static string ApplicationConfigurationPath => Path.Combine(TestEnvironment.OutputDirectory, "SettingUtilImpl.json");

        /// <summary>
        /// Each load reads this test's version and its components from scratch.
        /// </summary>
        private Preference Load(int user = -1) => new PreferenceLoader().Load(_modules, null, _version, user);

        /// <summary>
        /// Single fails the test when the CAD has no list or more than one.
        /// </summary>
        private static Preference.CadConfigurationList List(Preference preference, string cadId) =>
            preference.CadConfigurationListList.Single(l => l.CadId == cadId);

        private static Preference.ConfigurationCad Version(Preference preference, string cadId) =>
            List(preference, cadId).ConfigurationList.Single();

        /// <summary>
        /// Stores the CATIA V5 R2022 install folder, enabled flag and reader adapter type at the
        /// given level.
        /// </summary>
        private void StoreCatiaInstallation(int user, bool enabled, int readerAdapterType)
        {
            // CreateDirectory returns the folder even when it already exists, so repeated calls
            // are harmless.
            string cadFolder = Directory.CreateDirectory(Path.Combine(_root, "catia")).FullName;
            _manager.WriteAllCadSettingsAtOnce(new List<Tuple<string, string, string, string>>
            {
                Tuple.Create("117", "R2022", "CadInstallDir", cadFolder),
                Tuple.Create("117", "R2022", "IsEnabled", enabled.ToString()),
                Tuple.Create("117", "R2022", "ReaderAdapterType", readerAdapterType.ToString()),
            }, user, null, _version);
        }

        [Fact]
        public void Load_ListsInstalledCadVersions_WithTheStoredSettings()
        {
            // The reader adapter type is stored as 1 below; the writer type has no stored value.
            File.WriteAllText(ApplicationConfigurationPath, "{\"component_configuration_list\":[{\"name\":\"CatiaV5Writer\",\"default_adapter_type\":\"fwb\"}]}");
            StoreCatiaInstallation(2, true, 1);
            _manager.WriteTranslationBoolSettings("117", "IsOnMemoryMode", false, 2, null, _version);
            _manager.WriteTranslationSettings("117", "DefaultCadVersion", "R1999", 2, null, _version);
            // Stored as false, yet 195 still loads with on-memory mode on.
            _manager.WriteTranslationBoolSettings("195", "IsOnMemoryMode", false, 2, null, _version);
            _manager.WriteTranslationBoolSettings("195", "UseStandaloneAdapter", true, 2, null, _version);

            var preference = Load();

            // Lists follow definition order. 161 comes after 195 because its CadInfo was appended,
            // and the optimizer comes last.
            Assert.Equal(new[] { "117", "195", "161", "Optimizer" }, preference.CadConfigurationListList.Select(l => l.CadId));
            // The standalone optimizer gets a list that is not a CAD list.
            Assert.False(List(preference, "Optimizer").IsCadConfigurationList);
            var catia = Version(preference, "117");
            Assert.Equal(Path.Combine(_root, "catia"), catia.CadInstallDir);
            Assert.True(catia.IsEnabled && catia.IsConfigured);
            Assert.Equal((2, 1), (catia.WriterAdapterType, catia.ReaderAdapterType));
            // A stored default version that is not installed is not taken.
            Assert.Equal("R2022", List(preference, "117").PrimaryCadVersion);
            Assert.False(List(preference, "117").IsOnMemoryMode);
            // 195 keeps its on-memory mode whatever is stored.
            Assert.True(List(preference, "195").IsOnMemoryMode);
            Assert.True(List(preference, "195").UseStandaloneAdapter);
            // QIF is enabled even though nothing was stored for it.
            Assert.True(Version(preference, "161").IsEnabled);
            // An empty component path names no component, with or without a CAD version.
            Assert.False(preference.AsfalisConfiguration.IsAdapterComponentInstalled(_modules, "999", null));

            // Option definitions whose JSON part can't be read are not kept half read.
            File.WriteAllText(Path.Combine(_root, "config", _version, "ngx_option_en.xml"), "<ControllerSetting />");
            Assert.Null(Load().AsfalisConfiguration.ControllerSetting);
        }

        [Fact]
        public void Save_WritesTheChangesToTheChosenLevel()
        {
            var preference = Load();
            // A fresh load counts as unsaved, and a successful save clears that.
            Assert.True(preference.NeedToBeSaving());
            Assert.True(preference.Save());
            Assert.False(preference.NeedToBeSaving());

            preference.LicenseServer = "user-server";
            preference.EnvironmentVariables = "A=1";
            Assert.True(preference.NeedToBeSaving());
            Assert.True(preference.Save());
            // A load without a level saves to the level-2 file and batch.
            Assert.Contains("user-server", File.ReadAllText(SettingsTests.PreferenceFile(2, null, _version)));
            Assert.Contains("set A=1", File.ReadAllText(Path.Combine(PreferenceSU.GetSettingsDirectory(2, null, _version), "user_environment.bat")));

            // Loaded for level 0, the changes go to the level-0 files.
            var allUsers = Load(0);
            allUsers.LicenseServer = "machine-server";
            allUsers.EnvironmentVariables = "B=2";
            Assert.True(allUsers.Save(true));
            Assert.False(allUsers.NeedToBeSaving(true));
            Assert.Contains("machine-server", File.ReadAllText(SettingsTests.PreferenceFile(0, null, _version)));
            Assert.Contains("set B=2", File.ReadAllText(Path.Combine(PreferenceSU.GetSettingsDirectory(0, null, _version), "user_environment.bat")));
        }

        [Fact]
        public void ClearUserSettings_ShowsTheAllUserValuesAgain()
        {
            // The all-user value must exist before the user value hides it.
            _manager.WriteSettings("LicenseServer", "machine-server", 0, null, _version);
            // Loaded before any user edit, so it is the reference for the cleared state.
            var fresh = Load();
            var preference = Load();
            preference.LicenseServer = "user-server";
            List(preference, "117").IsOnMemoryMode = false;
            List(preference, "117").PrimaryCadVersion = null;
            Assert.True(preference.Save());

            // After clearing, every value falls back to the level below.
            preference.ClearUserSettings(false);

            Assert.Equal("machine-server", preference.LicenseServer);
            Assert.Equal(fresh.CadConfigurationListList.Select(l => (l.CadId, l.PrimaryCadVersion, l.IsOnMemoryMode)),
                preference.CadConfigurationListList.Select(l => (l.CadId, l.PrimaryCadVersion, l.IsOnMemoryMode)));
            // The definition default returns once the stored false is gone.
            Assert.True(List(preference, "117").IsOnMemoryMode);
        }

        [Fact]
        public void InitializeOnInstallation_EnablesConfiguredVersions_AndSetsTheDefaultAdapterTypes()
        {
            // Only the reader has a configured default, so only the reader type is reset.
            File.WriteAllText(ApplicationConfigurationPath, "{\"component_configuration_list\":[{\"name\":\"CatiaV5Reader\",\"default_adapter_type\":\"default\"}]}");
            StoreCatiaInstallation(2, false, 2);
            var preference = Load();
            var catia = Version(preference, "117");
            Assert.False(catia.IsEnabled);
            Assert.Equal(2, catia.ReaderAdapterType);

            // The assertions below read the same object taken before the call, so the update
            // happens in place.
            preference.InitializeOnInstallation(false);

            Assert.True(catia.IsEnabled);
            Assert.Equal(0, catia.ReaderAdapterType);
        }

        [Fact]
        public void CommonCadSettings_MergesTheConfiguredCads_AndPrunesEmptyDisabledEntries()
        {
            StoreCatiaInstallation(0, true, 0);
            var data = new PreferenceSUData(false);
            // This entry is disabled and has no parameters, so it is pruned. 998 stays because it
            // holds a parameter.
            data.CadConfigurationList.Add(new PreferenceSUData.CadConfiguration { CadId = "999", ElVersion = "1", IsEnabled = false });
            data.CadConfigurationList.Add(new PreferenceSUData.CadConfiguration { CadId = "998", ElVersion = "1", IsEnabled = false, ParameterDictionary = { { "Key", "kept" } } });

            // Running the merge twice must add no duplicates.
            CommonCadSettings.Initialize(0, null, _version, _modules, ref data);
            CommonCadSettings.Initialize(0, null, _version, _modules, ref data);

            // Kept entries stay first and merged CADs follow in definition order. The optimizer
            // has no version.
            Assert.Equal(new[] { ("998", "1"), ("117", "R2022"), ("161", "Q3"), ("Optimizer", null) },
                data.CadConfigurationList.Select(c => (c.CadId, c.ElVersion)));
            // Index 1 is the 117 entry in the order checked above.
            Assert.Equal(Path.Combine(_root, "catia"), data.CadConfigurationList[1].ParameterDictionary["CadInstallDir"]);
            Assert.Equal("R2022", data.CadIdToDefaultCadVersion["117"]);
            Assert.True(data.CadIdToIsOnMemoryMode["195"]);
        }

        [Fact]
        public void Shortcuts_AreCreatedWithTheirStartBatch_RecordedAndRemoved()
        {
            // The desktop may not exist on a test machine.
            string desktop = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName;
            // Without an installation record the shortcut takes the default product name, and the missing
            // post process is skipped.
            var uninstalled = Load();
            uninstalled.PrepareCadShortcutInDesktop(Version(uninstalled, "195"));
            using (var record = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Elysium\Elysium\ShortcutsDesktop\195"))
            {
                Assert.EndsWith("Elysium 3DEXPERIENCE R2022x.lnk", (string)record.GetValue("R2022x"));
            }
            uninstalled.RemoveShortcutsInDesktop();
            // Removes the machine record left by the uninstalled run so that it cannot mix with
            // the next checks.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Elysium\Elysium", false);

            string location = Path.Combine(_root, "suite");
            using (var key = Registry.LocalMachine.CreateSubKey(AdtKey + "\\" + _version))
            {
                key.SetValue("Location", location);
                key.SetValue("ProductName", "Suite");
                // OnlyCurrentUser sends shortcut records to HKCU, as checked below.
                key.SetValue("ApplicationUsers", "OnlyCurrentUser");
            }
            string osds = V6Tests.RegisterV6("R2022x", "item", Path.Combine(_root, "v6"), "win_b64");
            string ranMarker = Path.Combine(_root, "post_process.ran");
            // On Unix a backslash is an ordinary file-name character, so the same script is
            // written under both spellings of its path.
            foreach (string script in new[] { Path.Combine(location, "cad_plugin", "195", @"common\SLP\post_process.bat"), Path.Combine(location, "cad_plugin", "195", "common", "SLP", "post_process.bat") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(script));
                File.WriteAllText(script, "#!/bin/sh\necho ran > '" + ranMarker + "'\n");
                // WaitForExit makes sure the script is executable before the shortcut code runs
                // it.
                Process.Start("chmod", "+x '" + script + "'").WaitForExit();
            }
            // The finally block unregisters the V6 entry even when an assertion fails.
            try
            {
                Directory.CreateDirectory(osds);
                V6Tests.InstallSetCatEnv(osds);
                var preference = Load();
                var v6 = Version(preference, "195");

                preference.PrepareCadShortcutInDesktop(v6);
                preference.PrepareCadShortcutInDesktop(Version(preference, "117"));
                preference.PrepareCadShortcutInProgramMenu("Suite", v6);

                string batch = File.ReadAllText(Path.Combine(PreferenceSU.GetSettingsDirectory(0, "SmartLauncher", null), "start_3DEX_R2022x.bat"));
                Assert.Contains("set CATIAV6_DIR=" + osds, batch);
                // The marker proves the post process ran while the shortcut was prepared.
                Assert.True(File.Exists(ranMarker));
                string v6Shortcut = Path.Combine(desktop, "Suite 3DEXPERIENCE R2022x.lnk");
                Assert.Contains("Arguments=/Command:LaunchCad /CadId:195 /CadVersion:R2022x", File.ReadAllLines(v6Shortcut));
                using (var record = Registry.CurrentUser.OpenSubKey(ProductKey + @"\ShortcutsDesktop\195"))
                {
                    Assert.Equal(v6Shortcut, record.GetValue("R2022x"));
                }

                // Removes only CAD 195's desktop shortcuts and record; the 117 shortcut stays
                // until the full removal below.
                preference.RemoveShortcutsInDesktop("195");
                Assert.False(File.Exists(v6Shortcut));
                Assert.Null(Registry.CurrentUser.OpenSubKey(ProductKey + @"\ShortcutsDesktop\195"));
                Assert.True(File.Exists(Path.Combine(desktop, "Suite CATIA V5 V5-6R2022.lnk")));
                preference.RemoveShortcutsInProgramMenu();
                // The parent key remains, but with no CAD sub keys.
                Assert.Empty(Registry.CurrentUser.OpenSubKey(ProductKey + @"\ShortcutsProgramMenu").GetSubKeyNames());
                preference.RemoveShortcutsInDesktop();
                Assert.False(File.Exists(Path.Combine(desktop, "Suite CATIA V5 V5-6R2022.lnk")));

                // Installed for all users: the record goes to the machine.
                Registry.LocalMachine.CreateSubKey(AdtKey + "\\" + _version).SetValue("ApplicationUsers", "AllUsers");
                var allUsers = Load();
                allUsers.PrepareCadShortcutInProgramMenu("Suite", Version(allUsers, "117"));
                using (var record = Registry.LocalMachine.OpenSubKey(ProductKey + @"\ShortcutsProgramMenu\117"))
                {
                    Assert.True(File.Exists((string)record.GetValue("R2022")));
                }
                allUsers.RemoveShortcutsInProgramMenu("117");
                Assert.Null(Registry.LocalMachine.OpenSubKey(ProductKey + @"\ShortcutsProgramMenu\117"));
            }
            finally
            {
                V6Tests.UnregisterV6("R2022x");
            }
        }

        [Fact]
        public void ConfigurationViewModels_KeepEditsInTheirCopyUntilOk()
        {
            var catia = new Preference.ConfigurationCad("117", "R2022", "V5-6R2022", new ObservableCollection<AsfalisConfigSetting.Config>()) { CadInstallDir = "/cad" };
            var catiaWindow = new CatiaV5ConfigurationViewModel(catia, new UserInteraction()) { OriginalEnvFilePath = "/env.txt", CadInstallDir = "/other" };
            catiaWindow.CancelCommandViewModel.Command.Execute(null);
            // The key is present with a null value after cancel.
            Assert.Equal(("/cad", null), (catia.CadInstallDir, catia.ConfigurationParameterDictionary["OriginalEnvFilePath"]));
            catiaWindow.OkCommandViewModel.Command.Execute(null);
            Assert.Equal(("/other", "/env.txt"), (catia.CadInstallDir, catia.ConfigurationParameterDictionary["OriginalEnvFilePath"]));

            var nx = new Preference.ConfigurationCad("114", "NX2206", "NX 2206", new ObservableCollection<AsfalisConfigSetting.Config>());
            var nxWindow = new NxConfigurationViewModel(nx, new UserInteraction()) { OriginalCustomDatPath = "/custom.dat" };
            // The dictionary holds null until OK copies the edit.
            Assert.Null(nx.ConfigurationParameterDictionary["OriginalCustomDatPath"]);
            nxWindow.OkCommandViewModel.Command.Execute(null);
            Assert.Equal("/custom.dat", nx.ConfigurationParameterDictionary["OriginalCustomDatPath"]);
        }

        [Fact]
        public void ElybatchEntry_DirectoryButtonSetsTheValueOnlyWhenTheUserConfirms()
        {
            var definition = new AsfalisConfigSetting.Config { Key = "OutputDirectory", Type = "directory" };
            var configuration = new Preference.ConfigurationCad("117", "R2022", "V5-6R2022", new ObservableCollection<AsfalisConfigSetting.Config> { definition });
            // The same result object is changed to IsOk = true below, so the second run confirms.
            var result = new UserInteraction.DirectorySelectionResult { IsOk = false, SelectedPath = "/new" };
            string askedWith = null;
            var interaction = new UserInteraction { DirectorySelectionFunc = (current, message) => { askedWith = current; return result; } };
            var entry = new ElybatchConfigurationViewModel(configuration, "OutputDirectory", "writer", interaction) { Value = "/old" };

            entry.DirectorySelectionCommandViewModel.Command.Execute(null);
            // The dialog starts at the current value.
            Assert.Equal("/old", askedWith);
            // An unconfirmed dialog leaves the value unchanged.
            Assert.Equal("/old", entry.Value);

            result.IsOk = true;
            entry.DirectorySelectionCommandViewModel.Command.Execute(null);
            // The key is ElybatchConfigPrefix + target + "_" + config key, here
            // "writer_OutputDirectory" after the prefix.
            Assert.Equal("/new", configuration.ConfigurationParameterDictionary[Preference.ConfigurationCad.ElybatchConfigPrefix + "writer_OutputDirectory"]);
        }

        [Fact]
        public void About_ListsTheSettingUtilityFirst_ThenByNameAndVersion()
        {
            const string root = @"SOFTWARE\Elysium\3DxSUITE";
            try
            {
                // Sub keys sort by name, not by ProductVersion, so "1.0" lists before "2.0" even
                // though its 2.9.0 is the older product.
                Registry.LocalMachine.CreateSubKey(root + @"\b\2.0").SetValue("ProductVersion", "2.10.0");
                Registry.LocalMachine.CreateSubKey(root + @"\b\1.0").SetValue("ProductVersion", "2.9.0");
                Registry.LocalMachine.CreateSubKey(root + @"\a").SetValue("ProductVersion", "1.0");
                Registry.LocalMachine.CreateSubKey(root + @"\SettingUtility").SetValue("ProductVersion", "9.1");

                // Header lines are the non-empty ones that do not start with a space.
                string[] headers = new About3DxSUITEViewModel().ProductInfo.Split('\n').Where(line => line.Length > 0 && line[0] != ' ').ToArray();

                // Names are lower-cased and SettingUtility comes first. A product without version
                // sub keys shows its name and a trailing space.
                Assert.Equal(new[] { "settingutility ", "a ", "b 1.0", "b 2.0" }, headers);
            }
            finally
            {
                // Deletes the whole 3DxSUITE tree, including the SettingUtility key LauncherTests
                // uses.
                Registry.LocalMachine.DeleteSubKeyTree(root, false);
            }
        }
    }
}
