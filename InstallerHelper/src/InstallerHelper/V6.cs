/*
 * Finds a V6 installation through the registry, runs the installation's setcatenv.exe to generate
 * an environment file, writes a batch launcher that starts CATSTART.exe with that environment, and
 * recognises 3DEX files by their first bytes. GetV6InstallDir supplies the install directory that
 * the environment and launcher steps take as input. The launcher reads its own file name to choose
 * the environment name, so StartV6BatPath and the script text must change together.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace InstallerHelper
{
    public class V6
    {
        public const string CadId = "195";
        public const string KeyOriginalEnvFilePath = "OriginalEnvFilePath";


        /// <summary>
        /// Returns false when setcatenv.exe is missing, the process cannot be started, it times out
        /// or it ends with a nonzero exit code.
        /// </summary>
        private static bool CreateEnvTextForV6(string installDir, string osdsDir, string envDirPath, string catEnvFileName, string baseEnvFileName)
        {
            // 環境変数を作成するファイルのパス 
            string setCatEnvPath = Path.Combine(osdsDir, @"code\bin", @"setcatenv.exe");
            // setcatenv.exe is expected under code\bin of osdsDir.
            if (!File.Exists(setCatEnvPath))
            {
                return false;
            }

            string baseEnvFilePath = baseEnvFileName;
            // With no usable base file, it falls back to CATENV\ENV.txt beside osdsDir, for
            // example C:\R\win_b64 gives C:\R\CATENV\ENV.txt.
            if (string.IsNullOrEmpty(baseEnvFilePath) || !File.Exists(baseEnvFilePath))
            {
                baseEnvFilePath = osdsDir + @"\..\CATENV\ENV.txt";
            }

            string arguments = "";
            arguments += @" -cf """ + baseEnvFilePath + @"""";          //APS catenvファイルのパス
            arguments += @" -e " + catEnvFileName;  // 生成するcatenvファイルの名前
            arguments += @" -p """ + installDir + @"""";                // CADインストールディレクトリ
            arguments += @" -d """ + envDirPath + @"""";                // 生成先ディレクトリ
            arguments += @" -desktop no";
            arguments += @" -icon no";
            arguments += @" -menu no";

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = setCatEnvPath;
            info.Arguments = arguments;
            info.CreateNoWindow = true;
            // Redirecting standard output and error requires UseShellExecute to be false.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;     // 標準出力
            info.RedirectStandardError = true;      // 標準エラー

            try
            {
                // Process.Start throws when the executable cannot be launched, which the catch
                // below turns into false.
                using (Process process = Process.Start(info))
                {
                    // Both streams are read while the tool runs, so its output never fills a pipe
                    // and holds it.
                    DataReceivedEventHandler print = (sender, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
                    process.OutputDataReceived += print;
                    process.ErrorDataReceived += print;
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // A tool still running after 10 seconds, or ending with an error code, has not
                    // written the file.
                    if (!process.WaitForExit(10000))  // 時間制限10秒
                    {
                        // Returning here disposes the Process object but does not end the tool, so
                        // it may still be running.
                        return false;
                    }
                    // After a timed wait succeeds, the parameterless WaitForExit also waits for
                    // the asynchronous output handlers to finish, so no lines are lost.
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                // Start or wait failures are only printed, and the method then returns false.
                Console.WriteLine(e.Message);
            }

            return false;

        }

        /// <summary>
        /// Trailing backslashes are removed because a path ending in \ placed before a closing
        /// quote would escape that quote when Windows parses the command line.
        /// </summary>
        public static bool CreateOrMergeEnvTextForV6(string installDir, string osdsDir, string envFileDir, string envFileName, string baseEnvFilePath)
        {
            installDir = RemoveEndBackslash(installDir);
            osdsDir = RemoveEndBackslash(osdsDir);
            envFileDir = RemoveEndBackslash(envFileDir); // catenv格納先

            return CreateEnvTextForV6(installDir, osdsDir, envFileDir, envFileName, baseEnvFilePath);
        }

        public static string GetV6InstallDir64(string version)
        {
            return GetV6InstallDir(version, "win_b64");
        }

        /// <summary>
        /// Gives the two keys in search order, for example version X gives SOFTWARE\Dassault
        /// Systemes\V6\X\DESKTOP_Cloud, then ...\V6\X\Desktop.
        /// </summary>
        private static string[] GetV6InstallKeys(string version)
        {
            return new string[] { "DESKTOP_Cloud", "Desktop" }.Select((subKey) =>
            {
                return $@"SOFTWARE\Dassault Systemes\V6\{version}\{subKey}";
            }).ToArray();
        }

        /// <summary>
        /// Returns the first Path\Osds directory that exists, or "" when no key matches or any
        /// registry read throws.
        /// </summary>
        public static string GetV6InstallDir(string version, string targetOsName)
        {
            try
            {
                foreach (string rootKey in GetV6InstallKeys(version))
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(rootKey))
                    {
                        if (regKey == null)
                        {
                            continue;
                        }

                        // Subkeys are tried in the reverse of the order GetSubKeyNames returns
                        // them, so later-listed entries win.
                        foreach (var itemName in regKey.GetSubKeyNames().Reverse())
                        {
                            string subKey = $@"{rootKey}\{itemName}";

                            using (RegistryKey itemKey = Registry.LocalMachine.OpenSubKey(subKey))
                            {
                                if (itemKey == null)
                                {
                                    continue;
                                }

                                string rootWithSubKey = $@"HKEY_LOCAL_MACHINE\{subKey}";
                                // GetValue returns null for a missing value. A value that is not a
                                // string makes the cast throw, which ends the whole search with
                                // "".
                                string installRootDir = (string)Registry.GetValue(rootWithSubKey, "Path", null);
                                if (string.IsNullOrEmpty(installRootDir) || !Directory.Exists(installRootDir))
                                {
                                    continue;
                                }

                                string osds = (string)Registry.GetValue(rootWithSubKey, "Osds", null);
                                if (string.IsNullOrEmpty(osds))
                                {
                                    continue;
                                }

                                // For example Path C:\Prog\R and Osds win_b64 give
                                // C:\Prog\R\win_b64, returned only if that directory exists.
                                string v6InstallDir = $@"{installRootDir}\{osds}";
                                if (Directory.Exists(v6InstallDir))
                                {
                                    return v6InstallDir;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return "";
        }

        private static string RemoveEndBackslash(string str)
        {
            // Removes every trailing backslash, so "C:\a\\" becomes "C:\a". str must not be null.
            return str.TrimEnd('\\');
        }


        public static string StartV6BatPath(string pluginFolder, string version)
        {
            // For example version X gives pluginFolder\start_3DEX_X.bat.
            return Path.Combine(pluginFolder, $@"start_3DEX_{version}.bat");
        }
        public static string CreateStartV6Bat(string pluginFolder, string cadInstallDir, string envFileDir, string version)
        {

            string batPath = StartV6BatPath(pluginFolder, version);
            // Overwrites any existing file, using the system default encoding. The script gets
            // CADVer from its own name: %~n0 is start_3DEX_X, and :~11 drops the 11 characters
            // "start_3DEX_", leaving X for the environment name ELY_3DEX_ASL_X, so renaming the
            // file breaks that lookup. common_environment.bat must sit beside the script.
            File.WriteAllText(batPath,
$@"@echo off
call ""%~dp0common_environment.bat""

set CATIAV6_DIR={cadInstallDir}

set CADVer=%~n0
set CADVer=%CADVer:~11%

set CATSTART_EXE=%CATIAV6_DIR%\code\bin\CATSTART.exe
if not exist ""%CATSTART_EXE%"" (
  echo ""%CATSTART_EXE%"" does not exist
  pause
  goto :eof
)
 
start """" ""%CATSTART_EXE%"" -run 3DEXPERIENCE -env ELY_3DEX_ASL_%CADVer% -direnv ""{envFileDir}"" -nowindow -object %*

@echo on
", Encoding.Default);
            return batPath;
        }

        public static bool Is3DEXFile(string filePath)
        {
            // A file counts as 3DEX if it begins with either signature.
            var fileHeaderPatterns = new List<byte[]>
            {
                new byte[] {0x23, 0x33, 0x44, 0x45, 0x58}, // #3DEX
                new byte[] {0x5B, 0x4D, 0x6F, 0x64,0x65,0x6C, 0x5D} // [Model]
            };
            return HasFileHeader(filePath, fileHeaderPatterns);
        }

        private static bool HasFileHeader(string filePath, List<byte[]> headerPatterns)
        {
            // The buffer holds the longest pattern, 7 bytes, and a single Read may return fewer. A
            // pattern matches only when at least its length was read, so a 5-byte file "#3DEX"
            // matches the first pattern only, and an empty file matches none.
            var longestPatternLength = headerPatterns.Max(pattern => pattern.Length);
            var buffer = new byte[longestPatternLength];

            var readBytes = 0;
            // File.OpenRead throws for a missing or unreadable file, and nothing here catches it.
            using (var stream = File.OpenRead(filePath))
            {
                readBytes = stream.Read(buffer, 0, buffer.Length);
            }

            return headerPatterns.Exists(pattern =>
                pattern.Length <= readBytes && buffer.Take(pattern.Length).SequenceEqual(pattern)
            );
        }
    }
}
