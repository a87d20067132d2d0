/*
 * Finds the install directory by trying, in order, an environment variable, a machine-wide
 * registry value and a fixed folder under the CommonProgramW6432 path. Every read of Directory
 * repeats the lookup; nothing is cached.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace Elysium.SettingUtility;

public static class PathResolver
{
    private static readonly string EnvironmentVariableName = "ELY_E3DS_SETTING_UTILITY_DIR";
    private static readonly string RegistryPath = @"SOFTWARE\Elysium\3DxSUITE\SettingUtility";
    private static readonly string RegistryValueName = "Location";
    private static readonly string DefaultPath = Path.Combine(
        Environment.GetEnvironmentVariable("CommonProgramW6432"),
        @"Elysium\3DxSUITE\Setting Utility");
    private static Func<string, string> GetEnvironmentVariable = name => Environment.GetEnvironmentVariable(name);
    private static Func<string, string, string> GetRegistryValue = (path, valueName) =>
    {
        using (var key = Registry.LocalMachine.OpenSubKey(path))
        {
            // Yields null when the key is missing or the value is not a string, so Directory falls
            // through to the default.
            return key?.GetValue(valueName) as string;
        }
    };

    public static string Directory
    {
        get
        {
            string directory = GetEnvironmentVariable.Invoke(EnvironmentVariableName);

            if (!string.IsNullOrEmpty(directory))
            {
                return directory;
            }

            directory = GetRegistryValue.Invoke(RegistryPath, RegistryValueName);

            if (!string.IsNullOrEmpty(directory))
            {
                // The registry value names a parent folder, so C:\Tools becomes C:\Tools\Setting
                // Utility; the environment variable is used unchanged.
                return Path.Combine(directory, "Setting Utility");
            }

            return DefaultPath;
        }
    }
}
