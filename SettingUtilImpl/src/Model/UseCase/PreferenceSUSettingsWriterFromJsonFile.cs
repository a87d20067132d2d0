/*
 * Imports settings from a JSON file into the target user, app and version. The text is read and
 * parsed into settings data with the target's defined path. If the current settings load and
 * OverwriteSettings succeeds, the merged current settings are written; otherwise the imported data
 * alone replaces them. Any exception gives false.
 */
using SettingUtilImpl.IO;

namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>
    ///設定情報転記ファイル群からのSU設定の書き込み機能を提供します。
    /// </summary>
    internal class PreferenceSUSettingsWriterFromJsonFile
    {
        /// <summary>操作対象のファイルやディレクトリにアクセスする<see cref="IFileSystemAccessor"/></summary>
        private IFileSystemAccessor FileAccessor { get; }

        /// <summary>現在のSU設定を取得する<see cref="IPreferenceSUSettingsLoader"/></summary>
        private IPreferenceSUSettingsLoader SettingsLoader { get; }

        /// <summary>指定したパスにSU設定を書き込む<see cref="IPreferenceSUSettingsWriter"/></summary>
        private IPreferenceSUSettingsWriter SettingsWriter { get; }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        /// <param name="fileAccessor">操作対象のファイルやディレクトリにアクセスする<see cref="IFileSystemAccessor"/></param>
        /// <param name="settingsLoader">現在のSU設定を取得する<see cref="IPreferenceSUSettingsLoader"/></param>
        /// <param name="settingsWriter">指定したパスにSU設定を書き込む<see cref="IPreferenceSUSettingsWriter"/></param>
        public PreferenceSUSettingsWriterFromJsonFile(IFileSystemAccessor fileAccessor, IPreferenceSUSettingsLoader settingsLoader, IPreferenceSUSettingsWriter settingsWriter)
        {
            FileAccessor = fileAccessor;
            SettingsLoader = settingsLoader;
            SettingsWriter = settingsWriter;
        }
        /// <summary>
        /// 設定情報転記ファイルをSU設定として書き込む
        /// </summary>
        public bool WriteSettingsFromJsonFile(int user, string appName, string appVersion, string fromJson)
        {
            bool ret;
            try
            {
                string contents = FileAccessor.ReadAllText(fromJson);
                // An empty or unreadable-as-text file writes nothing and returns false.
                if (string.IsNullOrEmpty(contents))
                {
                    ret = false;
                }
                else
                {
                    PreferenceSUData pref = new PreferenceSUData(contents, PreferenceSUCommon.CreateSUPreferenceDataDefinedPath(user, appName, appVersion));
                    // OverwriteSettings lays the imported values over the loaded ones, so settings
                    // the import does not carry keep their current values.
                    if (SettingsLoader.LoadSettings(user, appName, appVersion, new System.DateTime(), out PreferenceSUData origPref, out _)
                    && PreferenceSUDataExtensions.OverwriteSettings(origPref, pref))
                    {
                        // If loading or merging fails, pref stays the imported data alone, and
                        // writing it replaces the current settings wholesale.
                        pref = origPref;
                    }
                    // The result depends on SettingsWriter, which for system-wide settings without
                    // an administrator role may go through an elevated process.
                    ret = SettingsWriter.WriteSettings(user, appName, appVersion, pref, out _);
                }
            }
            catch
            {
                // Read errors, parse failures and writer exceptions all end up here as false, with
                // nothing logged.
                ret = false;
            }
            return ret;
        }
    }
}
