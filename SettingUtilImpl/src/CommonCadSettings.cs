/*
 * Loads a user's stored preferences for an application and merges its configured CAD entries into
 * the caller's PreferenceSUData. Initialize loads and prepares the Preference. InitializeCadConfig
 * then adds one CadConfiguration per configured CAD version not already present, records per-CadId
 * mode flags, and finally prunes entries that carry no usable settings. Entries already in
 * prefData are kept and also take part in the duplicate check and the pruning.
 */
using SettingUtilImpl.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using static SettingUtilImpl.Model.Preference;

namespace SettingUtilImpl
{
    public class CommonCadSettings
    {
        public static void Initialize(int user, string appName, string appVersion, string componentFolder, ref PreferenceSUData prefData)
        {
            Preference preference = new PreferenceLoader().Load(componentFolder, appName, appVersion, user);
            preference.InitializeOnInstallation(false);
            InitializeCadConfig(preference, ref prefData);
        }

        private static void InitializeCadConfig(Preference preference, ref PreferenceSUData prefData)
        {
            foreach (CadConfigurationList cadConfiguration in preference.CadConfigurationListList)
            {
                foreach (ConfigurationCad configurationCad in cadConfiguration.ConfigurationList)
                {
                    // Only configured entries are taken, and one whose CadId and version match an
                    // existing entry is skipped, so the first occurrence wins: if two lists both
                    // hold CadId A version 1, only the first one's parameters are kept.
                    if (configurationCad.IsConfigured &&
                        prefData.CadConfigurationList.All(cadConf => !IsSameCadVersion(cadConf, configurationCad)))
                    {
                        PreferenceSUData.CadConfiguration cadConfig = new PreferenceSUData.CadConfiguration()
                        {
                            CadId = cadConfiguration.CadId,
                            ElVersion = configurationCad.CadVersion,
                            WriterAdapterType = configurationCad.WriterAdapterType,
                            ReaderAdapterType = configurationCad.ReaderAdapterType,
                            IsEnabled = configurationCad.IsEnabled
                        };
                        // The install directory is stored first under its fixed key; a non-blank
                        // value under the same key in the loop below overwrites it.
                        cadConfig.ParameterDictionary[PreferenceSUData.KeyCadInstallDir] = configurationCad.CadInstallDir;
                        foreach (KeyValuePair<string, string> items in configurationCad.ConfigurationParameterDictionary)
                        {
                            // Null, empty and whitespace-only values are left out rather than
                            // stored blank.
                            if (!string.IsNullOrWhiteSpace(items.Value))
                            {
                                cadConfig.ParameterDictionary[items.Key] = items.Value;
                            }
                        }

                        prefData.CadConfigurationList.Add(cadConfig);
                    }
                }

                // These maps are written once per list, even when none of its entries were added,
                // and a later list with the same CadId overwrites the earlier values.
                prefData.CadIdToDefaultCadVersion[cadConfiguration.CadId] = cadConfiguration.PrimaryCadVersion;
                prefData.CadIdToIsOnMemoryMode[cadConfiguration.CadId] = cadConfiguration.IsOnMemoryMode;
                prefData.CadIdToIsWriterOnMemoryMode[cadConfiguration.CadId] = cadConfiguration.IsWriterOnMemoryMode;
                prefData.CadIdToUseStandaloneAdapter[cadConfiguration.CadId] = cadConfiguration.UseStandaloneAdapter;
            }

            // Pruning runs after all lists are merged, so disabled entries whose parameters are
            // all null or empty are dropped from prefData.
            prefData.CadConfigurationList.RemoveAll(config => !IsValidCadSettings(config));
        }

        private static Boolean IsSameCadVersion(PreferenceSUData.CadConfiguration cadConfig, ConfigurationCad configurationCad)
        {
            return (cadConfig.CadId == configurationCad.CadId) && (cadConfig.ElVersion == configurationCad.CadVersion);
        }

        /// <summary>
        /// A disabled entry survives only with a non-null, non-empty dictionary holding at least
        /// one non-empty value; a null dictionary makes the comparison false. Because this uses
        /// IsNullOrEmpty, a disabled entry whose install directory is a single space is kept.
        /// </summary>
        private static bool IsValidCadSettings(PreferenceSUData.CadConfiguration config)
        {
            if (config.IsEnabled)
            {
                return true;
            }

            if (config.ParameterDictionary?.Count > 0 &&
                !config.ParameterDictionary.All(items => string.IsNullOrEmpty(items.Value)))
            {
                return true;
            }

            return false;
        }
    }
}
