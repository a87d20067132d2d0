using System;
using System.IO;
using SettingUtilImpl;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.UseCase;
using Xunit;

namespace SettingUtility.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string _oldDirectory = Directory.GetCurrentDirectory();

        public SettingsTests()
        {
            // All-user settings land relative to the working directory here (no CommonDocuments).
            Directory.SetCurrentDirectory(TestEnvironment.NewDirectory("work"));
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", TestEnvironment.NewDirectory("su"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", TestEnvironment.NewDirectory("local"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_oldDirectory);
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", null);
        }

        [Fact]
        public void Settings_UserLayerOverridesAllUserLayer()
        {
            var manager = SUSettingsManager.GetInstance();
            Assert.Equal(0, manager.WriteSettings("LicenseServer", "machine-server", 0, null, "EX9.1"));
            Assert.Equal(0, manager.WriteSettings("LicenseServer", "user-server", 2, null, "EX9.1"));

            Assert.Equal(0, manager.ReadSettings("LicenseServer", out string merged, -1, null, "EX9.1"));
            Assert.Equal("user-server", merged);
            Assert.Equal(0, manager.ReadSettings("LicenseServer", out string machine, 0, null, "EX9.1"));
            Assert.Equal("machine-server", machine);
            Assert.Contains("user-server", File.ReadAllText(PreferenceSU.GetSettingsDirectory(2, null, "EX9.1") + "\\preference.json"));
        }

        [Fact]
        public void DialogTitle_NamesTheSettingsLevel()
        {
            Assert.Equal("3D-SUITE app Common system settings", PreferenceSU.GetPreferenceDialogTitle("app", true));
            Assert.Equal("3D-SUITE app Common user settings", PreferenceSU.GetPreferenceDialogTitle("app", false));
        }

        [Fact]
        public void Initialize_WritesTheGivenOptionsAtMachineLevel()
        {
            Assert.True(PreferenceSU.Initialize(new InitializeArguments
            {
                AppVersion = "EX9.1",
                UpdateOptions = new InitializeArguments.InitializeUpdateOptions { LicServer = "installer-server", LicPort = "7070" },
            }));

            Assert.Equal(0, SUSettingsManager.GetInstance().ReadSettings("LicenseServer", out string server, -1, null, "EX9.1"));
            Assert.Equal("installer-server", server);
            Assert.True(File.Exists(PreferenceSU.GetSettingsDirectory(0, null, "EX9.1") + "\\preference.json"));
        }
    }
}
