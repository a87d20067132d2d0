using System;
using System.IO;
using Elysium.SettingUtility;
using Microsoft.Win32;
using Xunit;

namespace SettingUtility.Tests
{
    public class LauncherTests
    {
        private const string RegistryPath = @"SOFTWARE\Elysium\3DxSUITE\SettingUtility";

        [Fact]
        public void Launcher_WithoutSettingUtil_Exits9999AndPrintsTheError()
        {
            string directory = TestEnvironment.NewDirectory();
            var (exitCode, output) = TestEnvironment.Run("Elysium.SettingUtility.exe",
                "/AppName:x", directory, ("ELY_E3DS_SETTING_UTILITY_DIR", directory));

            // 9999 is 0x270F, so the low byte seen is 0x0F, that is 15.
            Assert.Equal(9999 & 0xFF, exitCode); // a Unix exit status keeps the low 8 bits
            Assert.Contains("Error in " + Path.Combine(directory, "SettingUtil.exe") + " \"/AppName:x\"", output);
        }

        [Fact]
        public void PathResolver_PrefersVariableThenRegistryThenDefault()
        {
            string common = TestEnvironment.NewDirectory();
            Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", null);
            // false means no error when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            try
            {
                Assert.Equal(Path.Combine(Environment.GetEnvironmentVariable("CommonProgramW6432"), @"Elysium\3DxSUITE\Setting Utility"), PathResolver.Directory);

                using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
                {
                    key.SetValue("Location", common);
                }
                Assert.Equal(Path.Combine(common, "Setting Utility"), PathResolver.Directory);

                Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", "/opt/su");
                Assert.Equal("/opt/su", PathResolver.Directory);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR", null);
                Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            }
        }

        [Fact]
        public void CommandLineBuilder_QuotesEveryArgument()
        {
            // Every argument is quoted, "" included. A quote becomes \". Backslashes before a
            // quote are doubled, so x\"y gives x\\\"y. A trailing backslash is doubled before the
            // closing quote. Other backslashes stay as they are.
            Assert.Equal("\"a b\" \"\" \"say \\\"hi\\\"\" \"x\\\\\\\"y\" \"c:\\dir\\\\\"",
                CommandLineBuilder.Build(new[] { "a b", "", "say \"hi\"", "x\\\"y", "c:\\dir\\" }));
        }
    }
}
