using IWshRuntimeLibrary;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace InstallerHelper
{
    /// <summary>
    /// Per-CAD lookups, start batches and shortcuts used by the settings utility.
    /// </summary>
    public class Common
    {
        public const string KeyOriginalCustomDatPath = "OriginalCustomDatPath";

        private const string FileNameUserEnvironment = "user_environment.bat";

        private static readonly Dictionary<string, string> CadNames = new Dictionary<string, string>
        {
            { "114", "NX" },
            { "117", "CATIA V5" },
            { "195", "3DEXPERIENCE" },
            { "314", "NX" },
            { "317", "CATIA V5" },
            { "342", "Inventor" },
        };

        /// <summary>
        /// "" when the CAD is not installed or no lookup is known for it.
        /// </summary>
        public static string GetCadInstalledPath(string cadId, string installationKey)
        {
            return cadId == V6.CadId ? V6.GetV6InstallDir64(installationKey) : "";
        }

        /// <summary>
        /// The parameter keys each CAD configuration carries; empty for a CAD without any.
        /// </summary>
        public static IEnumerable<string> GetCadConfigurationKeyList(string cadId)
        {
            switch (cadId)
            {
                case "117":
                case "317":
                case V6.CadId:
                    return new[] { V6.KeyOriginalEnvFilePath };
                case "114":
                case "314":
                    return new[] { KeyOriginalCustomDatPath };
                default:
                    return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// The plug-in folder of a CAD version is named after the version itself.
        /// </summary>
        public static string ConvertElVersionToFwDirectoryName(string cadId, string cadVersion)
        {
            return cadVersion ?? "";
        }

        /// <summary>
        /// "CATIA V5 R2022" for CAD 117 and label "R2022"; an unknown CAD gives the label alone.
        /// </summary>
        public static string CreateCadWithVersionDisplayName(string cadId, string cadVersionDisplayName)
        {
            return cadId != null && CadNames.TryGetValue(cadId, out string cadName) ? $"{cadName} {cadVersionDisplayName}" : cadVersionDisplayName;
        }

        /// <summary>
        /// The shortcut's file name without extension, with characters a file name can't hold
        /// replaced by '_'.
        /// </summary>
        public static string CreateShortcutSpecName(string productName, string cadId, string cadVersionDisplayName)
        {
            string name = $"{productName} {CreateCadWithVersionDisplayName(cadId, cadVersionDisplayName)}";
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        public static string CreateShortcutInDesktop(string targetPath, string arguments, string specName, bool onlyCurrentUser)
        {
            var folder = onlyCurrentUser ? Environment.SpecialFolder.DesktopDirectory : Environment.SpecialFolder.CommonDesktopDirectory;
            return CreateShortcut(Environment.GetFolderPath(folder), targetPath, arguments, specName);
        }

        /// <summary>
        /// The sub directory of the Programs menu is created when missing.
        /// </summary>
        public static string CreateShortcutInProgramMenu(string subDirectory, string targetPath, string arguments, string specName, bool onlyCurrentUser)
        {
            var folder = onlyCurrentUser ? Environment.SpecialFolder.Programs : Environment.SpecialFolder.CommonPrograms;
            string directory = Path.Combine(Environment.GetFolderPath(folder), subDirectory);
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
            return CreateShortcut(directory, targetPath, arguments, specName);
        }

        /// <summary>
        /// Writes &lt;directory&gt;\&lt;specName&gt;.lnk through the Windows shell; returns its path, null
        /// on failure.
        /// </summary>
        private static string CreateShortcut(string directory, string targetPath, string arguments, string specName)
        {
            try
            {
                var shell = (IWshShell)Interaction.CreateObject("WScript.Shell");
                var shortcut = (IWshShortcut)shell.CreateShortcut(Path.Combine(directory, specName + ".lnk"));
                shortcut.TargetPath = targetPath;
                shortcut.Arguments = arguments;
                shortcut.Save();
                return shortcut.FullName;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Only 3DEXPERIENCE (195) has a start batch: its environment file ELY_3DEX_ASL_&lt;version&gt;,
        /// made from the configured original environment file, and start_3DEX_&lt;version&gt;.bat, both
        /// in the batch directory.
        /// </summary>
        public static void CreateStartCadBatch(string cadId, string cadInstallDir, string cadVersion, string batchDirectory, string cadPluginDir, Dictionary<string, string> parameters)
        {
            if (cadId != V6.CadId)
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(batchDirectory);
                parameters.TryGetValue(V6.KeyOriginalEnvFilePath, out string baseEnvFilePath);
                V6.CreateOrMergeEnvTextForV6(cadInstallDir, cadInstallDir, batchDirectory, "ELY_3DEX_ASL_" + cadVersion, baseEnvFilePath);
                V6.CreateStartV6Bat(batchDirectory, cadInstallDir, batchDirectory, cadVersion);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Writes &lt;directory&gt;\user_environment.bat, one "set NAME=value" for each NAME=value line;
        /// errors are swallowed.
        /// </summary>
        public static void WriteUserEnvironment(string directory, string environmentVariables)
        {
            try
            {
                var text = new StringBuilder("@echo off\r\n");
                foreach (string line in environmentVariables.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Contains("="))
                    {
                        text.Append("set " + line.Trim() + "\r\n");
                    }
                }
                Directory.CreateDirectory(directory);
                File.WriteAllText(Path.Combine(directory, FileNameUserEnvironment), text.ToString(), Encoding.Default);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
