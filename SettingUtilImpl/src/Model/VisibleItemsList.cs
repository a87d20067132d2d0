/*
 * Answers per-app questions about which settings items to show, using a JSON file read once from
 * the SettingUtil directory. VisibleItemsListAccessor lazily loads the file into a
 * VisibleItemsList, whose entries are VisibleItems holding boolean flags and string-array lists
 * keyed by the names defined as constants. VisibleItemsListImpl and VisibleItemsObject give the
 * JSON shape: a top-level VisibleItemsList array of objects, each with an AppName and an Items
 * map, converted to and from VisibleItems. A missing app, key or file falls back to showing
 * everything and reporting no keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SettingUtilImpl.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace SettingUtilImpl.Model
{
    internal class VisibleItemsList
    {
        /// <summary>
        /// Starts empty; the JSON constructor replaces it with the deserialized list.
        /// </summary>
        public List<VisibleItems> Value { get; } = new List<VisibleItems>();

        public VisibleItemsList() { }
        public VisibleItemsList(string jsonText)
        {
            Value = VisibleItemsListImpl.DeserializeJson(jsonText);
        }
        public string GetSerializeJson()
        {
            return VisibleItemsListImpl.GetSerializeJson(Value);
        }


        public bool IsVisible(string appName, string keyName)
        {
            // Only the first entry with a matching AppName is consulted, and an app with no entry
            // counts as visible.
            return Value.Find(items => items.AppName == appName)?.IsVisible(keyName) ?? true;
        }
        public bool ContainsKey(string appName, string keyName)
        {
            // Unlike IsVisible, an unknown app reports false here.
            return Value.Find(items => items.AppName == appName)?.ContainsKey(keyName) ?? false;
        }
        public bool ContainsCadId(string appName, string keyName, string cadId)
        {
            return Value.Find(items => items.AppName == appName)?.ContainsCadId(keyName, cadId) ?? false;
        }
    }


    internal class VisibleItems
    {
        public const string keyLicense = "license_visibility";
        public const string keyLicenseServerPort = "license_serverport_visibility";
        public const string keyLicenseFile = "license_file_visibility";
        public const string keyWorkingDir = "working_dir_visibility";
        public const string keyScenarioDir = "scenario_dir_visibility";
        public const string keyOptimizer = "optimizer_visibility";
        public const string keyAboutMenu = "about_menu_visibility";
        public const string keyApplicationName = "application_name_visibility";
        public const string keySeriesName = "series_name_visibility";
        public const string keyVersionList = "version_list_visibility";
        public const string keyUseAsfalisFeature = "use_asfalis_feature_visibility";
        public const string keyReaderEnabledCadIdList = "reader_enabled_cad_id_list";
        public const string keyLanguage = "language_visibility";
        public const string keyLogRootDir = "log_root_dir_visibility";
        public const string keyLengthUnit = "length_unit_visibility";

        public string AppName { get; set; }

        public Dictionary<string, bool> BoolItems = new Dictionary<string, bool>();
        public Dictionary<string, string[]> StringsItems = new Dictionary<string, string[]>();


        public bool IsVisible(string keyName)
        {
            // Only an explicit false hides an item: a key missing from BoolItems counts as
            // visible.
            return !BoolItems.TryGetValue(keyName, out bool value) || value;
        }
        public bool ContainsCadId(string keyName, string cadId)
        {
            if (StringsItems.TryGetValue(keyName, out string[] items))
            {
                // Matching uses default string equality, so case must match exactly; a null array
                // counts as not containing the id.
                return items?.Contains(cadId) ?? false;
            }
            return false;
        }
        /// <summary>
        /// A key counts as present if it is a boolean flag of either value, or a string list with
        /// at least one element; an empty or null list does not count.
        /// </summary>
        public bool ContainsKey(string keyName)
        {
            if (!BoolItems.TryGetValue(keyName, out _))
            {
                if (StringsItems.TryGetValue(keyName, out string[] items))
                {
                    return items?.Count() > 0;
                }
                return false;
            }
            return true;
        }
    }



    internal class VisibleItemsListImpl
    {
        /// <summary>
        /// This name is the top-level key in the file; the attribute also lets Json.NET set the
        /// private setter during deserialization.
        /// </summary>
        [JsonProperty("VisibleItemsList")]
        public List<VisibleItemsObject> Value { get; private set; } = new List<VisibleItemsObject>();

        public static List<VisibleItems> DeserializeJson(string jsonText)
        {
            var itemsList = JsonConvert.DeserializeObject<VisibleItemsListImpl>(jsonText);
            // JSON text that deserializes to nothing yields null instead of an empty list.
            return itemsList?.Value.ConvertAll(item => item.ConvertToVisibleItems());
        }

        public static string GetSerializeJson(List<VisibleItems> itemsList)
        {
            var obj = new VisibleItemsListImpl();
            obj.Value = itemsList?.ConvertAll(item => new VisibleItemsObject(item));
            return obj.GetSerializeObject();
        }
        private string GetSerializeObject()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }



    internal class VisibleItemsObject
    {
        public string AppName { get; set; }

        public Dictionary<string, object> Items = new Dictionary<string, object>();


        public VisibleItemsObject(VisibleItems visibleItems = null)
        {
            AppName = visibleItems?.AppName;
            // Bool and string-array items are merged into one map for serialization; ToDictionary
            // throws if the same key appears in both.
            Items = visibleItems == null ? null
                : visibleItems.BoolItems.ToList().ConvertAll(item => new KeyValuePair<string, object>(item.Key, item.Value)).
                Concat(visibleItems?.StringsItems.ToList().ConvertAll(item => new KeyValuePair<string, object>(item.Key, item.Value))).
                ToDictionary(item => item.Key, item => item.Value);
        }


        public VisibleItems ConvertToVisibleItems()
        {
            var visibleItems = new VisibleItems() { AppName = AppName };
            // JSON booleans arrive as bool and arrays as JArray; any other kind of value is
            // dropped, and array elements become strings through ToString.
            foreach (var item in Items)
            {
                try
                {
                    if (item.Value is bool boolValue)
                    {
                        visibleItems.BoolItems.Add(item.Key, boolValue);
                    }
                    else if (item.Value is JArray arrayValue)
                    {
                        visibleItems.StringsItems.Add(item.Key, Array.ConvertAll(arrayValue.ToArray(), obj => obj.ToString()));
                    }
                }
                catch { }
            }
            return visibleItems;
        }
    }


    internal class VisibleItemsListAccessor
    {
        private VisibleItemsList _itemsList;
        private ISpecialDirectory SpecialDirectory { get; set; }
        private IFileSystemAccessor FileAccessor { get; set; }

        /// <summary>
        /// Relative path, joined to SpecialDirectory.SettingUtilDirectory on first access.
        /// </summary>
        private readonly string fileName = @"config\visibleitems.json";


        public VisibleItemsListAccessor(ISpecialDirectory specialDirectory, IFileSystemAccessor fileAccessor)
        {
            SpecialDirectory = specialDirectory;
            FileAccessor = fileAccessor;
        }

        /// <summary>
        /// Loaded at most once: after the first access the cached list is returned even if the file
        /// changes later.
        /// </summary>
        private VisibleItemsList ItemsList
        {
            get
            {
                if (_itemsList == null)
                {
                    try
                    {
                        var readFilePath = Path.Combine(SpecialDirectory.SettingUtilDirectory, fileName);
                        var jsonText = FileAccessor.ReadAllText(readFilePath);
                        if (!string.IsNullOrEmpty(jsonText))
                        {
                            _itemsList = new VisibleItemsList(jsonText);
                        }
                    }
                    catch { }
                    finally
                    {
                        // After a missing, empty or unparsable file an empty list is cached
                        // instead, so every item reads as visible and no key or CAD id is found.
                        if (_itemsList == null)
                        {
                            _itemsList = new VisibleItemsList();
                        }
                    }
                }

                return _itemsList;
            }
        }

        public bool IsVisible(string appName, string keyName)
        {
            return ItemsList.IsVisible(appName, keyName);
        }
        public bool ContainsKey(string appName, string keyName)
        {
            return ItemsList.ContainsKey(appName, keyName);
        }
        public bool ContainsCadId(string appName, string keyName, string cadId)
        {
            return ItemsList.ContainsCadId(appName, keyName, cadId);
        }
    }

}
