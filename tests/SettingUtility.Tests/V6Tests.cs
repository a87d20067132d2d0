using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InstallerHelper;
using Microsoft.Win32;
using Xunit;

namespace SettingUtility.Tests
{
    public class V6Tests
    {
        /// <summary>Registers a V6 install entry under the Desktop key and returns its folder.</summary>
        internal static string RegisterV6(string version, string item, string path, string osds)
        {
            using (var key = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\Dassault Systemes\V6\{version}\Desktop\{item}"))
            {
                if (path != null) key.SetValue("Path", Directory.CreateDirectory(path).FullName);
                if (osds != null) key.SetValue("Osds", osds);
            }
            // The result joins path and osds with a backslash even when either is null, so callers
            // only use it when both were given.
            return path + "\\" + osds;
        }

        internal static void UnregisterV6(string version) =>
            Registry.LocalMachine.DeleteSubKeyTree($@"SOFTWARE\Dassault Systemes\V6\{version}", false);

        [Fact]
        public void GetV6InstallDir64_TakesTheLastListedEntryWhoseFolderExists()
        {
            string root = TestEnvironment.NewDirectory();
            string version = "R2099x";
            try
            {
                Assert.Equal("", V6.GetV6InstallDir64(version));
                RegisterV6(version, "noPath", null, "win_b64");
                RegisterV6(version, "noOsds", root, null);
                RegisterV6(version, "missingFolder", root, "absent");
                // Entries lacking Path, lacking Osds or pointing at a missing folder must all be
                // skipped, leaving "".
                Assert.Equal("", V6.GetV6InstallDir64(version));

                Directory.CreateDirectory(RegisterV6(version, "first", root + "/one", "win_b64"));
                Directory.CreateDirectory(RegisterV6(version, "second", root + "/two", "win_b64"));
                string[] listed;
                using (var key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\Dassault Systemes\V6\{version}\Desktop"))
                {
                    // Registry subkey order is not fixed by the test, so the expected winner is
                    // read back from the listing.
                    listed = key.GetSubKeyNames().Where(n => n == "first" || n == "second").ToArray();
                }
                // The last listed entry wins, and the expected value uses the same backslash join
                // as RegisterV6.
                string expected = (listed.Last() == "first" ? root + "/one" : root + "/two") + "\\win_b64";
                Assert.Equal(expected, V6.GetV6InstallDir64(version));
            }
            finally
            {
                // Passing false means a missing key does not throw.
                UnregisterV6(version);
            }
        }

        [Fact]
        public void CreateStartV6Bat_WritesTheBatchForTheVersion()
        {
            string plugin = TestEnvironment.NewDirectory();
            string path = V6.CreateStartV6Bat(plugin, @"C:\CAD\win_b64", @"C:\env", "R2022x");

            Assert.Equal(Path.Combine(plugin, "start_3DEX_R2022x.bat"), path);
            string text = File.ReadAllText(path);
            Assert.Contains(@"set CATIAV6_DIR=C:\CAD\win_b64", text);
            Assert.Contains(@"-env ELY_3DEX_ASL_%CADVer% -direnv ""C:\env""", text);
        }

        [Fact]
        public void Is3DEXFile_MatchesEitherHeaderAtTheStart()
        {
            string dir = TestEnvironment.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "a"), "#3DEX rest");
            File.WriteAllText(Path.Combine(dir, "b"), "[Model]\nx");
            File.WriteAllText(Path.Combine(dir, "c"), "solid model");
            File.WriteAllText(Path.Combine(dir, "d"), "[Mod");

            Assert.True(V6.Is3DEXFile(Path.Combine(dir, "a")));
            Assert.True(V6.Is3DEXFile(Path.Combine(dir, "b")));
            Assert.False(V6.Is3DEXFile(Path.Combine(dir, "c")));
            // A file shorter than the header must not match.
            Assert.False(V6.Is3DEXFile(Path.Combine(dir, "d")));
        }

        /// <summary>
        /// Puts the setcatenv stand-in where V6 looks for it: osds\code\bin. Here File.Exists takes
        /// "code\bin" as one name while Mono's process start reads every backslash as '/', so it goes in both.
        /// </summary>
        internal static void InstallSetCatEnv(string osdsDir)
        {
            foreach (string bin in new[] { Path.Combine(osdsDir, @"code\bin"), Path.Combine(osdsDir, @"code\bin").Replace('\\', '/') })
            {
                Directory.CreateDirectory(bin);
                File.Copy(Path.Combine(TestEnvironment.OutputDirectory, "setcatenv.exe"), Path.Combine(bin, "setcatenv.exe"));
            }
        }

        [Fact]
        public void CreateOrMergeEnvTextForV6_RunsSetCatEnvWhenPresent()
        {
            string osds = TestEnvironment.NewDirectory();
            string envDir = TestEnvironment.NewDirectory();
            string baseEnv = Path.Combine(envDir, "base.txt");
            File.WriteAllText(baseEnv, "CATDefaultEnvironment=1");

            // Without setcatenv under osds the call reports false.
            Assert.False(V6.CreateOrMergeEnvTextForV6(osds, osds, envDir, "ELY_3DEX_ASL_R2022x", baseEnv));

            InstallSetCatEnv(osds);
            // Trailing separators on the directory arguments must not change where the env file is
            // written.
            Assert.True(V6.CreateOrMergeEnvTextForV6(osds + "\\", osds, envDir + "\\", "ELY_3DEX_ASL_R2022x", baseEnv));
            Assert.Equal(new[] { "CATInstallPath=" + osds, "CATDefaultEnvironment=1" },
                File.ReadAllLines(Path.Combine(envDir, "ELY_3DEX_ASL_R2022x.txt")));

            // A tool that writes more than a pipe holds to both streams still ends the call.
            foreach (string tool in Directory.GetFiles(osds, "setcatenv.exe", SearchOption.AllDirectories))
            {
                // Stderr is filled first, so a caller that drains stdout to the end before reading
                // stderr would block here.
                File.WriteAllText(tool, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' e >&2\nhead -c 200000 /dev/zero | tr '\\0' o\n");
                // The overwritten file must be executable for the shell script to run.
                Process.Start("chmod", "+x '" + tool + "'").WaitForExit();
            }
            var run = Task.Run(() => V6.CreateOrMergeEnvTextForV6(osds, osds, envDir, "ELY_3DEX_ASL_R2022x", baseEnv));
            // The timeout turns a blocked call into a test failure instead of a stalled run.
            Assert.True(run.Wait(8000));
            Assert.True(run.Result);
        }
    }
}
