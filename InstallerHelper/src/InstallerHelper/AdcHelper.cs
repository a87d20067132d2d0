/*
 * Finds the component's scenario folder by scanning the sub keys of the installations key in HKLM,
 * newest version first. It returns the first non-empty ScenarioFolder string it finds, and any
 * exception while reading ends in null.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace InstallerHelper
{
    /// <summary>
    /// The installed Asfalis component, read from
    /// HKLM\SOFTWARE\Elysium\ASFALIS_Component\Installations\ASFALIS_Component-&lt;version&gt;.
    /// </summary>
    public class AdcHelper
    {
        private const string InstallationsKey = @"SOFTWARE\Elysium\ASFALIS_Component\Installations";
        private const string InstallationPrefix = "ASFALIS_Component-";

        public class AdcInstallation
        {
            public string ScenarioDirectory { get; set; }
        }

        /// <summary>
        /// The newest version that has a scenario folder; null when none is installed or the
        /// registry can't be read.
        /// </summary>
        public static AdcInstallation GetInstallation()
        {
            try
            {
                using (RegistryKey installations = Registry.LocalMachine.OpenSubKey(InstallationsKey))
                {
                    if (installations == null)
                    {
                        return null;
                    }

                    // Names sort by the version after the prefix, so "-1.10" comes before "-1.9"
                    // (10 > 9); a suffix that Version.TryParse rejects counts as 0.0 and sorts
                    // last.
                    var names = installations.GetSubKeyNames()
                        .Where(name => name.StartsWith(InstallationPrefix, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(name => Version.TryParse(name.Substring(InstallationPrefix.Length), out var version) ? version : new Version());
                    foreach (string name in names)
                    {
                        using (RegistryKey key = installations.OpenSubKey(name))
                        {
                            // A missing, non-string or empty ScenarioFolder moves on to the next
                            // older version instead of ending the search.
                            if (key?.GetValue("ScenarioFolder") is string scenarioFolder && scenarioFolder != "")
                            {
                                return new AdcInstallation { ScenarioDirectory = scenarioFolder };
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when no key qualifies or an exception was caught.
            return null;
        }
    }
}
