/*
 * Reads the component module directory from whatever preference the recursive settings loader
 * resolves for a user level, app name and version, returning null when that loader reports
 * failure, so callers must handle a missing value.
 */
namespace SettingUtilImpl.Model.UseCase
{
    class PreferenceSUComponentDirectoryGetter
    {
        private IPreferenceSUSettingsLoaderRecursively RecursivelyLoader { get; }

        public PreferenceSUComponentDirectoryGetter(IPreferenceSUSettingsLoaderRecursively recursivelyLoader)
        {
            RecursivelyLoader = recursivelyLoader;
        }

        public string GetComponentDirectory(int user, string appName, string appVersion)
        {
            string componentDirectory = null;
            if (RecursivelyLoader.LoadSettingsRecursively(user, appName, appVersion, out PreferenceSUData pref))
            {
                componentDirectory = pref.ComponentModuleDirectory;
            }
            return componentDirectory;
        }
    }
}
