/*
 * Removes a user level's stored preference for an app and version by deleting the file under both
 * the current and the V1 naming scheme, stopping at the first deletion that reports Failure.
 */
using SettingUtilImpl.IO;

namespace SettingUtilImpl.Model.UseCase
{
    class PreferenceSUSettingsClearer
    {
        private IFileSystemAccessor FileAccessor { get; }

        public PreferenceSUSettingsClearer(IFileSystemAccessor fileAccessor)
        {
            FileAccessor = fileAccessor;
        }
        public bool Clear(int user, string appName, string appVersion)
        {
            // Both file names are built from the file version that Version maps appVersion to, not
            // from appVersion itself.
            string fileVersion = PreferenceSUCommon.Version(appVersion).File;

            {
                var preference = PreferenceSUCommon.GetPreferenceFileName(user, appName, fileVersion);
                if (FileAccessor.Delete(preference) == DeleteResult.Failure)
                {
                    return false;
                }
            }

            {
                var preferenceV1 = PreferenceSUCommon.GetPreferenceFileNameV1(user, appName, fileVersion);
                if (FileAccessor.Delete(preferenceV1) == DeleteResult.Failure)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
