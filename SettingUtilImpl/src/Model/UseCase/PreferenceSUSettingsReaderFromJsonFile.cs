/*
 * Exports the settings for a user, app and version to a JSON file. The settings come either from
 * one settings file through SettingsLoader or, when recursive is set, merged across priority
 * levels through RecursivelyLoader. A failed load does not stop the export: default data built
 * with false is written instead. Exceptions are logged and turned into false.
 */
namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>
    ///SU設定Jsonファイルからの取得機能を提供します。
    /// </summary>
    internal class PreferenceSUSettingsReaderFromJsonFile
    {
        /// <summary>SU設定ファイルからのSU設定を取得する<see cref="IPreferenceSUSettingsLoader"/></summary>
        private IPreferenceSUSettingsLoader SettingsLoader { get; }

        /// <summary>優先度付きSU設定ファイルからの取得を再帰的に行う機能を提供する<see cref="IPreferenceSUSettingsLoaderRecursively"/></summary>
        private IPreferenceSUSettingsLoaderRecursively RecursivelyLoader { get; }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        /// <param name="settingsLoader">SU設定ファイルからのSU設定を取得する<see cref="IPreferenceSUSettingsLoader"/></param>
        /// <param name="recursivelyLoader">優先度付きSU設定ファイルからの取得を再帰的に行う機能を提供する<see cref="IPreferenceSUSettingsLoaderRecursively"/></param>
        public PreferenceSUSettingsReaderFromJsonFile(IPreferenceSUSettingsLoader settingsLoader, IPreferenceSUSettingsLoaderRecursively recursivelyLoader)
        {
            SettingsLoader = settingsLoader;
            RecursivelyLoader = recursivelyLoader;
        }

        /// <summary>
        /// SU設定ファイルからのSU設定取得を実行し、パック化したファイルに指定した名前で書き出し
        /// </summary>
        public bool ReadSettingsFromJsonFile(int user, string appName, string appVersion, bool recursive, string jsonFile)
        {
            try
            {
                if (GetSettingsFileContents(user, appName, appVersion, recursive, out PreferenceSUData pref))
                {
                    // The return value is whatever the JSON file creation reports.
                    return PreferenceSUCommon.CreateJsonFile(jsonFile, pref);
                }
            }
            catch (System.Exception e)
            {
                PreferenceSUCommon.Logger.Error(e.Message);
            }
            return false;
        }
        /// <summary>
        /// SU設定ファイルからのSU設定を取得し、パック化したデータの設定値を読み込む。
        /// </summary>
        private bool GetSettingsFileContents(int user, string appName, string appVersion, bool recursive, out PreferenceSUData prefData)
        {
            prefData = null;
            try
            {
                if (recursive)
                {
                    // A user value of 2 is passed to the recursive loader as -1, while the
                    // settings directory below is still resolved with the original user value.
                    if (!RecursivelyLoader.LoadSettingsRecursively(user == 2 ? -1 : user, appName, appVersion, out prefData))
                    {
                        prefData = new PreferenceSUData(false);
                    }
                    // In recursive mode the settings directory and third-party notices path are
                    // always overwritten, even after a successful load; in single-file mode they
                    // are set only on the fallback path.
                    prefData.SettingsDirectory = PreferenceSUCommon.GetSettingsDirectory(user, appName, appVersion);
                    prefData.ThirdPartyNoticesPath = PreferenceSUCommon.GetThirdPartyNoticesPath(appVersion);
                }
                else
                {
                    if (!SettingsLoader.LoadSettings(user, appName, appVersion, new System.DateTime(), out prefData, out _))
                    {
                        prefData = new PreferenceSUData(false);
                        prefData.SettingsDirectory = PreferenceSUCommon.GetSettingsDirectory(user, appName, appVersion);
                        prefData.ThirdPartyNoticesPath = PreferenceSUCommon.GetThirdPartyNoticesPath(appVersion);
                    }
                }
                // True whenever no exception occurred, including when default data stands in for a
                // failed load.
                return true;
            }
            catch (System.Exception e)
            {
                PreferenceSUCommon.Logger.Error(e.Message);
            }
            return false;
        }
    }
}
