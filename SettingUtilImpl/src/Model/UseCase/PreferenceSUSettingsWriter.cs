/*
 * Writes settings data to the JSON file for a user, app and version, and reports that file's last
 * write time through newTime. Users 0 and below with no administrator role cannot write directly.
 * They either fail at once when RunAsAdmin is set, or they save the data to a temporary file and
 * run the utility elevated with a Write command pointing at it. Every other case writes the file
 * directly.
 */
using SettingUtilImpl.IO;
using System;
using System.IO;

namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>設定情報ファイルへの書き込む機能を提供します。</summary>
    internal class PreferenceSUSettingsWriter : IPreferenceSUSettingsWriter
    {
        /// <summary>操作対象のファイルやディレクトリにアクセスする<see cref="IFileSystemAccessor"/></summary>
        private IFileSystemAccessor FileAccessor { get; }

        /// <summary>現行アカウントの権限状態を把握するオブジェクト</summary>
        private IRoleChecker Role { get; }

        /// <summary>指定したプロセスを実行するオブジェクト</summary>
        private IProcessRunner Process { get; }
        /// <summary>管理者アカウントで設定ファイルに書き込む</summary>
        public bool RunAsAdmin { get; set; }

        /// <summary>現行ユーザのアカウントに管理者権限があれば true を返す</summary>
        public bool IsRoleAdministrator => Role?.IsAdministrator ?? false;

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        /// <param name="fileAccessor">操作対象のファイルやディレクトリにアクセスする<see cref="IFileSystemAccessor"/></param>
        public PreferenceSUSettingsWriter(IFileSystemAccessor fileAccessor, IRoleChecker role, IProcessRunner process)
        {
            FileAccessor = fileAccessor;
            Role = role;
            Process = process;
        }

        /// <summary>
        /// 指定したパスにSU設定を書き込む
        /// </summary>
        public bool WriteSettings(int user, string appName, string appVersion, PreferenceSUData pref, out DateTime newTime)
        {
            // newTime starts as the file's current timestamp when it can be read, so a failed
            // write hands the caller the old time, or the default if the file is absent.
            newTime = new DateTime();
            // The file name uses the File part of the parsed version, while the elevated command
            // below passes its Version part.
            string filePath = PreferenceSUCommon.GetPreferenceFileName(user, appName, PreferenceSUCommon.Version(appVersion).File);
            if (FileAccessor.GetLastWriteTime(filePath) is DateTimeResult timeResult && timeResult.Success)
            {
                newTime = timeResult.DateTime;
            }

            if (user <= 0 && !Role.IsAdministrator)
            {
                // システム共通の場合はファイル生成に管理者権限が必要
                if (RunAsAdmin)
                {
                    // With RunAsAdmin set, no further elevated process is started and the write
                    // simply fails.
                    return false;
                }

                // Every call uses this same fixed temporary path, so each write replaces the
                // previous temporary file.
                var tempFile = Path.GetTempPath() + @"SU\preference_v1.json";
                if (!PreferenceSUCommon.CreateJsonFile(tempFile, pref))
                {
                    return false;
                }
                try
                {
                    string args = "/Command:Write";
                    args += " /RunAs";
                    args += PreferenceSUCommon.CreateArgument(appName, PreferenceSUCommon.Version(appVersion).Version);
                    args += " /TargetPath:\"" + tempFile + "\"";
                    var oldTime = newTime;
                    // The run is synchronous, so the file timestamp below is read only after the
                    // elevated process has finished.
                    Process.RunAsAdministratorSync(PreferenceSUCommon.SettingUtilExePath, args);
                    // The timestamp is read again only after the synchronous elevated run has
                    // finished; the write counts only when the child left a newer file.
                    var written = FileAccessor.GetLastWriteTime(filePath);
                    newTime = written.Success ? written.DateTime : oldTime;
                    return written.Success && newTime != oldTime;
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    // Errors from starting or running the elevated process are shown in a message
                    // box rather than thrown, and the method returns false.
                    ShowMessage(e.Message);
                }
                catch (Exception e)
                {
                    ShowMessage(e.Message);
                }
                return false;
            }
            else
            {
                // システム共通・ユーザ共通の場合書き出し
                if (PreferenceSUCommon.CreateJsonFile(filePath, pref))
                {
                    // The timestamp's DateTime is taken without checking Success, so a failed read
                    // would report whatever that result holds.
                    newTime = FileAccessor.GetLastWriteTime(filePath).DateTime;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Shows a modal message box, so this path needs the UI thread and blocks until the user
        /// closes it.
        /// </summary>
        private static void ShowMessage(string message)
        {
            System.Windows.MessageBox.Show(message);
        }
    }
}
