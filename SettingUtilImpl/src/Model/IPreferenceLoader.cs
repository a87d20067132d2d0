namespace SettingUtilImpl.Model
{
    /// <summary>Loads the configuration model of an application version for a user.</summary>
    public interface IPreferenceLoader
    {
        Preference Load(string asfalisModuleDirectory, string appName, string version, int user);
    }
}
