using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace SettingUtilImpl.Model.Asfalis
{
    /// <summary>
    /// The definition model read from &lt;definition directory&gt;\AsfalisConfigSetting.xml: the CADs
    /// and services the suite knows, and the configuration entries of each.
    /// </summary>
    public class AsfalisConfigSetting
    {
        /// <summary>
        /// Looked up directly under the definition directory; see AsfalisConfigSettingXmlPath.
        /// </summary>
        public const string FileName = "AsfalisConfigSetting.xml";

        [XmlRoot("ConfigSetting")]
        public class ConfigSetting
        {
            /// <summary>
            /// The initializers mean an absent element leaves an empty list, never null.
            /// </summary>
            [XmlElement("CadInfoList")]
            public CadInfoList CadInfoList { get; set; } = new CadInfoList();

            [XmlElement("ServiceList")]
            public ServiceList ServiceList { get; set; } = new ServiceList();

            /// <summary>
            /// Not part of the file. Deserialize sets it after reading, also when reading failed.
            /// </summary>
            [XmlIgnore]
            public string DefinitionDirectory { get; private set; }

            /// <summary>
            /// With a null directory this is the bare file name, which resolves against the current
            /// directory.
            /// </summary>
            [XmlIgnore]
            public string AsfalisConfigSettingXmlPath => Path.Combine(DefinitionDirectory ?? "", FileName);

            /// <summary>
            /// The two-letter language of the user interface, "en" when the culture has none.
            /// </summary>
            [XmlIgnore]
            public string ApplicationLang { get; private set; } = "en";

            /// <summary>
            /// Never null: a missing or unreadable file gives an empty setting.
            /// </summary>
            public static ConfigSetting Deserialize(string definitionDirectory)
            {
                // This stays the result when the directory is null or empty or the file is absent.
                var setting = new ConfigSetting();
                try
                {
                    // Null becomes "" because Path.Combine throws on a null part.
                    var path = Path.Combine(definitionDirectory ?? "", FileName);
                    if (!string.IsNullOrEmpty(definitionDirectory) && File.Exists(path))
                    {
                        using (var reader = new StreamReader(path))
                        {
                            setting = (ConfigSetting)new XmlSerializer(typeof(ConfigSetting)).Deserialize(reader);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // Any read or parse error, including a bad bool attribute, discards what was
                    // read and yields an empty setting.
                    setting = new ConfigSetting();
                }

                setting.DefinitionDirectory = definitionDirectory;
                var lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                // "iv" is the two-letter name of the invariant culture, which is no real language,
                // so it maps to English too.
                setting.ApplicationLang = string.IsNullOrEmpty(lang) || lang == "iv" ? "en" : lang;
                return setting;
            }

            /// <summary>
            /// The CAD id of the definition with this id; null when there is none.
            /// </summary>
            public string FindCadIdByCadInfoId(string cadInfoId)
            {
                // Ids compare ordinally and case-sensitively. With duplicate ids the first
                // definition wins.
                return CadInfoList.Items.FirstOrDefault(cadInfo => cadInfo.Id == cadInfoId)?.CadId;
            }
        }

        /// <summary>A text in one language.</summary>
        public class LocalizedText
        {
            [XmlAttribute("lang")]
            public string Lang { get; set; }

            [XmlText]
            public string Text { get; set; }

            /// <summary>The text in the language, else in English, else the first; fallback when none.</summary>
            internal static string Find(List<LocalizedText> texts, string lang, string fallback)
            {
                // Matching is exact and case-sensitive, so "EN" is not English. An entry that is
                // found but has null Text gives the fallback without trying the next language.
                return (texts.FirstOrDefault(text => text.Lang == lang) ?? texts.FirstOrDefault(text => text.Lang == "en") ?? texts.FirstOrDefault())?.Text ?? fallback;
            }
        }

        public class CadInfoList
        {
            [XmlElement("CadInfo")]
            public ObservableCollection<CadInfo> Items { get; set; } = new ObservableCollection<CadInfo>();
        }

        public class CadInfo
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("cadId")]
            public string CadId { get; set; }

            /// <summary>"1" when the CAD supports on-memory mode.</summary>
            [XmlAttribute("isOnMemoryModeSupported")]
            public string IsOnMemoryModeSupported { get; set; }

            [XmlAttribute("isWriterOnMemoryModeSupported")]
            public string IsWriterOnMemoryModeSupported { get; set; }

            [XmlElement("Label")]
            public List<LocalizedText> Labels { get; set; } = new List<LocalizedText>();

            /// <summary>May be absent.</summary>
            [XmlElement("CadVersionList")]
            public CadVersionList CadVersionList { get; set; }

            [XmlElement("ConfigList")]
            public ConfigList ConfigList { get; set; } = new ConfigList();

            /// <summary>
            /// Falls back to the id, and to "" when the id is null too.
            /// </summary>
            public string GetLabel(string lang) => LocalizedText.Find(Labels, lang, Id ?? "");
        }

        public class CadVersionList
        {
            [XmlElement("CadVersion")]
            public ObservableCollection<CadVersion> Items { get; set; } = new ObservableCollection<CadVersion>();
        }

        public class CadVersion
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            [XmlAttribute("label")]
            public string Label { get; set; }

            /// <summary>The key the CAD's installation is looked up by; the id when empty.</summary>
            [XmlAttribute("installationKey")]
            public string InstallationKey { get; set; }
        }

        public class ServiceList
        {
            [XmlElement("Service")]
            public ObservableCollection<Service> Items { get; set; } = new ObservableCollection<Service>();
        }

        public class Service
        {
            [XmlAttribute("id")]
            public string Id { get; set; }

            /// <summary>Empty for a standalone optimizer.</summary>
            [XmlAttribute("cadId")]
            public string CadId { get; set; }

            [XmlAttribute("isWriter")]
            public string IsWriterText { get; set; }

            /// <summary>null when the service works in both directions.</summary>
            [XmlIgnore]
            public bool? IsWriter => IsWriterText == null ? (bool?)null : IsWriterText == "1" || IsWriterText == "true";

            [XmlAttribute("parameterSection")]
            public string ParameterSection { get; set; }

            [XmlAttribute("defaultAdapterType")]
            public string DefaultAdapterType { get; set; }

            [XmlElement("Label")]
            public List<LocalizedText> Labels { get; set; } = new List<LocalizedText>();

            [XmlElement("ConditionList")]
            public ConditionList ConditionList { get; set; } = new ConditionList();

            [XmlElement("ConfigList")]
            public ConfigList ConfigList { get; set; } = new ConfigList();

            [XmlElement("InternalServiceList")]
            public InternalServiceList InternalServiceList { get; set; } = new InternalServiceList();

            public string GetLabel(string lang) => LocalizedText.Find(Labels, lang, Id ?? "");
        }

        public class ConditionList
        {
            [XmlElement("Condition")]
            public ObservableCollection<Condition> Items { get; set; } = new ObservableCollection<Condition>();
        }

        /// <summary>A CAD version and the component that serves it.</summary>
        public class Condition
        {
            [XmlAttribute("cadVersion")]
            public string CadVersion { get; set; }

            /// <summary>Relative to the component module directory.</summary>
            [XmlAttribute("componentPath")]
            public string ComponentPath { get; set; } = "";
        }

        /// <summary>The services a service runs inside itself.</summary>
        public class InternalServiceList
        {
            [XmlElement("ServiceId")]
            public ObservableCollection<string> Items { get; set; } = new ObservableCollection<string>();
        }

        public class ConfigList
        {
            [XmlElement("Config")]
            public ObservableCollection<Config> Items { get; set; } = new ObservableCollection<Config>();
        }

        /// <summary>One configuration entry of a CAD or service.</summary>
        public class Config
        {
            [XmlAttribute("key")]
            public string Key { get; set; }

            /// <summary>"directory", "file" or another text.</summary>
            [XmlAttribute("type")]
            public string Type { get; set; }

            /// <summary>null for both directions, else "writer" or "reader".</summary>
            [XmlAttribute("target")]
            public string Target { get; set; }

            /// <summary>
            /// Read as xs:boolean, so only "true", "false", "1" and "0" are accepted. Other text
            /// fails the whole file.
            /// </summary>
            [XmlAttribute("isBasic")]
            public bool IsBasic { get; set; }

            [XmlAttribute("isParameter")]
            public bool IsParameter { get; set; }

            [XmlElement("Description")]
            public List<LocalizedText> Descriptions { get; set; } = new List<LocalizedText>();

            /// <summary>
            /// There is no id fallback: an entry without descriptions shows "".
            /// </summary>
            public string GetDescription(string lang) => LocalizedText.Find(Descriptions, lang, "");
        }

        /// <summary>A translation parameter (also the element of the ngx_option files).</summary>
        public class Param
        {
            [XmlAttribute("key")]
            public string Key { get; set; }

            [XmlAttribute("type")]
            public string Type { get; set; }

            [XmlAttribute("default")]
            public string Default { get; set; }

            [XmlAttribute("desc")]
            public string Desc { get; set; }

            [XmlAttribute("displayName")]
            public string DisplayName { get; set; }

            [XmlAttribute("inputType")]
            public string InputType { get; set; }

            [XmlAttribute("showByDefault")]
            public string ShowByDefault { get; set; }

            /// <summary>Comma-separated values, split into ValueList after reading.</summary>
            [XmlAttribute("value")]
            public string Value { get; set; }

            /// <summary>
            /// Not read from the file; it is null until it is filled from Value.
            /// </summary>
            [XmlIgnore]
            public ObservableCollection<string> ValueList { get; set; }

            /// <summary>
            /// Null when the element is absent.
            /// </summary>
            [XmlElement("ParamValueList")]
            public ParamValueList ParamValueList { get; set; }
        }

        public class ParamValueList
        {
            [XmlElement("ParamValue")]
            public ObservableCollection<ParamValue> ParamValues { get; set; }
        }

        public class ParamValue
        {
            [XmlAttribute("value")]
            public string Value { get; set; }

            [XmlAttribute("desc")]
            public string Desc { get; set; }
        }
    }
}
