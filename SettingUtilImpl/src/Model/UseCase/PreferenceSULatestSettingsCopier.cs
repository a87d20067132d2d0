/*
 * Produces the stored preference for a user level, app name and version, either by updating it in
 * place or by carrying the newest older version's data forward. CopyLatestSettings first tries the
 * exact version. Failing that, it searches the known versions, applies the requested options to
 * the data it finds, writes that data under the target version and, on success, copies the user
 * environment file as well. Loads go through the settings loader with a default time, so no
 * timestamp condition applies.
 */
using SettingUtilImpl.IO;
using System;
using System.Linq;

namespace SettingUtilImpl.Model.UseCase
{
    class PreferenceSULatestSettingsCopier : IPreferenceSULatestSettingsCopier
    {
        private IFileSystemAccessor FileAccessor { get; }
        private IPreferenceSUSettingsLoader SettingsLoader { get; }
        private IPreferenceSUSettingsWriter SettingsWriter { get; }

        public PreferenceSULatestSettingsCopier(IFileSystemAccessor fileAccessor, IPreferenceSUSettingsLoader settingsLoader, IPreferenceSUSettingsWriter settingsWriter)
        {
            FileAccessor = fileAccessor;
            SettingsLoader = settingsLoader;
            SettingsWriter = settingsWriter;
        }

        public bool CopyLatestSettings(int user, string appName, string appVersion, InitializeArguments.InitializeUpdateOptions updateOptions, PreferenceSUCommon.UpdateMethod eMethod, out PreferenceSUData resultData, out bool copied)
        {
            resultData = null;
            copied = false;

            // 対象バージョン情報があれば更新するだけ。
            {
                // When the target version loads, the options are applied with registry options off
                // and the method returns true; copied stays false because nothing came from
                // another version.
                if (SettingsLoader.LoadSettings(user, appName, appVersion, default, out resultData, out _))
                {
                    PreferenceSUCommon.UpdatePreference(resultData, user, appName, appVersion, updateOptions, eMethod, false);
                    SettingsWriter.WriteSettings(user, appName, appVersion, resultData, out _);
                    return true;
                }
            }

            // 新しいバージョン順に検索する。
            PreferenceSUData latestData = null;
            string fromVersion = string.Empty;
            {
                // Reverse walks Versions from its last entry back, and the first version that
                // loads becomes the source.
                foreach (var ver in PreferenceSUCommon.Versions.Select(v => v.Version).Reverse())
                {
                    if (SettingsLoader.LoadSettings(user, appName, ver, default, out latestData, out _))
                    {
                        fromVersion = ver;
                        break;
                    }
                }
                if (latestData == null)
                {
                    return false;
                }
                // copied is set before the write, so it reports that an older version was found
                // even if the write below fails.
                copied = true;
            }

            {
                // リストの順を変えないで更新するためコピー先の値で渡す
                var isRegistryOptions = false;
                // Registry options are considered only when the options give no ComponentDir,
                // which includes a null updateOptions.
                if (string.IsNullOrEmpty(updateOptions?.ComponentDir))
                {
                    // appNameはseriesNameになるため複数のバージョンを束ねるところになる
                    isRegistryOptions = PreferenceSUCommon.Is3DxSUITE() && !string.IsNullOrEmpty(appName);
                }
                PreferenceSUCommon.UpdatePreference(latestData, user, appName, appVersion, updateOptions, eMethod, isRegistryOptions);
                var result = SettingsWriter.WriteSettings(user, appName, appVersion, latestData, out _);
                if (result)
                {
                    resultData = latestData;
                    // コピー時のみ環境ファイルを複製する
                    CopyUserEnvironmentFile(user, appName, fromVersion, appVersion);
                }
                return result;
            }
        }

        private void CopyUserEnvironmentFile(int user, string appName, string fromVersion, string toVersion)
        {
            // Both names share user and appName; only the file version differs, derived from the
            // source and target versions.
            FileAccessor.Copy(
                sourceFileName: PreferenceSUCommon.GetUserEnvironmentFileName(user, appName, PreferenceSUCommon.Version(fromVersion).File),
                destinationFileName: PreferenceSUCommon.GetUserEnvironmentFileName(user, appName, PreferenceSUCommon.Version(toVersion).File));
        }
    }


}
