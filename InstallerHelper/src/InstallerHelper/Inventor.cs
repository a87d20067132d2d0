using Microsoft.Win32;
using System;

namespace InstallerHelper
{
    public class Inventor
    {
        /// <summary>
        /// The InstallPath value of HKLM\SOFTWARE\Autodesk\Inventor\RegistryVersion&lt;key&gt;;
        /// "" when Inventor is not installed or the registry can't be read.
        /// </summary>
        public static string GetInventorInstallDir(string installationKey)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey($@"SOFTWARE\Autodesk\Inventor\RegistryVersion{installationKey}"))
                {
                    return key?.GetValue("InstallPath") as string ?? "";
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
