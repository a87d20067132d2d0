/*
 * Supplies the list of known application versions and works out which of them are installed.
 * VersionList is the JSON shape of that list, read from config\versionlist.json under the settings
 * utility directory. VersionListAccessor loads it once, falls back to a single default entry when
 * nothing can be read, and compares each entry's Registry value with subkey names found under a
 * local-machine registry key. Lookups are cached on first use, so later changes to the file or
 * registry go unseen by the same accessor.
 */
using SettingUtilImpl.Constant;
using SettingUtilImpl.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SettingUtilImpl.Model
{
    class VersionList
    {
        /// <summary>
        /// Serialized under the name "VersionList"; with no setter, Json.NET fills this existing
        /// list in place when reading.
        /// </summary>
        [JsonProperty("VersionList")]
        public List<AppVersion> Value { get;} = new List<AppVersion>();
        public VersionList()
        {
        }
        /// <summary>
        /// JSON that reads as null leaves Value empty; invalid JSON throws to the caller, where
        /// Versions catches it.
        /// </summary>
        public VersionList(string jsonText)
        {
            var data = DeserializeJson(jsonText);
            if(data == null) { return; }
            Value.AddRange(data.Value);
        }

        public string GetSerializeJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        private VersionList? DeserializeJson(string jsonText)
        {
            return JsonConvert.DeserializeObject<VersionList>(jsonText);
        }
    }
    class VersionListAccessor
    {
        private AppVersion[]? _versions;
        private AppVersion[]? _installedVersions;

        private string[]? _regVersions;
        private ISpecialDirectory SpecialDirectory { get; set; }
        private IFileSystemAccessor FileAccessor { get; set; }
        private IRegistryAccessor RegistryAccessor { get; set; }
        private readonly string _defaultVersion = "EX9.1";
        private string RegistryKeyPath { get; set; } = string.Empty;

        public VersionListAccessor(ISpecialDirectory specialDirectory, IFileSystemAccessor fileAccessor, IRegistryAccessor registryAccessor, string registryKeyPath)
        {
            this.SpecialDirectory = specialDirectory;
            this.FileAccessor = fileAccessor;
            this.RegistryAccessor = registryAccessor;
            this.RegistryKeyPath = registryKeyPath;
        }

        readonly string versionListFile = "config\\versionlist.json";

        /// <summary>
        /// Loaded on first read; a missing or unreadable file, empty text or a parse error all end
        /// in the finally block, which supplies one entry whose Version, File and Registry are all
        /// _defaultVersion. A file that parses to an empty list yields an empty array, since the
        /// fallback applies only while _versions is null.
        /// </summary>
        public AppVersion[] Versions
        {
            get
            {
                if (_versions == null)
                {
                    try
                    {
                        string path = Path.Combine(this.SpecialDirectory.SettingUtilDirectory, this.versionListFile);
                        string text = this.FileAccessor.ReadAllText(path);
                        if (!string.IsNullOrEmpty(text))
                        {
                            var versionList = new VersionList(text);
                            this._versions = versionList.Value.ToArray();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (_versions==null)
                        {
                            this._versions = new AppVersion[]
                                {
                                    new AppVersion()
                                    {
                                        Version = this._defaultVersion,
                                        File = this._defaultVersion,
                                        Registry = this._defaultVersion,
                                    }
                                };
                        }
                    }
                }
                return this._versions;
            }
        }

        /// <summary>
        /// Keeps, in file order, the entries of Versions whose Registry name appears among the
        /// registry subkeys, then appends the last entry of Versions unless it is already last.
        /// Example: Versions A, B, C with only A registered gives A, C; with nothing registered it
        /// gives C alone.
        /// </summary>
        public AppVersion[] InstalledVersions
        {
            get
            {
                if (this._installedVersions == null)
                {
                    var validVersions = GetValidVersions(Versions, RegVersions)?.ToList() ?? new List<AppVersion>();
                    if (validVersions?.LastOrDefault()?.Version != Versions.Last().Version)
                    {
                        validVersions.Add(this.Versions.Last());
                    }
                    this._installedVersions = validVersions.ToArray();
                }
                return this._installedVersions;
            }
        }

        /// <summary>
        /// A null regVersions matches nothing, because the comparison with true fails, so the
        /// result is empty.
        /// </summary>
        private IEnumerable<AppVersion> GetValidVersions(IEnumerable<AppVersion> versions, IEnumerable<string> regVersions)
        {
            var result = versions?.Where(v => regVersions?.Contains(v.Registry) == true);
            if (result == null)
            {
                result = new AppVersion[] { };
            }
            return result;
        }

        /// <summary>
        /// Walks the key tree depth first and returns the bare names of subkeys at every depth, not
        /// their paths, so a name found under two parents appears once. Example: subkeys A and B,
        /// with A1 under A, give A, B and A1. Any exception yields null.
        /// </summary>
        private string?[]? CollectSubKeyNamesInRegistry(string regKeyPath)
        {
            try
            {
                var names = this.RegistryAccessor.GetLocalMachineKeyNames(regKeyPath);
                if (names == null)
                {
                    return null;
                }
                var collection = names.ToHashSet() ?? new HashSet<string?>();
                foreach (var name in names)
                {
                    collection.UnionWith(CollectSubKeyNamesInRegistry(Path.Combine(regKeyPath, name)));
                }
                return collection.ToArray();
            }
            catch
            { 
            }
            return null;
        }

        /// <summary>
        /// A null result is not stored, so the registry is queried again on the next read.
        /// </summary>
        private string?[]? RegVersions
        {
            get
            {
                if (this._regVersions == null)
                {
                    this._regVersions = this.CollectSubKeyNamesInRegistry(RegistryKeyPath);
                }
                return this._regVersions;
            }
        }

        /// <summary>
        /// InstalledVersions always ends with an entry whose Version equals that of the last entry
        /// of Versions, so that entry is what this returns.
        /// </summary>
        public AppVersion LatestVersion
        {
            get
            {
                if (!InstalledVersions.Any())
                {
                    return Versions.Last();
                }
                return InstalledVersions.Last();
            }
        }

        /// <summary>
        /// Returns the first listed entry with this Version; an unknown value gets a new entry, not
        /// added to Versions, with Version, File and Registry all set to the argument, or "" for
        /// null.
        /// </summary>
        public AppVersion Version(string? appVersion)
        {
            var result = Versions.FirstOrDefault(v => v.Version == appVersion);
            if (result == null)
            {
                result = new AppVersion();
                result.Version = appVersion ?? string.Empty;
                result.File = appVersion ?? string.Empty;
                result.Registry = appVersion ?? string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Works like Version, but matches on the Registry name instead.
        /// </summary>
        public AppVersion VersionFromRegistry(string? regVersion)
        {
            var result = Versions.FirstOrDefault(v => v.Registry == regVersion);
            if (result == null)
            {
                result = new AppVersion();
                result.Version = regVersion ?? string.Empty;
                result.File = regVersion ?? string.Empty;
                result.Registry = regVersion ?? string.Empty;
            }
            return result;
        }
    }
}
