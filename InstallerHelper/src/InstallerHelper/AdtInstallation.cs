using Microsoft.Win32;
using System;

namespace InstallerHelper
{
    /// <summary>
    /// The installation of one product of the suite, read from
    /// HKLM\SOFTWARE\&lt;company&gt;\&lt;series&gt;\&lt;application&gt;\&lt;registry version&gt;.
    /// </summary>
    public class AdtInstallation
    {
        private const string CompanyDefault = "Elysium";
        private const string SeriesPathDefault = "3DxSUITE";

        public const string ApplicationDefault = "SmartLauncher";

        private static string _company = CompanyDefault;
        private static string _seriesPath = SeriesPathDefault;
        private static string _appName;
        private static string _appVersionRegistry;

        public string Location { get; private set; }
        public string ProductMode { get; private set; }
        public string ProductName { get; private set; }
        public string ProgramMenuDirectoryName { get; private set; }
        public string ApplicationUsers { get; private set; }

        /// <summary>
        /// True when the company or the series is not the default product's.
        /// </summary>
        public static bool IsModifiedProductInfo => _company != CompanyDefault || _seriesPath != SeriesPathDefault;

        /// <summary>
        /// Chooses the product that FindAdtInstallation reads; may be called again for another one.
        /// </summary>
        public static void Initialize(string company, string seriesPath, string appName, string appVersionRegistry)
        {
            _company = company;
            _seriesPath = seriesPath;
            _appName = appName;
            _appVersionRegistry = appVersionRegistry;
        }

        /// <summary>
        /// Without an application name the default product's default application is read. Returns
        /// null when the product is not installed; registry errors are swallowed into null.
        /// </summary>
        public static AdtInstallation FindAdtInstallation()
        {
            string appName = string.IsNullOrEmpty(_appName) && !IsModifiedProductInfo ? ApplicationDefault : _appName;
            string keyName = @"SOFTWARE\" + _company;
            foreach (string part in new[] { _seriesPath, appName, _appVersionRegistry })
            {
                if (!string.IsNullOrEmpty(part))
                {
                    keyName += @"\" + part;
                }
            }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key == null)
                    {
                        return null;
                    }

                    return new AdtInstallation
                    {
                        Location = key.GetValue("Location") as string,
                        ProductMode = key.GetValue("ProductMode") as string,
                        ProductName = key.GetValue("ProductName") as string,
                        ProgramMenuDirectoryName = key.GetValue("ProgramMenuDirectoryName") as string,
                        ApplicationUsers = key.GetValue("ApplicationUsers") as string,
                    };
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
