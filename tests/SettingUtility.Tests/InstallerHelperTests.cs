using System;
using System.Collections.Generic;
using System.IO;
using InstallerHelper;
using Microsoft.Win32;
using Xunit;

namespace SettingUtility.Tests
{
    public class InstallerHelperTests
    {
        [Fact]
        public void CreateStartCadBatch_For3DExperience_WritesEnvironmentAndBatch()
        {
            string root = TestEnvironment.NewDirectory();
            string osds = V6Tests.RegisterV6("R2077x", "item", root, "win_b64");
            try
            {
                Directory.CreateDirectory(osds);
                V6Tests.InstallSetCatEnv(osds);
                string cadInstallDir = Common.GetCadInstalledPath(V6.CadId, "R2077x");
                Assert.Equal(osds, cadInstallDir);
                string baseEnv = Path.Combine(root, "ENV.txt");
                File.WriteAllText(baseEnv, "CATReferenceSettingPath=x");
                string batchDir = Path.Combine(root, "batch");

                Common.CreateStartCadBatch(V6.CadId, cadInstallDir, "R2077x", batchDir, root,
                    new Dictionary<string, string> { { V6.KeyOriginalEnvFilePath, baseEnv } });

                Assert.Contains("CATReferenceSettingPath=x", File.ReadAllLines(Path.Combine(batchDir, "ELY_3DEX_ASL_R2077x.txt")));
                Assert.Contains("set CATIAV6_DIR=" + osds, File.ReadAllText(Path.Combine(batchDir, "start_3DEX_R2077x.bat")));
            }
            finally
            {
                V6Tests.UnregisterV6("R2077x");
            }
        }

        [Fact]
        public void Shortcuts_AreWrittenThroughTheShell_AndNullWhenTheFolderCantBeWritten()
        {
            // Mono has no Programs folder: the menu's sub directory lands in the working directory.
            string oldDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(TestEnvironment.NewDirectory());
            string path = null;
            try
            {
                string specName = Common.CreateShortcutSpecName("Product", "117", "R2022/x");
                Assert.Equal("Product CATIA V5 R2022_x", specName);

                string desktop = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName;
                path = Common.CreateShortcutInDesktop("/bin/proc.exe", "/Command:LaunchCad", specName, true);
                Assert.Equal(Path.Combine(desktop, specName + ".lnk"), path);
                Assert.Equal(new[] { "TargetPath=/bin/proc.exe", "Arguments=/Command:LaunchCad" }, File.ReadAllLines(path));

                string menuPath = Common.CreateShortcutInProgramMenu("Suite", "/bin/proc.exe", "/a", specName, true);
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Suite", specName + ".lnk"), menuPath);
                Assert.True(File.Exists(menuPath));

                File.WriteAllText("file", "");
                Assert.Null(Common.CreateShortcutInProgramMenu("file/Suite", "/bin/proc.exe", "/a", specName, true));
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDirectory);
                if (path != null) File.Delete(path);
            }
        }

        [Fact]
        public void WriteUserEnvironment_WritesSetLines_AndSwallowsErrors()
        {
            string dir = Path.Combine(TestEnvironment.NewDirectory(), "settings");
            Common.WriteUserEnvironment(dir, "PATH_A=C:\\a\r\n\r\nnot a variable\nB=2");
            Assert.Equal("@echo off\r\nset PATH_A=C:\\a\r\nset B=2\r\n", File.ReadAllText(Path.Combine(dir, "user_environment.bat")));

            File.WriteAllText(Path.Combine(dir, "blocker"), "");
            Common.WriteUserEnvironment(Path.Combine(dir, "blocker"), "A=1");
        }

        [Fact]
        public void FindAdtInstallation_ReadsTheInitializedProduct()
        {
            const string key = @"SOFTWARE\Elysium\3DxSUITE\SmartLauncher\9.9";
            try
            {
                AdtInstallation.Initialize("Elysium", "3DxSUITE", null, "9.9");
                Assert.Null(AdtInstallation.FindAdtInstallation());
                Assert.False(AdtInstallation.IsModifiedProductInfo);

                using (var k = Registry.LocalMachine.CreateSubKey(key))
                {
                    k.SetValue("Location", "/opt/suite");
                    k.SetValue("ProductName", "Suite");
                    k.SetValue("ApplicationUsers", "OnlyCurrentUser");
                }
                var installation = AdtInstallation.FindAdtInstallation();
                Assert.Equal("/opt/suite", installation.Location);
                Assert.Equal("Suite", installation.ProductName);
                Assert.Equal("OnlyCurrentUser", installation.ApplicationUsers);

                AdtInstallation.Initialize("Other", "", null, "9.9");
                Assert.True(AdtInstallation.IsModifiedProductInfo);
                Assert.Null(AdtInstallation.FindAdtInstallation());
            }
            finally
            {
                AdtInstallation.Initialize("Elysium", "3DxSUITE", null, null);
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void GetCadConfigurationKeyList_NamesTheKeysOfEachCad()
        {
            Assert.Equal(new[] { "OriginalEnvFilePath" }, Common.GetCadConfigurationKeyList("117"));
            Assert.Equal(new[] { "OriginalCustomDatPath" }, Common.GetCadConfigurationKeyList("314"));
            Assert.Empty(Common.GetCadConfigurationKeyList("999"));
        }
    }
}
