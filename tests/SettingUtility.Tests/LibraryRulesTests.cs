using System.IO;
using System.Linq;
using Elysium.ApplicationBase;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using SettingUtilImpl.IO;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.Asfalis;
using SettingUtilImpl.ViewModel.CadConfigurationViewModel;
using Xunit;

namespace SettingUtility.Tests
{
    /// <summary>The rules the settings jobs rest on: file and registry access, definitions, entry editing.</summary>
    public class LibraryRulesTests
    {
        [Fact]
        public void FileSystemAccessor_ReportsMissingFilesWithoutFailing()
        {
            var files = new FileSystemAccessor();
            string dir = TestEnvironment.NewDirectory();
            string missing = Path.Combine(dir, "missing.json");

            Assert.False(files.GetLastWriteTime(missing).Success);
            Assert.Equal(DeleteResult.NotFound, files.Delete(missing));
            Assert.False(files.Copy(sourceFileName: missing, destinationFileName: Path.Combine(dir, "copy.json")));

            string nested = Path.Combine(dir, "a", "b.json");
            Assert.True(files.CreateDirectory(Path.GetDirectoryName(nested)) && files.Write(nested, "{}"));
            Assert.True(files.GetLastWriteTime(nested).Success);
            Assert.Equal(DeleteResult.Deleted, files.Delete(nested));
        }

        [Fact]
        public void RegistryAccessor_TellsAMissingKeyFromAKeyWithoutSubKeys()
        {
            const string key = @"SOFTWARE\SettingUtilityTests\Versions";
            var registry = new RegistryAccessor();
            try
            {
                Assert.Null(registry.GetLocalMachineKeyNames(key));
                Assert.Null(registry.OpenLocalMachineSubKey(key));
                Registry.LocalMachine.CreateSubKey(key + @"\EX9.1").Close();

                Assert.Equal(new[] { "ex9.1" }, registry.GetLocalMachineKeyNames(key).Select(n => n.ToLowerInvariant()));
                Assert.Empty(registry.GetLocalMachineKeyNames(key + @"\EX9.1"));
                Assert.NotNull(registry.OpenLocalMachineSubKey(key).OpenSubKey("EX9.1"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\SettingUtilityTests", false);
            }
        }

        [Fact]
        public void ConfigSetting_ReadsTheShippedDefinitions_AndIsEmptyWithoutThem()
        {
            var shipped = AsfalisConfigSetting.ConfigSetting.Deserialize(Path.Combine(TestEnvironment.OutputDirectory, "..", "config", "EX9.1"));
            Assert.Equal("117", shipped.FindCadIdByCadInfoId("CatiaV5"));
            Assert.Null(shipped.FindCadIdByCadInfoId("Unknown"));
            var catia = shipped.CadInfoList.Items.First();
            Assert.Equal("CATIA V5", catia.GetLabel("ja"));
            Assert.Equal("R2022", catia.CadVersionList.Items.Single().Id);
            Assert.Equal(new bool?[] { true, false }, shipped.ServiceList.Items.Where(s => s.CadId == "117").Select(s => s.IsWriter));
            Assert.Equal("directory", catia.ConfigList.Items.Single().Type);

            var empty = AsfalisConfigSetting.ConfigSetting.Deserialize(TestEnvironment.NewDirectory());
            Assert.Empty(empty.CadInfoList.Items);
            Assert.Empty(empty.ServiceList.Items);
            Assert.False(string.IsNullOrEmpty(empty.ApplicationLang));
        }
    }
}
