/*
 * Imports settings from up to two source directories: a preference file and a user environment
 * file from settingFileSource, and a launcher preference file from settingFileSourceSL.
 * CopyPreference parses a preference text and hands it to the settings writer, while plain files
 * go through the file accessor as delete-then-copy. Each part runs even when an earlier one fails,
 * and any failure makes the overall result false.
 */
using SettingUtilImpl.IO;
using System;
using System.IO;

namespace SettingUtilImpl.Model.UseCase
{
    class PreferenceSUSettingsCopier
    {
        private IFileSystemAccessor FileAccessor { get; }
        private IPreferenceSUSettingsWriter Writer { get; }


        public PreferenceSUSettingsCopier(IFileSystemAccessor fileAccessor, IPreferenceSUSettingsWriter writer)
        {
            FileAccessor = fileAccessor;
            Writer = writer;
        }

        public bool CopySettings(int user, string appVersion, string settingFileSource, string settingFileSourceSL)
        {
            // With neither source given there is nothing to import, and that is reported as
            // failure.
            if (string.IsNullOrEmpty(settingFileSource) && string.IsNullOrEmpty(settingFileSourceSL))
            {
                return false;
            }


            var result = true;

            if (!string.IsNullOrEmpty(settingFileSource))
            {
                var preferenceFile = Path.Combine(settingFileSource, PreferenceSUCommon.FileNamePreference);
                // The current preference file name is tried first; the V1 name in the same
                // directory is tried only if reading, parsing or writing the first one fails.
                if (!CopyPreference(user, appVersion, preferenceFile))
                {
                    var preferenceFileV1 = Path.Combine(settingFileSource, PreferenceSUCommon.FileNamePreferenceV1);
                    if (!CopyPreference(user, appVersion, preferenceFileV1))
                    {
                        PreferenceSUCommon.Logger.Error("Failed to CopyPreference");
                        result = false;
                    }
                }

                {
                    var sourceFileName = Path.Combine(settingFileSource, PreferenceSUCommon.FileNameUserEnvironment);
                    var fileVersion = PreferenceSUCommon.Version(appVersion).File;
                    var destFileName = PreferenceSUCommon.GetUserEnvironmentFileName(user, null, fileVersion);

                    // Because || short-circuits, a Delete that reports Failure skips the copy, and
                    // either failure is logged and recorded.
                    if (FileAccessor.Delete(destFileName) == DeleteResult.Failure || !FileAccessor.Copy(sourceFileName, destFileName))
                    {
                        PreferenceSUCommon.Logger.Error("Failed to Copy File : " + sourceFileName);
                        result = false;
                    }
                }
            }

            if (!string.IsNullOrEmpty(settingFileSourceSL))
            {
                var slPreferenceFile = Path.Combine(settingFileSourceSL, PreferenceSUCommon.FileNamePreferenceSLV1);

                // The destination uses a fixed user value and app name instead of the user
                // argument, so it does not vary with the caller's user.
                var destPref = PreferenceSUCommon.GetPreferenceFileNameSLV1(2, "SmartLauncher", null);
                if (FileAccessor.Delete(destPref) == DeleteResult.Failure || !FileAccessor.Copy(slPreferenceFile, destPref))
                {
                    PreferenceSUCommon.Logger.Error("Failed to Copy File : " + slPreferenceFile);
                    result = false;
                }
            }

            return result;
        }
        private bool CopyPreference(int user, string appVersion, string settingFilePreference)
        {
            string text;
            PreferenceSUData data;
            try
            {
                text = FileAccessor.ReadAllText(settingFilePreference);
                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }

                // The parsed data carries the defined paths for this user and version with a null
                // appName, matching the null appName passed to WriteSettings.
                data = new PreferenceSUData(text, PreferenceSUCommon.CreateSUPreferenceDataDefinedPath(user, null, appVersion));

                return Writer.WriteSettings(user, null, appVersion, data, out _);
            }
            catch (Exception e)
            {
                PreferenceSUCommon.Logger.Info("Failed to CopyPreference : " + e.Message);
                return false;
            }
        }
    }
}
