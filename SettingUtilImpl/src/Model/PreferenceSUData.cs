/*
 * Holds the editable preference record that the settings code reads from and writes back to JSON.
 * Loading runs from the JSON constructor through DeserializeJson, which accepts a V2 record or
 * converts a V1 record to V2, into Set, which copies the record's values into this object's own
 * lists and dictionaries; the caller's DefinedPath values are applied last. Saving goes the other
 * way through ConvertToV2 and SerializeJson, while ConvertToV1 builds the older record shape. The
 * log directory is assembled from a stored root plus two values kept only in memory, and
 * Coefficient turns the selected length unit into conversion factors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SettingUtilImpl.Constant;

namespace SettingUtilImpl.Model
{
    public class PreferenceSUData
    {
        /// <summary>
        /// Taken from the loaded record, so it reads 2 after a V1 file has been converted;
        /// ConvertToV2 writes 2 whatever this holds.
        /// </summary>
        public int FormatVersion { get; set; }
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// Read-only view of the first entry of ScenarioDirectoryList, or "" when the list is
        /// empty; ConvertToV1 stores only this single path, so later entries and every label are
        /// dropped in that format.
        /// </summary>
        public string ScenarioDirectory
        {
            get
            {
                if (ScenarioDirectoryList.Count > 0)
                {
                    return ScenarioDirectoryList.First().Path;
                }
                return "";
            }
        }
        /// <summary>
        /// The V1 conversion sets this to "", because it has no V1 value to copy.
        /// </summary>
        public string CustomComponentDirectory { get; set; }

        /// <summary>
        /// Null unless the file or the initRootData constructor supplies a value; that constructor
        /// sets 0.
        /// </summary>
        public int? ComponentTimeout { get; set; }
        public string ComponentModuleDirectory { get; set; }
        public string SettingsDirectory { get; set; }
        /// <summary>
        /// Set never reads this from the record, so it comes only from DefinedPath or a setter, yet
        /// both ConvertToV1 and ConvertToV2 write it out.
        /// </summary>
        public string ThirdPartyNoticesPath { get; set; }
        public string LicenseServer { get; set; }
        public string LicensePort { get; set; }
        public int? LicenseType { get; set; }
        /// <summary>
        /// Carried to and from V2 records only; neither ConvertToV1 nor the V1 conversion includes
        /// it.
        /// </summary>
        public string LicenseFile { get; set; }
        public string EnvironmentVariables { get; set; }
        public static string KeyCadInstallDir { get { return "CadInstallDir"; } }
        /// <summary>
        /// Fallback root for LogDirectory when LogRootDirectory is null or empty; it exists only in
        /// memory and is filled from DefinedPath, SetDefaultLogRootDirectory or
        /// OverwriteLogDirectoryParts.
        /// </summary>
        [JsonIgnore]
        private string _defaultLogRootDirectory = "";
        public void SetDefaultLogRootDirectory(string defaultLogRootDirectory)
        {
            _defaultLogRootDirectory = defaultLogRootDirectory;
        }
        /// <summary>
        /// Picks the root, then appends the subdirectory, treating null parts as empty. Example:
        /// LogRootDirectory empty, default root "Logs", subdirectory "App" gives
        /// Path.Combine("Logs", "App"); with LogRootDirectory set to "Custom" the default root is
        /// ignored. ConvertToV2 writes this computed value, but Set does not read it back.
        /// </summary>
        public string LogDirectory
        {
            get
            {
                var directory = string.IsNullOrEmpty(LogRootDirectory) ? _defaultLogRootDirectory : LogRootDirectory;
                return System.IO.Path.Combine(directory ?? "", _logSubDirectory ?? "");
            }
        }
        /// <summary>
        /// Subdirectory appended under whichever log root applies; there is no setter, so only the
        /// JSON constructor and OverwriteLogDirectoryParts change it.
        /// </summary>
        [JsonIgnore]
        private string _logSubDirectory = "";
        /// <summary>
        /// Copies both in-memory log parts from another instance, which lets an instance rebuilt
        /// from JSON regain them, since neither is part of the serialized record. LogRootDirectory
        /// is not copied by this method.
        /// </summary>
        public void OverwriteLogDirectoryParts(PreferenceSUData data)
        {
            _defaultLogRootDirectory = data._defaultLogRootDirectory;
            _logSubDirectory = data._logSubDirectory;
        }
        /// <summary>
        /// User-chosen log root; null or empty makes LogDirectory use the default root instead.
        /// </summary>
        public string LogRootDirectory { get; set; }
        public string DefinitionDirectory { get; set; }
        public int? LengthUnit { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// These dictionaries have no setter, so Set refills them in place with Clear and AddRange
        /// rather than replacing them.
        /// </summary>
        public Dictionary<string, string> CadIdToDefaultCadVersion { get; } = new Dictionary<string, string>();
        public Dictionary<string, bool> CadIdToIsOnMemoryMode { get; } = new Dictionary<string, bool>();
        public Dictionary<string, bool> CadIdToIsWriterOnMemoryMode { get; } = new Dictionary<string, bool>();
        public Dictionary<string, bool> CadIdToUseStandaloneAdapter { get; } = new Dictionary<string, bool>();
        /// <summary>
        /// Set appends to this list without clearing it; it is still empty when the JSON
        /// constructor, the only caller of Set, runs.
        /// </summary>
        public List<ScenarioInfo> ScenarioDirectoryList { get; set; } = new List<ScenarioInfo>();
        public bool? SavePreviousTranslationOption { get; set; } = true;
        /// <summary>
        /// Replaced only from inside the class; Set clears it and refills it with entries built by
        /// the V2-record constructor of CadConfiguration.
        /// </summary>
        public List<CadConfiguration> CadConfigurationList { get; private set; } = new List<CadConfiguration>();
        public List<AppInstallDirectory> InstallDirectory { get; } = new List<AppInstallDirectory>();
        public bool? EnableScenarioExecute { get; set; } = true;

        /// <summary>
        /// Builds an empty record; with initRootData true it also sets ComponentTimeout to 0 and
        /// LengthUnit to the MM index, otherwise both stay null, which makes Coefficient(quantity,
        /// isNegative) return null.
        /// </summary>
        public PreferenceSUData(bool initRootData = false)
        {
            if (initRootData)
            {
                ComponentTimeout = 0;
                LengthUnit = (int)LengthUnitDefinition.MM;
            }
        }
        /// <summary>
        /// Empty text, or JSON that reads as null, gives the defaults of an empty V2 record; text
        /// that is not JSON throws, and the callers reject that file. The DefinedPath values are
        /// set afterwards, so they override any paths stored in the file.
        /// </summary>
        public PreferenceSUData(string jsonText, DefinedPath initialData)
        {
            Set(DeserializeJson(jsonText) ?? new PreferenceSUDataBaseV2());
            // A null initialData leaves these paths and both log parts null; LogDirectory then
            // treats the log parts as empty.
            SettingsDirectory = initialData?.SettingDirectory;
            ThirdPartyNoticesPath = initialData?.ThirdPartyNoticesPath;
            DefinitionDirectory = initialData?.DefinitionDirectory;
            _defaultLogRootDirectory = initialData?.DefaultLogRootDirectory;
            _logSubDirectory = initialData?.LogSubDirectory;
        }

        /// <summary>
        /// A V1 document also deserializes into the V2 type, because Json.NET ignores unmatched
        /// members by default, so FormatVersion decides which reading is kept: a result with
        /// FormatVersion 2 returns at once, and anything else is read again as V1 and converted.
        /// Empty text returns null without parsing.
        /// </summary>
        private PreferenceSUDataBaseV2? DeserializeJson(string jsonText)
        {
            if (string.IsNullOrEmpty(jsonText))
            {
                return null;
            }

            var dataV2 = DeserializeJsonV2(jsonText);
            if (dataV2 != null && dataV2.FormatVersion == 2)
            {
                return dataV2;
            }

            var dataV1 = DeserializeJsonV1(jsonText);
            if (dataV1 != null)
            {
                return ConvertToV2(dataV1);
            }

            return null;
        }

        /// <summary>
        /// Serializes a fresh, indented V2 snapshot on every read.
        /// </summary>
        public string SerializeJson => JsonConvert.SerializeObject(ConvertToV2(), Formatting.Indented);

        private PreferenceSUDataBaseV1? DeserializeJsonV1(string jsonText)
        {
            return JsonConvert.DeserializeObject<PreferenceSUDataBaseV1>(jsonText);
        }

        private PreferenceSUDataBaseV2? DeserializeJsonV2(string jsonText)
        {

            return JsonConvert.DeserializeObject<PreferenceSUDataBaseV2>(jsonText);
        }

        /// <summary>
        /// Maps a V1 record to V2 with FormatVersion 2; CustomComponentDirectory becomes "", and
        /// fields not copied here, such as LicenseFile, ThirdPartyNoticesPath, LogRootDirectory,
        /// DefinitionDirectory, LengthUnit and Language, keep whatever defaults the V2 type gives
        /// them. A null record gives null.
        /// </summary>
        private PreferenceSUDataBaseV2? ConvertToV2(PreferenceSUDataBaseV1? data)
        {
            if (data == null)
            {
                return null;
            }

            // The V2 ScenarioInfo constructor takes label first and path second, the order the
            // nested ScenarioInfo.ConvertToV2 also uses, whereas the nested class's own
            // constructor takes path first; the single V1 ScenarioDirectory becomes one entry with
            // an empty label.
            return new PreferenceSUDataBaseV2
            {
                CadConfigurationList = data.CadConfigurationList.Select(ConvertCadConfigurationToV2).ToList(),
                CadIdToDefaultCadVersion = data.CadIdToDefaultCadVersion,
                CadIdToIsOnMemoryMode = data.CadIdToIsOnMemoryMode,
                CadIdToIsWriterOnMemoryMode = data.CadIdToIsWriterOnMemoryMode,
                CadIdToUseStandaloneAdapter = data.CadIdToUseStandaloneAdapter,
                ComponentModuleDirectory = data.ComponentModuleDirectory,
                ComponentTimeout = data.ComponentTimeout,
                EnableScenarioExecute = data.EnableScenarioExecute,
                EnvironmentVariables = data.EnvironmentVariables,
                FormatVersion = 2,
                InstallDirectory = data.InstallDirectory.Select(ConvertAppInstallDirectoryToV2).ToList(),
                LicensePort = data.LicensePort,
                LicenseServer = data.LicenseServer,
                LicenseType = data.LicenseType,
                SavePreviousTranslationOption = data.SavePreviousTranslationOption,
                ScenarioDirectoryList = new List<PreferenceSUDataBaseV2.ScenarioInfo>
                {
                    new PreferenceSUDataBaseV2.ScenarioInfo("", data.ScenarioDirectory)
                },
                SettingsDirectory = data.SettingsDirectory,
                WorkingDirectory = data.WorkingDirectory,
                CustomComponentDirectory = ""
            };
        }

        /// <summary>
        /// A null element of the V1 list maps to a null V2 element rather than being dropped.
        /// </summary>
        private PreferenceSUDataBaseV2.CadConfiguration? ConvertCadConfigurationToV2(PreferenceSUDataBaseV1.CadConfiguration? data)
        {
            if (data == null)
            {
                return null;
            }
            return new PreferenceSUDataBaseV2.CadConfiguration
            {
                CadId = data.CadId,
                ElVersion = data.ElVersion,
                IsEnabled = data.IsEnabled,
                ParameterDictionary = data.ParameterDictionary,
                ReaderAdapterType = data.ReaderAdapterType,
                WriterAdapterType = data.WriterAdapterType
            };
        }

        /// <summary>
        /// Same null rule as the CAD configuration mapping above.
        /// </summary>
        private PreferenceSUDataBaseV2.AppInstallDirectory? ConvertAppInstallDirectoryToV2(PreferenceSUDataBaseV1.AppInstallDirectory? data)
        {
            if (data == null)
            {
                return null;
            }
            return new PreferenceSUDataBaseV2.AppInstallDirectory(data.AppName, data.AppVersion, data.DirectoryPath);
        }

        /// <summary>
        /// Copies a V2 record into this instance: owned collections are cleared before refilling,
        /// and each CAD configuration, install directory and scenario entry is rebuilt as a
        /// nested-class instance. A null record leaves everything unchanged, and
        /// ThirdPartyNoticesPath and LogDirectory are never read from the record.
        /// </summary>
        private void Set(PreferenceSUDataBaseV2? data)
        {
            if (data == null)
            {
                return;
            }
            CadConfigurationList.Clear();
            CadIdToDefaultCadVersion.Clear();
            CadIdToIsOnMemoryMode.Clear();
            CadIdToIsWriterOnMemoryMode.Clear();
            CadIdToUseStandaloneAdapter.Clear();
            InstallDirectory.Clear();

            CadConfigurationList.AddRange(data.CadConfigurationList.Select(v => new CadConfiguration(v)));
            AddRange(CadIdToDefaultCadVersion, data.CadIdToDefaultCadVersion);
            AddRange(CadIdToIsOnMemoryMode, data.CadIdToIsOnMemoryMode);
            AddRange(CadIdToIsWriterOnMemoryMode, data.CadIdToIsWriterOnMemoryMode);
            AddRange(CadIdToUseStandaloneAdapter, data.CadIdToUseStandaloneAdapter);
            ComponentModuleDirectory = data.ComponentModuleDirectory;
            ComponentTimeout = data.ComponentTimeout;
            EnableScenarioExecute = data.EnableScenarioExecute;
            EnvironmentVariables = data.EnvironmentVariables;
            FormatVersion = data.FormatVersion;
            InstallDirectory.AddRange(data.InstallDirectory.Select(v => new AppInstallDirectory(v)));
            LicensePort = data.LicensePort;
            LicenseServer = data.LicenseServer;
            LicenseType = data.LicenseType;
            LicenseFile = data.LicenseFile;
            SavePreviousTranslationOption = data.SavePreviousTranslationOption;
            // A missing scenario list in the record is tolerated and leaves this list as it was.
            if (data.ScenarioDirectoryList != null)
            {
                ScenarioDirectoryList.AddRange(data.ScenarioDirectoryList.Select(v => new ScenarioInfo(v)));
            }

            SettingsDirectory = data.SettingsDirectory;
            WorkingDirectory = data.WorkingDirectory;
            CustomComponentDirectory = data.CustomComponentDirectory;
            LogRootDirectory = data.LogRootDirectory;
            DefinitionDirectory = data.DefinitionDirectory;
            LengthUnit = data.LengthUnit;
            Language = data.Language;
        }

        /// <summary>
        /// Builds the older record shape: only the first scenario path survives, as
        /// ScenarioDirectory, and LicenseFile, CustomComponentDirectory, the log and definition
        /// paths, LengthUnit and Language are not carried over. The dictionaries are assigned as
        /// they stand, with no new dictionary built here.
        /// </summary>
        public PreferenceSUDataBaseV1 ConvertToV1() => new PreferenceSUDataBaseV1
        {
            CadConfigurationList = CadConfigurationList.Select(v => v.ConvertToV1).ToList(),
            CadIdToDefaultCadVersion = CadIdToDefaultCadVersion,
            CadIdToIsOnMemoryMode = CadIdToIsOnMemoryMode,
            CadIdToIsWriterOnMemoryMode = CadIdToIsWriterOnMemoryMode,
            CadIdToUseStandaloneAdapter = CadIdToUseStandaloneAdapter,
            ComponentModuleDirectory = ComponentModuleDirectory,
            ComponentTimeout = ComponentTimeout,
            EnableScenarioExecute = EnableScenarioExecute,
            EnvironmentVariables = EnvironmentVariables,
            InstallDirectory = InstallDirectory.Select(v => v.ConvertToV1).ToList(),
            LicensePort = LicensePort,
            LicenseServer = LicenseServer,
            LicenseType = LicenseType,
            SavePreviousTranslationOption = SavePreviousTranslationOption,
            ScenarioDirectory = ScenarioDirectory,
            SettingsDirectory = SettingsDirectory,
            ThirdPartyNoticesPath = ThirdPartyNoticesPath,
            WorkingDirectory = WorkingDirectory
        };

        /// <summary>
        /// Writes every persisted value, with FormatVersion forced to 2 and LogDirectory written as
        /// the computed combination rather than the stored root. Each call builds new lists through
        /// the nested ConvertToV2 properties.
        /// </summary>
        public PreferenceSUDataBaseV2 ConvertToV2() => new PreferenceSUDataBaseV2
        {
            CadConfigurationList = CadConfigurationList.Select(v => v.ConvertToV2).ToList(),
            CadIdToDefaultCadVersion = CadIdToDefaultCadVersion,
            CadIdToIsOnMemoryMode = CadIdToIsOnMemoryMode,
            CadIdToIsWriterOnMemoryMode = CadIdToIsWriterOnMemoryMode,
            CadIdToUseStandaloneAdapter = CadIdToUseStandaloneAdapter,
            ComponentModuleDirectory = ComponentModuleDirectory,
            ComponentTimeout = ComponentTimeout,
            EnableScenarioExecute = EnableScenarioExecute,
            EnvironmentVariables = EnvironmentVariables,
            FormatVersion = 2,
            InstallDirectory = InstallDirectory.Select(v => v.ConvertToV2).ToList(),
            LicensePort = LicensePort,
            LicenseServer = LicenseServer,
            LicenseType = LicenseType,
            LicenseFile = LicenseFile,
            SavePreviousTranslationOption = SavePreviousTranslationOption,
            ScenarioDirectoryList = ScenarioDirectoryList.Select(v => v.ConvertToV2).ToList(),
            SettingsDirectory = SettingsDirectory,
            ThirdPartyNoticesPath = ThirdPartyNoticesPath,
            WorkingDirectory = WorkingDirectory,
            CustomComponentDirectory = CustomComponentDirectory,
            LogDirectory = LogDirectory,
            LogRootDirectory = LogRootDirectory,
            DefinitionDirectory = DefinitionDirectory,
            LengthUnit = LengthUnit,
            Language = Language
        };

        /// <summary>
        /// Adds pair by pair through ICollection&lt;KeyValuePair&gt;.Add, which throws
        /// ArgumentException on a key already present; Set clears each target first so a reload
        /// does not collide with earlier entries.
        /// </summary>
        private static void AddRange<TKey, TValue>(IDictionary<TKey, TValue> source, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            foreach (var pair in pairs)
            {
                source.Add(pair);
            }
        }

        /// <summary>
        /// Returns the AppVersion of the first install entry named "Components" whose DirectoryPath
        /// matches path under PreferenceSUDataExtensions.CompareFilePath, or null when no entry
        /// matches.
        /// </summary>
        public string? ComponentModuleVersion(string path)
        {
            var item = InstallDirectory.Find(item => item.AppName == "Components" && SettingUtilImpl.Model.PreferenceSUDataExtensions.CompareFilePath.Equals(item.DirectoryPath, path));
            if (item == null)
            {
                return null;
            }
            return item.AppVersion;
        }

        /// <summary>
        /// Millimetres per unit, matched by enum index: MM is 1.0 and Inch 25.4. The array is
        /// public and static, so every instance shares it.
        /// </summary>
        public static LengthUnitInfo[] LengthUnits = new LengthUnitInfo[]
        {
            new(LengthUnitDefinition.MM, 1.0),
            new(LengthUnitDefinition.Inch, 25.4),
        };
        /// <summary>
        /// LengthUnit.ToString() gives the index as text, for example "1" for Inch, which the
        /// overload below parses back.
        /// </summary>
        public string? Coefficient(string quantity, string isNegative)
        {
            if (!LengthUnit.HasValue)
            {
                return null;
            }
            return Coefficient(quantity, isNegative, LengthUnit.ToString());
        }
        /// <summary>
        /// Returns the factor as text for the named quantity, formatted in the current culture.
        /// Example with index 1: Length gives 25.4, Area 25.4 squared (about 645.16), Volume 25.4
        /// cubed (about 16387.06). Text that is not an integer returns null, and an integer with no
        /// LengthUnits entry falls back to 1.0. Unknown quantities give the literal "1.0", while
        /// MM's Length gives 1.0.ToString(), which is "1".
        /// </summary>
        public string? Coefficient(string quantity, string isNegative, string lengthUnitString)
        {
            if (!int.TryParse(lengthUnitString, out int lengthUnit))
            {
                return null;
            }
            var lengthCoeff = LengthUnits.FirstOrDefault(item => item.Index == lengthUnit)?.Coefficient ?? 1.0;
            switch (quantity)
            {
                case "Length":
                    return lengthCoeff.ToString();
                case "Area":
                    return Math.Pow(lengthCoeff, 2).ToString();
                case "Volume":
                    return Math.Pow(lengthCoeff, 3).ToString();
                // A negative value, signalled by isNegative parsing as true, gets "1.0" instead of
                // the unit factor; text that is not a boolean counts as false.
                case "Length (No quantity if value is negative)":
                    if (bool.TryParse(isNegative, out bool _isNegative) && _isNegative == true)
                    {
                        return "1.0";
                    }
                    return lengthCoeff.ToString();
                default:
                    return "1.0";
            }
        }
        /// <summary>
        /// Editable CAD entry; IsEnabled starts true and ParameterDictionary starts as an empty
        /// dictionary.
        /// </summary>
        public class CadConfiguration
        {
            public string? CadId { get; set; }
            public string? ElVersion { get; set; }
            public int WriterAdapterType { get; set; }
            public int ReaderAdapterType { get; set; }
            public Dictionary<string, string> ParameterDictionary { get; set; } = new Dictionary<string, string>();
            public bool IsEnabled { get; set; } = true;
            public CadConfiguration()
            {
            }

            /// <summary>
            /// ParameterDictionary becomes a new dictionary holding the same pairs, so later edits
            /// to the copy's parameters do not reach the source.
            /// </summary>
            public CadConfiguration(CadConfiguration config)
            {
                ElVersion = config.ElVersion;
                CadId = config.CadId;
                IsEnabled = config.IsEnabled;
                ReaderAdapterType = config.ReaderAdapterType;
                WriterAdapterType = config.WriterAdapterType;
                ParameterDictionary = new Dictionary<string, string>(config.ParameterDictionary);
            }

            /// <summary>
            /// Unlike the copy constructor, this takes the record's ParameterDictionary as
            /// returned, without building a new dictionary.
            /// </summary>
            public CadConfiguration(PreferenceSUDataBaseV2.CadConfiguration cadConfiguration)
            {
                CadId = cadConfiguration.CadId;
                ElVersion = cadConfiguration.ElVersion;
                WriterAdapterType = cadConfiguration.WriterAdapterType;
                ReaderAdapterType = cadConfiguration.ReaderAdapterType;
                ParameterDictionary = cadConfiguration.ParameterDictionary;
                IsEnabled = cadConfiguration.IsEnabled;
            }

            /// <summary>
            /// Each read builds a new record; ParameterDictionary is passed without building a new
            /// dictionary, and ConvertToV2 below does the same.
            /// </summary>
            public PreferenceSUDataBaseV1.CadConfiguration ConvertToV1 => new PreferenceSUDataBaseV1.CadConfiguration
            {
                CadId = CadId,
                ElVersion = ElVersion,
                IsEnabled = IsEnabled,
                ParameterDictionary = ParameterDictionary,
                ReaderAdapterType = ReaderAdapterType,
                WriterAdapterType = WriterAdapterType
            };

            public PreferenceSUDataBaseV2.CadConfiguration ConvertToV2 => new PreferenceSUDataBaseV2.CadConfiguration
            {
                CadId = CadId,
                ElVersion = ElVersion,
                IsEnabled = IsEnabled,
                ParameterDictionary = ParameterDictionary,
                ReaderAdapterType = ReaderAdapterType,
                WriterAdapterType = WriterAdapterType
            };
        }

        /// <summary>
        /// Install entry that ComponentModuleVersion matches on AppName and DirectoryPath;
        /// ConvertToV1 and ConvertToV2 build a new record on each read.
        /// </summary>
        public class AppInstallDirectory
        {
            public string AppName { get; set; }
            public string AppVersion { get; set; }
            public string DirectoryPath { get; set; }
            public AppInstallDirectory()
            {
            }
            public AppInstallDirectory(PreferenceSUDataBaseV2.AppInstallDirectory appInstallDirectory)
            {
                AppName = appInstallDirectory.AppName;
                AppVersion = appInstallDirectory.AppVersion;
                DirectoryPath = appInstallDirectory.DirectoryPath;
            }

            public PreferenceSUDataBaseV1.AppInstallDirectory ConvertToV1 => new PreferenceSUDataBaseV1.AppInstallDirectory(AppName, AppVersion, DirectoryPath);

            public PreferenceSUDataBaseV2.AppInstallDirectory ConvertToV2 => new PreferenceSUDataBaseV2.AppInstallDirectory(AppName, AppVersion, DirectoryPath);
        }

        /// <summary>
        /// There is no parameterless constructor, so instances come either from a V2 record or from
        /// a path with an optional label.
        /// </summary>
        public class ScenarioInfo
        {
            public string Label { get; set; }
            public string Path { get; set; }

            public ScenarioInfo(PreferenceSUDataBaseV2.ScenarioInfo scenario)
            {
                Label = scenario.Label;
                Path = scenario.Path;
            }

            /// <summary>
            /// A null label becomes "", so Label is never null when built through this constructor.
            /// </summary>
            public ScenarioInfo(string path, string label = null)
            {
                Label = label ?? "";
                Path = path;
            }

            public PreferenceSUDataBaseV2.ScenarioInfo ConvertToV2 => new PreferenceSUDataBaseV2.ScenarioInfo(Label, Path);
        }

        /// <summary>
        /// Caller-supplied paths: SettingDirectory feeds SettingsDirectory, and
        /// DefaultLogRootDirectory and LogSubDirectory go to the two in-memory log parts rather
        /// than to any serialized property.
        /// </summary>
        public class DefinedPath
        {
            public string SettingDirectory { get; set; }
            public string ThirdPartyNoticesPath { get; set; }
            public string DefinitionDirectory { get; set; }
            public string DefaultLogRootDirectory { get; set; }
            public string LogSubDirectory { get; set; }

            public DefinedPath()
            {
            }
        }
        /// <summary>
        /// Member order sets the number stored in LengthUnit: MM is 0 and Inch is 1, matching the
        /// Index values in LengthUnits.
        /// </summary>
        public enum LengthUnitDefinition
        {
            MM,
            Inch
        }

        /// <summary>
        /// Index is the enum's numeric value and Label its name in lower case, for example "inch"
        /// for Inch.
        /// </summary>
        public class LengthUnitInfo
        {
            public LengthUnitInfo(LengthUnitDefinition e, double coefficient)
            {
                Index = (int)e;
                Label = e.ToString().ToLower();
                Coefficient = coefficient;
            }
            public int Index
            {
                get;
                set;
            }
            public string Label { get; }
            public double Coefficient { get; }
        }
    }
}
