/*
 * Reads the log root directory from whatever preference the recursive settings loader resolves for
 * a user level, app name and version, returning null whenever that loader reports failure, so
 * callers must handle a missing value.
 */
namespace SettingUtilImpl.Model.UseCase
{
    class PreferenceSULogRootDirectoryGetter
    {
        private IPreferenceSUSettingsLoaderRecursively RecursivelyLoader { get; }

        public PreferenceSULogRootDirectoryGetter(IPreferenceSUSettingsLoaderRecursively recursivelyLoader)
        {
            RecursivelyLoader = recursivelyLoader;
        }
        public string GetLogRootDirectory(int user, string appName, string appVersion)
        {
            string logRootDirectory = null;
            if (RecursivelyLoader.LoadSettingsRecursively(user, appName, appVersion, out PreferenceSUData pref))
            {
                logRootDirectory = pref.LogRootDirectory;
            }
            return logRootDirectory;
        }
    }
}
