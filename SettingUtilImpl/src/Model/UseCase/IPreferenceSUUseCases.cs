using System;

namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>Reads the settings file of one level.</summary>
    public interface IPreferenceSUSettingsLoader
    {
        bool LoadSettings(int user, string appName, string appVersion, DateTime time, out PreferenceSUData pref, out DateTime newTime);
    }

    /// <summary>Writes the settings file of one level.</summary>
    public interface IPreferenceSUSettingsWriter
    {
        bool WriteSettings(int user, string appName, string appVersion, PreferenceSUData pref, out DateTime newTime);
    }

    /// <summary>Reads the settings of a level merged with the levels below it.</summary>
    public interface IPreferenceSUSettingsLoaderRecursively
    {
        bool LoadSettingsRecursively(int user, string appName, string appVersion, out PreferenceSUData pref);
    }

    /// <summary>Fills settings gaps from the registry.</summary>
    interface IPreferenceSUSettingsLoaderFromRegistry
    {
        bool LoadFromRegistry(ref PreferenceSUData pref);
    }

    /// <summary>Copies the settings of the latest earlier version.</summary>
    interface IPreferenceSULatestSettingsCopier
    {
        bool CopyLatestSettings(int user, string appName, string appVersion, InitializeArguments.InitializeUpdateOptions updateOptions, PreferenceSUCommon.UpdateMethod eMethod, out PreferenceSUData resultData, out bool copied);
    }
}
