/*
 * Runs the built executables as child processes in a scratch working directory and checks their
 * exit codes and the files and registry entries they leave behind. Each run gets the same
 * environment: the utility folder points at the test output, and user data and HOME are redirected
 * into the scratch directory. The shortcut test seeds per-version product values in the machine
 * registry and removes the whole product tree in a finally block, whether or not the assertions
 * pass.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace SettingUtility.Tests
{
    /// <summary>SettingUtil.exe run as the launcher and the library run it.</summary>
    public class SettingUtilTests
    {
        /// <summary>
        /// Machine-registry product key; the shortcut test creates a per-version subkey under it
        /// and deletes the whole tree afterwards.
        /// </summary>
        private const string ProductKey = @"SOFTWARE\Elysium\3DxSUITE\SmartLauncher";

        // All-user settings land in the working directory here (Mono has no CommonDocuments).
        private readonly string _work = TestEnvironment.NewDirectory("work");

        /// <summary>
        /// Every run uses _work as its working directory. HOME is set to _work so user-level
        /// registry data lands inside the scratch folder, and XDG_DATA_HOME points at its "local"
        /// subfolder.
        /// </summary>
        private (int ExitCode, string Output) Run(string exe, string arguments) =>
            TestEnvironment.Run(exe, arguments, _work,
                ("ELY_E3DS_SETTING_UTILITY_DIR", TestEnvironment.OutputDirectory),
                ("XDG_DATA_HOME", Path.Combine(_work, "local")),
                ("HOME", _work));

        /// <summary>
        /// Saves the JSON to in.json and imports it at all-user level for EX9.1. A non-zero exit
        /// fails the test, with the tool's output as the message.
        /// </summary>
        private void WriteAllUserSettings(string json)
        {
            string input = Path.Combine(_work, "in.json");
            File.WriteAllText(input, json);
            var (exitCode, output) = Run("SettingUtil.exe", $"/Command:Write /RunAs /AppVersion:EX9.1 \"/TargetPath:{input}\"");
            Assert.True(exitCode == 0, output);
        }

        [Fact]
        public void Launcher_PassesSettingUtilExitCodeThrough()
        {
            // The target file does not exist, so SettingUtil exits with 1, and the launcher must
            // return that same code rather than its own.
            var (exitCode, _) = Run("Elysium.SettingUtility.exe", "/Command:Write /RunAs /TargetPath:" + Path.Combine(_work, "missing.json"));
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void CommandWrite_WritesAllUserSettingsFromJson()
        {
            WriteAllUserSettings("{\"FormatVersion\":2,\"LicenseServer\":\"srv1\"}");

            // User level 0 is the all-user layer. Its path is resolved relative to _work, where
            // the tool ran.
            string written = Path.Combine(_work, SettingsTests.PreferenceFile(0, null, "EX9.1"));
            Assert.Contains("srv1", File.ReadAllText(written));
        }

        [Fact]
        public void CommandShortcut_CreatesDesktopShortcutForConfiguredCadVersion()
        {
            string modules = Path.Combine(_work, "modules");
            // Only the R2022 folder exists under the configured module directory. The later run
            // for CAD id 114 and NX2206 is expected to exit with 1.
            Directory.CreateDirectory(Path.Combine(modules, @"CatiaV5Writer\R2022"));
            Directory.CreateDirectory(Path.Combine(_work, "Desktop"));
            WriteAllUserSettings("{\"FormatVersion\":2,\"ComponentModuleDirectory\":\"" + modules + "\"}");
            try
            {
                // ProductName prefixes the shortcut's file name, and Location prefixes its target
                // path.
                using (var key = Registry.LocalMachine.CreateSubKey(ProductKey + @"\EX9.1"))
                {
                    key.SetValue("Location", "/opt/suite");
                    key.SetValue("ProductName", "Suite");
                    key.SetValue("ApplicationUsers", "OnlyCurrentUser");
                }

                var (exitCode, output) = Run("SettingUtil.exe", "/Command:Shortcut /CadId:117 /CadVersion:R2022 /CreateShortcutInDesktop /AppVersion:EX9.1 /ReRunAsAdmin");

                Assert.True(exitCode == 0, output);
                // On this platform the shortcut is a text file with one TargetPath= line and one
                // Arguments= line.
                Assert.Equal(new[] { @"TargetPath=/opt/suite/bin\AsfalisProc.exe", "Arguments=/Command:LaunchCad /CadId:117 /CadVersion:R2022" },
                    File.ReadAllLines(Path.Combine(_work, "Desktop", "Suite CATIA V5 V5-6R2022.lnk")));
                // The shortcut is recorded for removal in the user's registry (Mono keeps HKCU under HOME).
                Assert.Contains("Suite CATIA V5 V5-6R2022.lnk",
                    File.ReadAllText(Path.Combine(_work, ".mono/registry/CurrentUser/software/elysium/suite/shortcutsdesktop/117/values.xml")));
                Assert.Equal(1, Run("SettingUtil.exe", "/Command:Shortcut /CadId:114 /CadVersion:NX2206 /CreateShortcutInDesktop /AppVersion:EX9.1 /ReRunAsAdmin").ExitCode);
            }
            finally
            {
                // Passing false means a key that is already missing raises no error.
                Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            }
        }
    }
}
