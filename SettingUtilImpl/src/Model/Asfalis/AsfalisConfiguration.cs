/*
 * Answers lookup questions about CAD ids, services and installed components from two settings
 * objects: the config setting passed in, and a controller setting that the constructor loads from
 * the setting's definition directory in its application language. Service lookups walk
 * ConfigSetting.ServiceList in order and return the first match, or null when nothing matches. CAD
 * id guesses match a file's extension against the comma-separated Ext lists of
 * ControllerSetting.CadList, then fall back to regex and extension tests on the file name.
 * Installation checks join a module directory with each condition's component path and look for a
 * file or directory at that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using SettingUtilImpl.Model.Asfalis.AdcSetting;

namespace SettingUtilImpl.Model.Asfalis
{
    public class AsfalisConfiguration
    {
        public const string ConfigKeywordLegacyMode = "Legacy_Mode";

        /// <summary>
        /// ConfigSetting must be assigned before ControllerSetting, because loading the controller
        /// setting reads its language and directory from it; every query that uses
        /// ControllerSetting relies on this load having succeeded.
        /// </summary>
        public AsfalisConfiguration(AsfalisConfigSetting.ConfigSetting configSetting)
        {
            ConfigSetting = configSetting;
            ControllerSetting = ControllerSetting.Deserialize(ConfigSetting.ApplicationLang, ConfigSetting.DefinitionDirectory);
        }

        public ControllerSetting ControllerSetting { get; private set; }

        public AsfalisConfigSetting.ConfigSetting ConfigSetting { get; private set; }

        public string AsfalisConfigSettingXmlPath { get => ConfigSetting.AsfalisConfigSettingXmlPath; }

        /// <summary>
        /// Returns the id of the first service for the CAD id whose IsWriter is true; services
        /// whose IsWriter is unset are never chosen.
        /// </summary>
        public string FindWriterServiceByCadId(string cadId)
        {
            return FindAdapterServiceByCadId(true, cadId);
        }

        /// <summary>
        /// Returns the first service for the CAD id whose IsWriter is false, the reader counterpart
        /// of FindWriterServiceByCadId.
        /// </summary>
        public string FindReaderServiceByCadId(string cadId)
        {
            return FindAdapterServiceByCadId(false, cadId);
        }

        /// <summary>
        /// Only CatiaV5, Nx and Creo have a mapped counterpart; every other id, including the three
        /// Sa ids themselves, yields null.
        /// </summary>
        public string FindStandaloneCadId(string cadId)
        {
            if (cadId == CadId.CatiaV5)
            {
                return CadId.CatiaV5Sa;
            }

            if (cadId == CadId.Nx)
            {
                return CadId.NxSa;
            }

            if (cadId == CadId.Creo)
            {
                return CadId.CreoSa;
            }

            return null;
        }

        /// <summary>
        /// Scans every type of every component and returns the Key of the first type whose
        /// ComponentName equals the service id, so when ids repeat, component order decides the
        /// result.
        /// </summary>
        public string GuessCadIdByServiceId(string serviceId)
        {
            foreach (var component in ControllerSetting.ComponentList.Components)
            {
                foreach (var type in component.TypeList.Types)
                {
                    if (type.ComponentName == serviceId)
                    {
                        return type.Key;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The extension test is exact and case-sensitive, and Ext entries are not trimmed: Ext
        /// "stp, igs" splits into "stp" and " igs", so ".igs" never matches the second entry.
        /// </summary>
        public string GuessCadIdByFile(string filePath)
        {
            var ext = Path.GetExtension(filePath);
            foreach (var item in ControllerSetting.CadList.Items)
            {
                foreach (var itemExt in item.Ext.Split(','))
                {
                    if (("." + itemExt) == ext)
                    {
                        return item.Id;
                    }
                }
            }

            // Fallback when no CAD list entry matched: any file name ending in digits counts as
            // Creo, e.g. "gear.prt.3", but also "model12" with no extension.
            var fileName = Path.GetFileName(filePath);
            if (fileName != null && Regex.IsMatch(fileName, @"\d+$"))
            {
                return CadId.Creo;
            }

            return null;
        }

        /// <summary>
        /// Unlike GuessCadIdByFile, collects every match instead of the first, compares extensions
        /// without regard to case, and may return duplicates or an empty list.
        /// </summary>
        public List<string> GuessCadIdListByFile(string filePath)
        {
            var result = new List<string>();
            var ext = Path.GetExtension(filePath);
            if (ext != null)
            {
                foreach (var item in ControllerSetting.CadList.Items)
                {
                    foreach (var itemExt in item.Ext.Split(','))
                    {
                        if (("." + itemExt).Equals(ext, StringComparison.OrdinalIgnoreCase))
                        {
                            result.Add(item.Id);
                        }
                    }
                }
            }

            var fileName = Path.GetFileName(filePath);
            if (fileName != null)
            {
                // For "gear.prt.3" the extension is ".3", so the CAD list loop above finds nothing
                // unless an entry lists "3", but the dot-digits regex adds Creo and CreoSa; ".prt"
                // and ".asm" names add the same two ids, case-insensitively.
                if (Regex.IsMatch(fileName, @"\.\d+$")
                    || Path.GetExtension(fileName).ToLower() == ".prt"
                    || Path.GetExtension(fileName).ToLower() == ".asm")
                {
                    result.Add(CadId.Creo);
                    result.Add(CadId.CreoSa);
                }

                // This prefix test is case-sensitive, unlike the extension comparison above, so
                // ".ENF_x" adds nothing here.
                if ((ext != null && ext.StartsWith(".enf_")) ||
                    ext.StartsWith(".drx_"))
                {
                    result.Add(CadId.Enf);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks a service of either role; a service whose IsWriter is unset passes the
        /// writer-only and reader-only filters as well.
        /// </summary>
        public bool IsAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, true, true);
        }

        public bool IsWriterAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, true, false);
        }

        public bool IsReaderAdapterComponentInstalled(string moduleDirectory, string cadId, string cadVersion)
        {
            return IsAdapterComponentInstalledImpl(moduleDirectory, cadId, cadVersion, false, true);
        }

        /// <summary>
        /// A service with no conditions never counts as installed. Without a CAD version, any
        /// condition with a non-empty path that exists on disk is enough. With a version, only the
        /// first condition whose CadVersion equals it is examined: if that condition's path is
        /// empty or missing on disk, the service fails and the search moves on to the next service
        /// with the same CAD id.
        /// </summary>
        private bool IsAdapterComponentInstalledImpl(string moduleDirectory, string cadId, string cadVersion, bool checkWriter, bool checkReader)
        {
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.CadId == cadId)
                {
                    if (!checkReader)
                    {
                        // Writer only
                        if (service.IsWriter.HasValue)
                        {
                            if (!service.IsWriter.Value)
                            {
                                // Skips a service explicitly marked as a reader when only writers
                                // are wanted; a service whose IsWriter is unset continues.
                                continue;
                            }
                        }
                    }

                    if (!checkWriter)
                    {
                        // Reader only
                        if (service.IsWriter.HasValue)
                        {
                            if (service.IsWriter.Value)
                            {
                                continue;
                            }
                        }
                    }

                    var conditions = service.ConditionList.Items;
                    // A service without conditions is skipped, as if nothing of it were installed.
                    if (conditions.Any())
                    {
                        string componentPath = null;
                        foreach (var condition in conditions)
                        {
                            // With no CAD version, any condition whose path is set and exists is
                            // enough.
                            if (cadVersion == null)
                            {
                                // ignore cadVersion
                                if (string.IsNullOrEmpty(condition.ComponentPath))
                                {
                                    continue;
                                }
                                componentPath = Path.Combine(moduleDirectory, condition.ComponentPath);
                                if (!File.Exists(componentPath) &&
                                    !Directory.Exists(componentPath))
                                {
                                    continue;
                                }

                                return true;
                            }

                            // Plain string equality: "5" and "5.0" are different versions, and a
                            // condition with a null CadVersion never matches a non-null version.
                            if (cadVersion == condition.CadVersion)
                            {
                                if (string.IsNullOrEmpty(condition.ComponentPath))
                                {
                                    componentPath = null;
                                    // An empty path on the matching condition stops the search for
                                    // this service, so the check fails even when a later condition
                                    // has the same version and a path that exists.
                                    break;
                                }

                                componentPath = Path.Combine(moduleDirectory, condition.ComponentPath);
                                break;
                            }
                        }

                        // When cadVersion is null this is reached only if no condition exists on
                        // disk; componentPath then holds the last path checked, which fails again,
                        // so the method moves on to the next service.
                        if (!string.IsNullOrEmpty(componentPath))
                        {
                            if (File.Exists(componentPath) || Directory.Exists(componentPath))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when any condition of the named service points to an existing file or
        /// directory under the module directory; an empty component path points to nothing.
        /// </summary>
        public bool IsOptimizerComponentInstalled(string moduleDirectory, string serviceId)
        {
            // Matches by service id alone, ignoring CAD id, role and CAD version; every service
            // sharing the id is tried in turn.
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    var conditions = service.ConditionList.Items;
                    if (conditions.Any())
                    {
                        foreach (var condition in conditions)
                        {
                            var componentPath = Path.Combine(moduleDirectory, condition.ComponentPath);
                            if (!string.IsNullOrEmpty(condition.ComponentPath) && (File.Exists(componentPath) || Directory.Exists(componentPath)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static string GetExtension(string fileName)
        {
            return Path.GetExtension(fileName);
        }

        public static string GetFileNameWithoutExtension(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Strips a trailing numeric suffix before replacing the extension: "gear.prt.3" with
        /// ".stp" becomes "gear.prt" and then "gear.stp", where Path.ChangeExtension alone would
        /// give "gear.prt.stp".
        /// </summary>
        public static string ChangeExtension(string path, string extension)
        {
            var re = new Regex(@"^(.*)\.\d+$");
            var m = re.Match(path);
            if (m.Success)
            {
                path = m.Groups[1].Value;
            }

            return Path.ChangeExtension(path, extension);
        }

        /// <summary>
        /// A service whose IsWriter is unset never matches either role; the first match in list
        /// order wins.
        /// </summary>
        private string FindAdapterServiceByCadId(bool isWriter, string cadId)
        {
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.CadId == cadId && service.IsWriter.HasValue)
                {
                    if (isWriter && service.IsWriter.Value == true)
                    {
                        return service.Id;
                    }

                    if (!isWriter && service.IsWriter.Value == false)
                    {
                        return service.Id;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// isWriter is null both when no service matches and when the matching service has no role
        /// set, so callers must check the returned CAD id to tell these apart.
        /// </summary>
        public string FindAdapterCadIdByServiceId(string serviceId, out bool? isWriter)
        {
            isWriter = null;
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    isWriter = service.IsWriter;
                    return service.CadId;
                }
            }

            return null;
        }

        /// <summary>
        /// 内包サービスリストを取得します
        /// </summary>
        public AsfalisConfigSetting.InternalServiceList GetInternalServiceList(string serviceId)
        {
            // Null means no service has this id; the first service with the id decides the result.
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    return service.InternalServiceList;
                }
            }

            return null;
        }

        public ObservableCollection<CadListItem> CadList { get => ControllerSetting.CadList.Items; }

        /// <summary>
        /// Returns the ParameterSection of the first service with this id, or null when no service
        /// has it.
        /// </summary>
        public string GetParameterSectionByServiceId(string serviceId)
        {
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    return service.ParameterSection;
                }
            }

            return null;
        }

        /// <summary>
        /// An entry in the dictionary takes precedence over the service's own DefaultAdapterType;
        /// both compare exactly with "fwb", case included. The result is null when the service is
        /// unknown or has no default type. The dictionary and the service id must be non-null,
        /// because ContainsKey is called on them first.
        /// </summary>
        public bool? IsFwbAdapterDefault(string serviceId, Dictionary<string, string> serviceIdToDefaultAdapterType)
        {
            if (serviceIdToDefaultAdapterType.ContainsKey(serviceId))
            {
                return serviceIdToDefaultAdapterType[serviceId] == "fwb";
            }

            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                if (service.Id == serviceId)
                {
                    if (service.DefaultAdapterType == null)
                    {
                        return null;
                    }

                    return service.DefaultAdapterType == "fwb";
                }
            }

            return null;
        }

        /// <summary>
        /// Adds one entry per condition whose component exists on disk, so a service appears once
        /// for each installed CAD version, ordered by service list and then by condition.
        /// </summary>
        public List<InstalledService> GetInstalledServiceList(string moduleDirectory)
        {
            var installedServiceList = new List<InstalledService>();
            foreach (var service in ConfigSetting.ServiceList.Items)
            {
                foreach (var condition in service.ConditionList.Items)
                {
                    var fullComponentPath = Path.Combine(moduleDirectory, condition.ComponentPath);
                    if (!string.IsNullOrEmpty(condition.ComponentPath) && (File.Exists(fullComponentPath) || Directory.Exists(fullComponentPath)))
                    {
                        installedServiceList.Add(new InstalledService()
                        {
                            ServiceId = service.Id,
                            CadVersion = condition.CadVersion,
                        });
                    }
                }
            }

            return installedServiceList;
        }

        /// <summary>
        /// Depends only on the constants, not on the loaded settings: 13 ids return true, and all
        /// others, including the Sa ids, return false.
        /// </summary>
        public bool IsInstallDirectorySettingRequired(string cadId)
        {
            switch (cadId)
            {
                case CadId.SolidWorks:
                case CadId.SolidWorksCf:
                case CadId.Ideas:
                case CadId.Creo:
                case CadId.CreoCf:
                case CadId.Xcad:
                case CadId.CatiaV5:
                case CadId.CatiaV5Cf:
                case CadId.Nx:
                case CadId.NxCf:
                case CadId.CatiaV6_Xcad:
                case CadId.CatiaV6_Caa:
                case CadId.CreoElementsDirect:
                    return true;
            }

            return false;
        }

    }
}
