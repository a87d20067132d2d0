/*
 * Calls the settings library in-process, through the SUSettingsManager singleton and the static
 * PreferenceSU helpers, and checks the values and files it produces. Settings live in numbered
 * layers: 0 is all-user, 1 and 2 are higher, and reads at -1 search from the highest layer holding
 * a key. An optional app name adds an app-specific layer. Each test instance points the working
 * directory and environment variables at fresh temporary folders and uses a version string of its
 * own, so the singleton's cached layers never collide. Tests that depend on registry or config
 * state read once per process run inside TestEnvironment.InNewDomain, after their setup is in
 * place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SettingUtilImpl;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.UseCase;
using Xunit;

namespace SettingUtility.Tests
{
    /// <summary>The settings library's jobs, called as the suite's other programs call them.</summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Machine-registry root for the suite's products; Dispose deletes it along with the other
        /// trees the tests create.
        /// </summary>
        private const string ProductRoot = @"SOFTWARE\Elysium\3DxSUITE";

        // The manager keeps every layer it has read: each test has layers of its own.
        private static int _count;
        /// <summary>
        /// xUnit builds a new instance for every test, so the first test gets "v1", the next "v2",
        /// and so on.
        /// </summary>
        private readonly string _version = "v" + ++_count;
        /// <summary>
        /// Saved here so Dispose can restore it after the constructor changes the working
        /// directory.
        /// </summary>
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// Exported as ELY_E3DS_SETTING_UTILITY_DIR. The version list and visible-item config files
        /// are written under it.
        /// </summary>
        private readonly string _settingUtil = TestEnvironment.NewDirectory("su");
        /// <summary>
        /// Shared instance for this domain; tests run in a new domain call GetInstance again there.
        /// </summary>
        private readonly SUSettingsManager _manager = SUSettingsManager.GetInstance();

        /// <summary>
        /// The variables must be set before the first library call, because the settings paths are
        /// resolved from them.
        /// </summary>
        public SettingsTests()
        {
            // All-user settings land relative to the working directory here (no CommonDocuments).
            Directory.SetCurrentDirectory(TestEnvironment.NewDirectory("work"));
            // The library treats this folder as its own install location, so GetInstallDirectory
            // and GetProductInfo report it instead of any registry Location.
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", _settingUtil);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", TestEnvironment.NewDirectory("local"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestEnvironment.NewDirectory("roaming"));
        }

        /// <summary>
        /// Removes every registry tree the tests write; passing false lets keys that were never
        /// created be skipped silently.
        /// </summary>
        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldDirectory);
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", null);
            Registry.LocalMachine.DeleteSubKeyTree(ProductRoot, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Elysium\ASFALIS_Component", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Other", false);
        }

        /// <summary>
        /// Builds the path from the library's own directory rule, so the tests look exactly where
        /// the library writes.
        /// </summary>
        internal static string PreferenceFile(int user, string appName, string version) =>
            PreferenceSU.GetSettingsDirectory(user, appName, version) + "\\preference.json";

        private static void WriteFile(string path, string text)
        {
            // Creates the parent folders first, because File.WriteAllText does not create them.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// CreateSubKey opens the key, or creates it if missing. Every value is stored as a string.
        /// </summary>
        private static void SetValues(string key, params (string Name, string Value)[] values)
        {
            using (var registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                foreach (var (name, value) in values)
                {
                    registryKey.SetValue(name, value);
                }
            }
        }

        [Fact]
        public void Settings_ReadTheHighestLayerHoldingTheKey_AndRefuseWhatCantBeWritten()
        {
            // The same key is written at three layers: 0, 1, and level 2 with app name "app".
            Assert.Equal(0, _manager.WriteSettings("LicenseServer", "machine", 0, null, _version));
            Assert.Equal(0, _manager.WriteSettings("LicenseServer", "roaming", 1, null, _version));
            Assert.Equal(0, _manager.WriteSettings("LicenseServer", "app", 2, "app", _version));
            Assert.Equal(0, _manager.WriteIntegerSettings("ComponentTimeout", 30, 1, null, _version));
            Assert.Equal(0, _manager.WriteBoolSettings("SavePreviousTranslationOption", false, 2, null, _version));
            // The port is stored as a number at level 0. The non-numeric write at level 2 below is
            // still accepted.
            Assert.Equal(0, _manager.WriteDoubleSettings("LicensePort", 7070, 0, null, _version));
            Assert.Equal(0, _manager.WriteSettings("LicensePort", "not a number", 2, null, _version));

            // With app name "app", the app layer is the highest holder and wins.
            Assert.Equal(0, _manager.ReadSettings("LicenseServer", out string server, -1, "app", _version));
            Assert.Equal("app", server);
            // Without an app name the app layer is skipped, so level 1's value is returned.
            Assert.Equal(0, _manager.ReadSettings("LicenseServer", out server, -1, null, _version));
            Assert.Equal("roaming", server);
            // An explicit level reads only that layer, even when an app name is given.
            Assert.Equal(0, _manager.ReadSettings("LicenseServer", out server, 0, "app", _version));
            Assert.Equal("machine", server);
            // The key exists only at level 1, so a search from the app layer falls through to the
            // suite layers.
            Assert.Equal(0, _manager.ReadIntegerSettings("ComponentTimeout", out int timeout, -1, "app", _version));
            Assert.Equal(30, timeout);
            Assert.Equal(0, _manager.ReadBoolSettings("SavePreviousTranslationOption", out bool save, -1, null, _version));
            Assert.False(save);
            // The user layer's port does not parse: the machine layer's answers.
            Assert.Equal(0, _manager.ReadDoubleSettings("LicensePort", out double port, -1, null, _version));
            Assert.Equal(7070, port);
            // The machine layer's double 7070 is also readable as an integer.
            Assert.Equal(0, _manager.ReadIntegerSettings("LicensePort", out int intPort, -1, null, _version));
            Assert.Equal(7070, intPort);

            // Level -1 means "search" and cannot be a write target; unknown keys and non-integer
            // values for ComponentTimeout are refused with 1.
            Assert.Equal(1, _manager.WriteSettings("LicenseServer", "x", -1, null, _version));
            Assert.Equal(1, _manager.WriteSettings("NoSuchKey", "x", 0, null, _version));
            Assert.Equal(1, _manager.WriteSettings("ComponentTimeout", "x", 0, null, _version));
            Assert.Equal(1, _manager.ReadSettings("NoSuchKey", out _, -1, null, _version));
            // The refused writes left level 1's file holding its earlier value.
            Assert.Contains("roaming", File.ReadAllText(PreferenceFile(1, null, _version)));
            // A folder stands where the layer's file goes: the write fails and says so.
            Directory.CreateDirectory(PreferenceFile(2, "blocked", _version));
            Assert.Equal(1, _manager.WriteSettings("LicenseServer", "x", 2, "blocked", _version));
        }

        [Fact]
        public void WriteAtOnce_WritesEveryGoodEntry_AndReportsTheFailingOne()
        {
            // ComponentTimeout gets "x", which it refuses. The call returns 1, but the checks
            // below show the other two entries were still saved.
            var settings = new Dictionary<string, string> { { "LicenseServer", "srv" }, { "ComponentTimeout", "x" }, { "LicensePort", "7070" } };
            Assert.Equal(1, _manager.WriteSettingsAtOnce(settings, 1, null, _version));
            // Each tuple is (CAD id, CAD version, key, value). WriterAdapterType refuses "x", so
            // this batch also returns 1 while keeping the other two entries.
            var cadSettings = new List<Tuple<string, string, string, string>>
            {
                Tuple.Create("117", "R2022", "CadInstallDir", "/cad"),
                Tuple.Create("117", "R2022", "WriterAdapterType", "x"),
                Tuple.Create("114", "NX2206", "IsEnabled", "false"),
            };
            Assert.Equal(1, _manager.WriteAllCadSettingsAtOnce(cadSettings, 1, null, _version));

            string written = File.ReadAllText(PreferenceFile(1, null, _version));
            Assert.Contains("srv", written);
            Assert.Contains("7070", written);
            Assert.Contains("/cad", written);
            // The string "false" written in the batch reads back as a bool.
            Assert.Equal(0, _manager.ReadCadBoolSettings("114", "NX2206", "IsEnabled", out bool enabled, 1, null, _version));
            Assert.False(enabled);
            // A file newer than the manager's copy does not swallow the batch when it is saved.
            File.SetLastWriteTime(PreferenceFile(1, null, _version), DateTime.Now.AddMinutes(1));
            Assert.Equal(0, _manager.WriteSettingsAtOnce(new Dictionary<string, string> { { "LicenseServer", "srv2" } }, 1, null, _version));
            Assert.Contains("srv2", File.ReadAllText(PreferenceFile(1, null, _version)));
        }

        [Fact]
        public void CadSettings_AreReadPerCadVersion_AndMergedAcrossLayers()
        {
            // CadInstallDir for 117/R2022 is written at both level 0 and level 2, so a search
            // returns level 2's "/user".
            Assert.Equal(0, _manager.WriteCadSettings("117", "R2022", "CadInstallDir", "/machine", 0, null, _version));
            Assert.Equal(0, _manager.WriteCadSettings("117", "R2022", "CadInstallDir", "/user", 2, null, _version));
            Assert.Equal(0, _manager.WriteCadSettings("114", "NX2206", "CadInstallDir", "/nx", 2, null, _version));
            Assert.Equal(0, _manager.WriteCadSettings("117", "R2023", "CadInstallDir", "/r2023", 0, null, _version));
            Assert.Equal(0, _manager.WriteCadIntegerSettings("117", "R2022", "WriterAdapterType", 2, 0, null, _version));
            Assert.Equal(0, _manager.WriteCadBoolSettings("117", "R2022", "IsEnabled", false, 0, null, _version));
            Assert.Equal(0, _manager.WriteCadDoubleSettings("117", "R2022", "Scale", 1.5, 0, null, _version));
            // IsEnabled takes only booleans, so "x" is refused.
            Assert.Equal(1, _manager.WriteCadSettings("117", "R2022", "IsEnabled", "x", 0, null, _version));

            Assert.Equal(0, _manager.ReadCadSettings("117", "R2022", "CadInstallDir", out string dir, -1, null, _version));
            Assert.Equal("/user", dir);
            Assert.Equal(0, _manager.ReadCadIntegerSettings("117", "R2022", "WriterAdapterType", out int writer, 0, null, _version));
            Assert.Equal(2, writer);
            Assert.Equal(0, _manager.ReadCadBoolSettings("117", "R2022", "IsEnabled", out bool enabled, 0, null, _version));
            Assert.False(enabled);
            Assert.Equal(0, _manager.ReadCadDoubleSettings("117", "R2022", "Scale", out double scale, -1, null, _version));
            Assert.Equal(1.5, scale);
            // A CAD version that was never written gives 1.
            Assert.Equal(1, _manager.ReadCadSettings("117", "R2099", "CadInstallDir", out _, -1, null, _version));

            // IDs are merged across layers: 114 exists only at level 2 and 117 at levels 0 and 2.
            // They come back sorted as "114", "117".
            Assert.Equal(0, _manager.ReadCadId(out string[] cadIds, -1, null, _version));
            Assert.Equal(new[] { "114", "117" }, cadIds);
            Assert.Equal(0, _manager.ReadCadVersion("117", out string[] versions, -1, null, _version));
            Assert.Equal(new[] { "R2022", "R2023" }, versions);
            // Records are merged across layers, with the higher layer winning per key, and ordered
            // by CAD id, then version, then key. Numbers come back in string form, so 1.5 becomes
            // "1.5".
            Assert.Equal(0, _manager.ReadAllCadSettings(out List<Tuple<string, string, string, string>> records, -1, null, _version));
            Assert.Equal(new[] { ("114", "NX2206", "/nx"), ("117", "R2022", "/user"), ("117", "R2023", "/r2023") },
                records.Where(r => r.Item3 == "CadInstallDir").Select(r => (r.Item1, r.Item2, r.Item4)));
            Assert.Equal(records.OrderBy(r => r.Item1).ThenBy(r => r.Item2).ThenBy(r => r.Item3), records);
            Assert.Contains(Tuple.Create("117", "R2022", "Scale", "1.5"), records);
        }

        [Fact]
        public void TranslationSettings_AreKeptPerCad()
        {
            // Translation settings are keyed by CAD id. Here 117's entries come from level 0 and
            // level 2.
            Assert.Equal(0, _manager.WriteTranslationSettings("117", "DefaultCadVersion", "R2022", 0, null, _version));
            Assert.Equal(0, _manager.WriteTranslationBoolSettings("117", "IsOnMemoryMode", true, 2, null, _version));
            // IsOnMemoryMode is boolean, so "x" is refused, and an unknown key is refused too.
            Assert.Equal(1, _manager.WriteTranslationSettings("117", "IsOnMemoryMode", "x", 2, null, _version));
            Assert.Equal(1, _manager.WriteTranslationIntegerSettings("117", "NoSuchMap", 1, 2, null, _version));
            // DefaultCadVersion accepts integer and double writes under other CAD ids, and reads
            // them back typed.
            Assert.Equal(0, _manager.WriteTranslationIntegerSettings("114", "DefaultCadVersion", 2206, 2, null, _version));
            Assert.Equal(0, _manager.WriteTranslationDoubleSettings("314", "DefaultCadVersion", 1.5, 2, null, _version));

            Assert.Equal(0, _manager.ReadTranslationSettings("117", "DefaultCadVersion", out string version, -1, null, _version));
            Assert.Equal("R2022", version);
            Assert.Equal(0, _manager.ReadTranslationBoolSettings("117", "IsOnMemoryMode", out bool onMemory, -1, null, _version));
            Assert.True(onMemory);
            Assert.Equal(0, _manager.ReadTranslationIntegerSettings("114", "DefaultCadVersion", out int nx, -1, null, _version));
            Assert.Equal(2206, nx);
            Assert.Equal(0, _manager.ReadTranslationDoubleSettings("314", "DefaultCadVersion", out double value, -1, null, _version));
            Assert.Equal(1.5, value);
            // A CAD id with no translation entry at any layer gives 1.
            Assert.Equal(1, _manager.ReadTranslationSettings("999", "DefaultCadVersion", out _, -1, null, _version));
        }

        [Fact]
        public void InstallDirectories_ComeFromTheRegistry()
        {
            // The install data is read with the machine-level settings of the latest version.
            WriteFile(PreferenceFile(0, null, "EX9.1"), "{\"FormatVersion\":2}");
            SetValues(ProductRoot + @"\SettingUtility", ("Location", "/registry/su"));
            SetValues(ProductRoot + @"\app\1.0", ("Location", "/opt/app1"));
            SetValues(ProductRoot + @"\app\2.0", ("Location", "/opt/app2"));
            SetValues(ProductRoot + @"\Components\3.0", ("Location", "/opt"));

            // A new domain creates the manager and its version data after the registry keys exist.
            TestEnvironment.InNewDomain(() =>
            {
                var manager = SUSettingsManager.GetInstance();
                // With no app name the result is the SettingUtil folder from the environment; the
                // registry's "/registry/su" is ignored.
                Assert.Equal(0, manager.GetInstallDirectory(out string dir, null, null));
                Assert.Equal(Environment.GetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR"), dir);
                Assert.Equal(0, manager.GetInstallDirectory(out dir, "app", "2.0"));
                Assert.Equal("/opt/app2", dir);
                // For components the result is built as Location + version + "components", for
                // example "/opt" + "3.0" + "components".
                Assert.Equal(0, manager.GetInstallDirectory(out dir, "components", "3.0"));
                Assert.Equal(Path.Combine("/opt", "3.0", "components"), dir);
                // A version with no registry subkey gives 1.
                Assert.Equal(1, manager.GetInstallDirectory(out _, "app", "9.9"));
                // Versions are the subkeys under the app's key, "1.0" and "2.0"; the
                // SettingUtility key yields none and returns 1.
                Assert.Equal(0, manager.GetInstallVersions(out List<string> versions, "app"));
                Assert.Equal(new[] { "1.0", "2.0" }, versions.OrderBy(v => v));
                Assert.Equal(1, manager.GetInstallVersions(out _, "settingutility"));
            });
        }

        [Fact]
        public void Directories_AreReadAndWrittenByName()
        {
            // The manager and PreferenceSU agree on the path, which ends with app name then
            // version.
            Assert.Equal(0, _manager.GetSettingsDirectory(out string settingsDirectory, 1, "app", _version));
            Assert.Equal(PreferenceSU.GetSettingsDirectory(1, "app", _version), settingsDirectory);
            Assert.EndsWith(Path.Combine("app", _version), settingsDirectory);

            // Written at level 1 without an app name, it is still found by an app-level search,
            // which falls through.
            Assert.Equal(0, _manager.WriteDirectoryPath("Working", "/work", 1, null, _version));
            Assert.Equal(0, _manager.ReadDirectoryPath("Working", out string working, -1, "app", _version));
            Assert.Equal("/work", working);
            // An unknown directory name is refused.
            Assert.Equal(1, _manager.WriteDirectoryPath("NoSuch", "/x", 1, null, _version));

            var scenarios = new List<PreferenceSUData.ScenarioInfo> { new PreferenceSUData.ScenarioInfo("/s1", "first"), new PreferenceSUData.ScenarioInfo("/s2", "second") };
            Assert.Equal(0, _manager.WriteScenarioDirectory(scenarios, 1, null, _version));
            // A plain string written to ScenarioDirectory replaces only the first entry's path.
            // Its label "first" and the second entry stay.
            Assert.Equal(0, _manager.WriteSettings("ScenarioDirectory", "/new", 1, null, _version));
            Assert.Equal(0, _manager.ReadScenarioDirectory(out List<PreferenceSUData.ScenarioInfo> read, -1, null, _version));
            Assert.Equal(new[] { ("/new", "first"), ("/s2", "second") }, read.Select(s => (s.Path, s.Label)));
        }

        [Fact]
        public void ClearSettings_LetsReadsFallThroughToTheNextLayer()
        {
            _manager.WriteSettings("LicenseServer", "machine", 0, null, _version);
            _manager.WriteSettings("LicenseServer", "user", 2, null, _version);

            // Clears level 2 only. The search then finds level 0's "machine".
            Assert.Equal(0, _manager.ClearSettings(2, null, _version));

            Assert.Equal(0, _manager.ReadSettings("LicenseServer", out string server, -1, null, _version));
            Assert.Equal("machine", server);
        }

        [Fact]
        public void Initialize_WritesTheOptionsAtMachineLevel_AndCarriesTheNewestSettingsOver()
        {
            // The version list orders ex1, ex2, ex3. Only ex2 has settings files, so ex2 is the
            // newest source for the carry-over into ex3.
            WriteFile(Path.Combine(Environment.GetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR"), "config\\versionlist.json"),
                "{\"VersionList\":[{\"Version\":\"ex1\",\"File\":\"ex1\",\"Registry\":\"ex1\"},{\"Version\":\"ex2\",\"File\":\"ex2\",\"Registry\":\"ex2\"},{\"Version\":\"ex3\",\"File\":\"ex3\",\"Registry\":\"ex3\"}]}");
            // "old" should be replaced by the LicServer option, and ComponentTimeout 45 should be
            // carried over as-is.
            WriteFile(PreferenceFile(0, null, "ex2"), "{\"FormatVersion\":2,\"LicenseServer\":\"old\",\"EnvironmentVariables\":\"A=1\",\"ComponentTimeout\":45}");
            WriteFile(PreferenceSU.GetSettingsDirectory(0, null, "ex2") + "\\user_environment.bat", "set A=1");
            WriteFile(PreferenceFile(1, null, "ex2"), "{\"FormatVersion\":2,\"LicenseServer\":\"mine\"}");

            TestEnvironment.InNewDomain(() =>
            {
                // Initialize returns true on success, and the options are written at level 0 for
                // ex3.
                Assert.True(PreferenceSU.Initialize(new InitializeArguments
                {
                    AppVersion = "ex3",
                    UpdateOptions = new InitializeArguments.InitializeUpdateOptions { LicServer = "new", LicPort = "7070", ScenarioDir = "/scenarios", ComponentDir = "/modules" },
                }));

                var manager = SUSettingsManager.GetInstance();
                Assert.Equal(0, manager.ReadSettings("LicenseServer", out string server, 0, null, "ex3"));
                Assert.Equal("new", server);
                // The search also gives "new": ex2's user-level "mine" does not outrank it in ex3.
                Assert.Equal(0, manager.ReadSettings("LicenseServer", out server, -1, null, "ex3"));
                Assert.Equal("new", server);
                Assert.Equal(0, manager.ReadIntegerSettings("ComponentTimeout", out int timeout, 0, null, "ex3"));
                Assert.Equal(45, timeout);
                Assert.Equal(0, manager.ReadScenarioDirectory(out List<PreferenceSUData.ScenarioInfo> scenarios, -1, null, "ex3"));
                Assert.Equal("/scenarios", scenarios.Single().Path);
                Assert.Equal(0, manager.ReadDirectoryPath("ComponentModule", out string modules, -1, null, "ex3"));
                Assert.Equal("/modules", modules);
                // The environment batch file is copied alongside the preferences, and no level-2
                // file is created for ex3.
                Assert.Equal("set A=1", File.ReadAllText(PreferenceSU.GetSettingsDirectory(0, null, "ex3") + "\\user_environment.bat"));
                Assert.False(File.Exists(PreferenceFile(2, null, "ex3")));
            });
        }

        [Fact]
        public void CopySettings_ImportsPreferencesEnvironmentAndLauncherSettings()
        {
            string source = TestEnvironment.NewDirectory("copy");
            // The source holds format-1 files (preference_v1.json and sl_preference_v1.json) plus
            // the environment batch file.
            File.WriteAllText(Path.Combine(source, "preference_v1.json"), "{\"LicenseServer\":\"v1-server\"}");
            File.WriteAllText(Path.Combine(source, "user_environment.bat"), "set A=1");
            File.WriteAllText(Path.Combine(source, "sl_preference_v1.json"), "{\"Launcher\":1}");

            foreach (int user in new[] { 0, 1 })
            {
                // The same source is imported for user levels 0 and 1. The launcher file goes to
                // the level-2 "SmartLauncher" folder, which has no version.
                Assert.True(PreferenceSU.CopySettings(user, _version, source, source));
                Assert.Contains("v1-server", File.ReadAllText(PreferenceFile(user, null, _version)));
                Assert.Equal("set A=1", File.ReadAllText(PreferenceSU.GetSettingsDirectory(user, null, _version) + "\\user_environment.bat"));
            }
            Assert.Equal("{\"Launcher\":1}", File.ReadAllText(PreferenceSU.GetSettingsDirectory(2, "SmartLauncher", null) + "\\sl_preference_v1.json"));

            // Once a format-2 preference.json is present it is imported instead of
            // preference_v1.json.
            File.WriteAllText(Path.Combine(source, "preference.json"), "{\"FormatVersion\":2,\"LicenseServer\":\"v2-server\"}");
            Assert.True(PreferenceSU.CopySettings(0, _version, source, null));
            Assert.Contains("v2-server", File.ReadAllText(PreferenceFile(0, null, _version)));
            // A source with no settings files, or a null source, makes CopySettings return false.
            Assert.False(PreferenceSU.CopySettings(0, _version, TestEnvironment.NewDirectory("empty"), null));
            Assert.False(PreferenceSU.CopySettings(0, _version, null, ""));
        }

        [Fact]
        public void JsonFiles_ExportTheLayers_AndImportOverThem()
        {
            _manager.WriteSettings("LicenseServer", "suite", 1, null, _version);
            _manager.WriteSettings("LicensePort", "7070", 1, "app", _version);
            string exported = Path.Combine(TestEnvironment.NewDirectory("json"), "out.json");

            // With true, the export merges the suite layer and the app layer; with false, only the
            // app layer, so "suite" disappears.
            Assert.True(PreferenceSU.ReadSettingsFromJsonFile(1, "app", _version, true, exported));
            Assert.Contains("suite", File.ReadAllText(exported));
            Assert.Contains("7070", File.ReadAllText(exported));
            Assert.True(PreferenceSU.ReadSettingsFromJsonFile(1, "app", _version, false, exported));
            Assert.DoesNotContain("suite", File.ReadAllText(exported));

            string import = Path.Combine(Path.GetDirectoryName(exported), "in.json");
            File.WriteAllText(import, "{\"FormatVersion\":2,\"LicenseServer\":\"imported\"}");
            // The import merges over the app layer: the new LicenseServer is added and the
            // existing LicensePort 7070 is kept.
            Assert.True(PreferenceSU.WriteSettingsFromJsonFile(1, "app", _version, import));
            string written = File.ReadAllText(PreferenceFile(1, "app", _version));
            Assert.Contains("imported", written);
            Assert.Contains("7070", written);

            // An empty file fails to import and leaves the layer's file byte-for-byte unchanged.
            File.WriteAllText(import, "");
            Assert.False(PreferenceSU.WriteSettingsFromJsonFile(1, "app", _version, import));
            Assert.Equal(written, File.ReadAllText(PreferenceFile(1, "app", _version)));
        }

        [Fact]
        public void ScenarioDirectories_AreAddedFromArgumentsAndCsv_AndRemovedByLabel()
        {
            _manager.WriteSettings("ScenarioDirectory", "/first", 1, null, _version);
            string csv = Path.Combine(TestEnvironment.NewDirectory("csv"), "scenarios.csv");
            // The second CSV row quotes its path so the comma stays inside it, giving "/csv,2"
            // with label "other".
            File.WriteAllText(csv, "/csv1,shared\n\"/csv,2\",other\n");

            // New entries are appended after the existing "/first", in argument then CSV-row
            // order.
            Assert.True(PreferenceSU.AddScenarioDirectory(1, null, _version, "shared", "/arg", null));
            Assert.True(PreferenceSU.AddScenarioDirectory(1, null, _version, null, null, csv));
            Assert.Equal(0, _manager.ReadScenarioDirectory(out List<PreferenceSUData.ScenarioInfo> scenarios, 1, null, _version));
            Assert.Equal(new[] { "/first", "/arg", "/csv1", "/csv,2" }, scenarios.Select(s => s.Path));

            // Removing "shared" drops both entries with that label, "/arg" and "/csv1".
            Assert.True(PreferenceSU.RemoveScenarioDirectory(1, null, _version, "shared"));
            _manager.ReadScenarioDirectory(out scenarios, 1, null, _version);
            Assert.Equal(new[] { "/first", "/csv,2" }, scenarios.Select(s => s.Path));
            // With a null label, "/csv,2" is removed and only "/first" remains.
            Assert.True(PreferenceSU.RemoveScenarioDirectory(1, null, _version, null));
            _manager.ReadScenarioDirectory(out scenarios, 1, null, _version);
            Assert.Equal("/first", scenarios.Single().Path);
            // Adding at level 2 fails and returns false.
            Assert.False(PreferenceSU.AddScenarioDirectory(2, null, _version, null, "/x", null));
        }

        [Fact]
        public void ProductInfo_IsReadFromTheSuiteAndComponentKeys()
        {
            SetValues(ProductRoot + @"\SettingUtility", ("ProductVersion", "9.1.0"));
            // ComponentA is marked "1" and ComponentB "0". Only ComponentA's version shows in the
            // product info below.
            SetValues(ProductRoot + @"\app\1.0", ("ProductVersion", "1.0.5"), ("ComponentA", "1"), ("ComponentA_ProductVersion", "4.2"), ("ComponentB", "0"), ("ComponentB_ProductVersion", "4.3"));
            SetValues(@"SOFTWARE\Elysium\ASFALIS_Component\Installations\ASFALIS_Component-2.1", ("ProductVersion", "2.1.7"));
            // The components key itself holds a version: its entry has no version of its own.
            SetValues(ProductRoot + @"\Components", ("ProductVersion", "3.0"), ("Location", "/opt/suite"));

            Assert.True(PreferenceSU.GetProductVersion("app", "1.0", out string version));
            Assert.Equal("1.0.5", version);
            // WorkerNode's version is looked up under the separate component installations key, by
            // the name suffix matching "2.1".
            Assert.True(PreferenceSU.GetProductVersion("WorkerNode", "2.1", out version));
            Assert.Equal("2.1.7", version);
            Assert.False(PreferenceSU.GetProductVersion("app", "9.9", out _));

            // One dictionary comes back per product entry. Each dictionary names its product under
            // KeyAppName, alongside the requested fields.
            Assert.True(PreferenceSU.GetProductInfo(new[] { "ProductVersion", "Location", "Component" }, out Dictionary<string, string>[] infos));
            var app = infos.Single(i => i[PreferenceSU.KeyAppName] == "app");
            Assert.Equal("4.2", app["ComponentA_ProductVersion"]);
            Assert.False(app.ContainsKey("ComponentB_ProductVersion"));
            // A SettingUtility entry points at the SettingUtil folder, whatever the registry says.
            var settingUtility = infos.Single(i => string.Equals(i[PreferenceSU.KeyAppName], PreferenceSU.KeySettingUtility, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(Environment.GetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR"), settingUtility["Location"]);
            // Without a version subkey, the components location is Location + "components" only.
            Assert.Equal(Path.Combine("/opt/suite", "components"), infos.Single(i => i[PreferenceSU.KeyAppName] == "components")["Location"]);
        }

        [Fact]
        public void Logger_WritesUnderTheConfiguredLogRoot()
        {
            string logRoot = TestEnvironment.NewDirectory("logs");
            // The log root is read from EX9.1's all-user settings, so the logger is created in a
            // new domain after this file exists.
            WriteFile(PreferenceFile(0, null, "EX9.1"), "{\"FormatVersion\":2,\"LogRootDirectory\":\"" + logRoot + "\"}");

            TestEnvironment.InNewDomain(() => PreferenceSU.GetLogger("tests").Info("logged by a caller"));

            // Exactly one setting_utility.log must exist somewhere under the root.
            string log = Directory.GetFiles(logRoot, "setting_utility.log", SearchOption.AllDirectories).Single();
            Assert.Contains("logged by a caller", File.ReadAllText(log));
        }

        [Fact]
        public void VersionsAndVisibleItems_ComeFromTheConfigFiles()
        {
            WriteFile(Path.Combine(_settingUtil, "config\\versionlist.json"),
                "{\"VersionList\":[{\"Version\":\"ex1\",\"File\":\"f1\",\"Registry\":\"r1\"},{\"Version\":\"ex2\",\"File\":\"f2\",\"Registry\":\"r2\"},{\"Version\":\"ex3\",\"File\":\"f3\",\"Registry\":\"r3\"}]}");
            WriteFile(Path.Combine(_settingUtil, "config\\visibleitems.json"),
                "{\"VisibleItemsList\":[{\"AppName\":\"app\",\"Items\":{\"optimizer_visibility\":false,\"reader_enabled_cad_id_list\":[\"117\"]}}]}");
            // Only r1 has a key under the default product, and r2 only under "Other\Line". ex3 has
            // no key yet is listed in both cases.
            Registry.LocalMachine.CreateSubKey(ProductRoot + @"\SettingUtility\r1").Close();
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Other\Line\SettingUtility\r2").Close();

            TestEnvironment.InNewDomain(() =>
            {
                Assert.Equal(new[] { "ex1", "ex3" }, PreferenceSU.InstalledVersions.Select(v => v.Version));
                Assert.Equal("ex3", PreferenceSU.LatestVersion.Version);
                Assert.Equal("f2", PreferenceSU.Version("ex2").File);
                // An unknown version gets an entry whose Registry is the name itself.
                Assert.Equal("other", PreferenceSU.Version("other").Registry);

                // An item the app's list sets to false is hidden. Items the list lacks, and apps
                // it lacks, count as visible.
                Assert.False(PreferenceSU.IsVisibleItem("app", "optimizer_visibility"));
                Assert.True(PreferenceSU.IsVisibleItem("app", "license_visibility"));
                Assert.True(PreferenceSU.IsVisibleItem("other", "optimizer_visibility"));
                // True only for keys present in the app's list, whatever their value.
                Assert.True(PreferenceSU.ContainsKeyInVisibleItem("app", "optimizer_visibility"));
                Assert.False(PreferenceSU.ContainsKeyInVisibleItem("app", "license_visibility"));
                Assert.True(PreferenceSU.ContainsCadIdInVisibleItem("app", "reader_enabled_cad_id_list", "117"));
                Assert.False(PreferenceSU.ContainsCadIdInVisibleItem("app", "reader_enabled_cad_id_list", "114"));

                // Each part is quoted and prefixed with a space. A null app name and an empty
                // version are both left out.
                Assert.Equal(" /Company:\"Elysium\" /Series:\"3D-SUITE\" /AppName:\"my app\" /AppVersion:\"ex3\"", PreferenceSU.CreateArgument("my app", "ex3"));
                Assert.Equal(" /Company:\"Elysium\" /Series:\"3D-SUITE\"", PreferenceSU.CreateArgument(null, ""));

                // Another product's versions come from its own key.
                PreferenceSU.SetCompanyAndSeries("Other", "Line");
                // SetCompanyAndSeries changes static state, which stays inside this test's domain.
                Assert.Equal(new[] { "ex2", "ex3" }, PreferenceSU.InstalledVersions.Select(v => v.Version));
            });
        }

        [Fact]
        public void FormatVersion1_IsReadAndWrittenBackAsFormat2()
        {
            // Only a format-1 file exists at level 1, so reads fall back to it.
            WriteFile(PreferenceSU.GetSettingsDirectory(1, null, _version) + "\\preference_v1.json", "{\"LicenseServer\":\"v1\",\"ScenarioDirectory\":\"/v1-scenarios\"}");

            Assert.Equal(0, _manager.ReadSettings("LicenseServer", out string server, 1, null, _version));
            Assert.Equal("v1", server);
            // The first write saves the layer as preference.json in format 2, keeping the format-1
            // ScenarioDirectory.
            Assert.Equal(0, _manager.WriteSettings("LicensePort", "7070", 1, null, _version));

            string written = File.ReadAllText(PreferenceFile(1, null, _version));
            Assert.Contains("\"FormatVersion\": 2", written);
            Assert.Contains("/v1-scenarios", written);
        }

        [Fact]
        public void DialogTitle_NamesTheSettingsLevel()
        {
            // True gives the common "system" title, and false gives the "user" title.
            Assert.Equal("3D-SUITE app Common system settings", PreferenceSU.GetPreferenceDialogTitle("app", true));
            Assert.Equal("3D-SUITE app Common user settings", PreferenceSU.GetPreferenceDialogTitle("app", false));
        }
    }
}
