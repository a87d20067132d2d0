/*
 * Loads one stored preference for a user level, app name and version, picking the current or the
 * V1 file name by whether a last-write time can be read. A non-default time argument makes the
 * load conditional on the file being newer, and newTime reports the file's time once a file is
 * found, even when the load is skipped. After parsing, Machine-level data with no app name is
 * supplemented from the registry, and a null settings directory is filled with a default.
 */
using SettingUtilImpl.IO;
using System;

namespace SettingUtilImpl.Model.UseCase
{
    class PreferenceSUSettingsLoader : IPreferenceSUSettingsLoader
    {
        private IFileSystemAccessor FileAccessor { get; }
        private IPreferenceSUSettingsLoaderFromRegistry LoaderFromRegistry { get; }

        public PreferenceSUSettingsLoader(IFileSystemAccessor fileAccessor, IPreferenceSUSettingsLoaderFromRegistry loaderFromRegistry)
        {
            FileAccessor = fileAccessor;
            LoaderFromRegistry = loaderFromRegistry;
        }


        public bool LoadSettings(int user, string appName, string appVersion, DateTime time, out PreferenceSUData pref, out DateTime newTime)
        {
            pref = null;
            newTime = default(DateTime);

            var file = PreferenceSUCommon.GetPreferenceFileName(user, appName, appVersion);
            var dateNew = FileAccessor.GetLastWriteTime(file);
            if (!dateNew.Success)
            {
                file = PreferenceSUCommon.GetPreferenceFileNameV1(user, appName, appVersion);
                dateNew = FileAccessor.GetLastWriteTime(file);
                if (!dateNew.Success)
                {
                    return false;
                }
            }

            newTime = dateNew.DateTime;

            // Example: with time 10:00 and a file written at 10:00, Compare returns 0 and the
            // method returns false without reading; a file written at 10:05 is read.
            if (time != default(DateTime) && DateTime.Compare(time, newTime) >= 0)
            {
                return false;
            }

            try
            {
                var text = FileAccessor.ReadAllText(file);
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }

                pref = new PreferenceSUData(text, PreferenceSUCommon.CreateSUPreferenceDataDefinedPath(user, appName, appVersion));
            }
            catch
            {
                return false;
            }

            //レジストリの読み込み
            if (user == (int)PreferenceSUCommon.EnvMode.Machine && string.IsNullOrEmpty(appName))
            {
                LoaderFromRegistry.LoadFromRegistry(ref pref);
            }

            // 作業ディレクトリが空の場合は作業環境ディレクトリと同じ場所にしておく
            if (pref.SettingsDirectory == null)
            {
                pref.SettingsDirectory = PreferenceSUCommon.GetSettingsDirectory(user, appName, appVersion);
            }

            return true;
        }
    }


}
