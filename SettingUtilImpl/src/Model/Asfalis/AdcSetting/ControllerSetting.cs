/*
 * Loads the controller settings for one language and caches them per language in a static
 * dictionary. Deserialize reads the XML chosen by AdcSettingPath, then adds CAD items and service
 * parameters from a JSON file found next to the executing assembly, using
 * MergeParametersFromNgxOption for the parameters. It then calls OnDeserialized, which splits
 * parameter values and builds the error map that GetErrorMessageFromElybatchRc reads. Serialize
 * writes to the same path, and GetParamList reads the merged component tree. The classes after
 * ControllerSetting mirror the XML elements and attributes.
 */
using System;
using System.Collections.Generic;
using static SettingUtilImpl.Model.Asfalis.AsfalisConfigSetting;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;


namespace SettingUtilImpl.Model.Asfalis.AdcSetting
{
    [XmlRoot("ControllerSetting")]
    public class ControllerSetting
    {
        /// <summary>
        /// Cache keyed by language; an entry is stored before the JSON merge and removed again
        /// when the merge fails.
        /// </summary>
        private static readonly Dictionary<string, ControllerSetting> _controllerSetting = new Dictionary<string, ControllerSetting>();

        /// <summary>
        /// Maps an integer return code to its message. OnDeserialized clears and refills it, so
        /// every lookup returns "" until that call has run.
        /// </summary>
        [XmlIgnore]
        private readonly Dictionary<int, string> _errorMessageMap;

        /// <summary>
        /// 使用する設定ファイルを決定します
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="definitionDirectory"></param>
        /// <returns></returns>
        private static string AdcSettingPath(string lang, string definitionDirectory)
        {
            // Loading and saving both go through this method. When only the English file exists, a
            // non-English language reads that file and Serialize overwrites it.
            return AsfalisHelper.GetAvailableXmlFile(definitionDirectory, "ngx_option", lang);
        }

        public ControllerSetting()
        {
            // XmlSerializer builds instances through this constructor and never sets this private
            // field, so the map must be created here.
            _errorMessageMap = new Dictionary<int, string>();
        }

        /// <summary>
        /// Appends each JSON parameter to the list, using the language text where present and "en"
        /// otherwise.
        /// </summary>
        private static void MergeParametersFromNgxOption(NgxOption.Service service, ParamList paramListToAdd, string lang)
        {
            foreach (var parameter in service.Parameters)
            {
                // The English text is read before lang is checked, so every JSON description is
                // expected to carry an "en" entry even when lang is present.
                var description = parameter.Description["en"];
                if (parameter.Description.ContainsKey(lang))
                {
                    description = parameter.Description[lang];
                }

                var displayName = parameter.DisplayName["en"];
                if (parameter.DisplayName.ContainsKey(lang))
                {
                    displayName = parameter.DisplayName[lang];
                }

                var param = new Param()
                {
                    Desc = description,
                    Default = parameter.Default,
                    DisplayName = displayName,
                    InputType = parameter.InputType,
                    ShowByDefault = parameter.ShowByDefault,
                    Key = parameter.Key,
                    Type = parameter.Type,
                };
                // Only single-select parameters get values from JSON; every other input type gets
                // an empty value list.
                if (param.InputType == "single_select")
                {
                    param.ParamValueList = new ParamValueList()
                    {
                        ParamValues = new ObservableCollection<ParamValue>(parameter.ParameterValues.ConvertAll(parameterValue =>
                        {
                            var paramValue = new ParamValue()
                            {
                                Value = parameterValue.Value,
                                Desc = parameterValue.DisplayName["en"],
                            };
                            if (parameterValue.DisplayName.ContainsKey(lang))
                            {
                                paramValue.Desc = parameterValue.DisplayName[lang];
                            }

                            return paramValue;
                        })),
                    };
                }
                else
                {
                    param.ParamValueList = new ParamValueList()
                    {
                        ParamValues = new ObservableCollection<ParamValue>(),
                    };
                }

                // Appended after any parameters already in the list; a JSON key equal to an
                // existing key is added anyway.
                paramListToAdd.Params.Add(param);
            }
        }

        /*
         * Elybatchの返すRCから、ユーザーに返すエラーメッセージを決定します
         */
        public string GetErrorMessageFromElybatchRc(int rc) { return _errorMessageMap.TryGetValue(rc, out string ret) ? ret : ""; }


        /// <summary>
        /// Adc_setting.xml を読み込みます。
        /// Adc_setting.xmlが無い場合は null を返します。
        /// </summary>
        /// <param name="lang">読み込むアプリ言語</param>
        /// <param name="definitionDirectory">言語設定ファイルのあるディレクトリ</param>
        /// <returns>Adc_setting.xmlで作成されたControllerSetting</returns>
        public static ControllerSetting Deserialize(string lang, string definitionDirectory)
        {
            // Later calls with the same language return the cached instance and ignore the
            // directory argument.
            if (_controllerSetting.ContainsKey(lang))
            {
                return _controllerSetting[lang];
            }

            // The try covers the file reads, the XML parse, both JSON merges and OnDeserialized,
            // so a failure at any stage drops the partly built cache entry.
            try
            {
                // An empty path from the helper makes this read throw, and the catch then leaves
                // no cache entry, so the method returns null.
                var adcSettingXmlString = File.ReadAllText(AdcSettingPath(lang, definitionDirectory));
                var serializer = new XmlSerializer(typeof(ControllerSetting));
                _controllerSetting[lang] = (ControllerSetting)serializer.Deserialize(new StringReader(adcSettingXmlString));

                // The path is combined with the assembly file path itself, so the ".." step climbs
                // from the file name to its folder. For example,
                // C:\app\x.dll\..\config\ngx_option.json resolves to
                // C:\app\config\ngx_option.json.
                var ngxOption = JsonConvert.DeserializeObject<NgxOption>(File.ReadAllText(
                    Path.Combine(Assembly.GetExecutingAssembly().Location, @"..\config\ngx_option.json")));

                foreach (var jsonCad in ngxOption.CadList)
                {
                    // Names use the same rule as the parameter texts: the "en" entry first,
                    // replaced by the lang entry when one exists.
                    var name = jsonCad.Name["en"];
                    if (jsonCad.Name.ContainsKey(lang))
                    {
                        name = jsonCad.Name[lang];
                    }

                    var newCadListItem = new CadListItem()
                    {
                        Id = jsonCad.Id,
                        Name = name,
                        OutputPartExtension = jsonCad.OutputPartExtension,
                    };
                    if (jsonCad.Extension != null)
                    {
                        // Joined without dots, e.g. ["prt","asm"] becomes "prt,asm", the format
                        // the extension lookups in AsfalisConfiguration split on commas.
                        newCadListItem.Ext = string.Join(",", jsonCad.Extension);
                    }
                    else
                    {
                        // An empty string rather than null lets those Split calls run on this
                        // item.
                        newCadListItem.Ext = "";
                    }

                    // JSON CAD items are appended after the XML items, so in extension lookups XML
                    // entries win.
                    _controllerSetting[lang].CadList.Items.Add(newCadListItem);
                }

                // Each JSON service is checked against every XML component, so it can land in
                // several components when several share its type as their key.
                foreach (var jsonService in ngxOption.ServiceList)
                {
                    foreach (var component in _controllerSetting[lang].ComponentList.Components)
                    {
                        // A JSON service merges into every component whose key equals its type.
                        if (component.Key == jsonService.Type)
                        {
                            // Records whether an existing type took the parameters; a new type is
                            // created only when none did.
                            var merged = false;
                            foreach (var componentType in component.TypeList.Types)
                            {
                                // An existing type with the same component name gets the JSON
                                // parameters appended to its own.
                                if (componentType.ComponentName == jsonService.Id)
                                {
                                    MergeParametersFromNgxOption(jsonService, componentType.ParamList, lang);
                                    merged = true;
                                    // Only the first type with a matching component name receives
                                    // the parameters, even if later types share that name.
                                    break;
                                }
                            }

                            if (!merged)
                            {
                                var label = jsonService.Label["en"];
                                if (jsonService.Label.ContainsKey(lang))
                                {
                                    label = jsonService.Label[lang];
                                }

                                // The new type's Key is the JSON CAD id, which GetParamList and
                                // GuessCadIdByServiceId match on. Its SubProcessList stays unset.
                                var newComponentType = new ComponentType()
                                {
                                    ComponentName = jsonService.Id,
                                    Key = jsonService.CadId,
                                    Label = label,
                                    ParamList = new ParamList()
                                    {
                                        Params = new ObservableCollection<Param>()
                                    }
                                };

                                MergeParametersFromNgxOption(jsonService, newComponentType.ParamList, lang);

                                // Added after this component's XML types, so searches in file
                                // order reach XML types first.
                                component.TypeList.Types.Add(newComponentType);
                            }
                        }
                    }
                }

                // Runs once, after every JSON service is merged.
                _controllerSetting[lang].OnDeserialized();
            }
            catch (Exception e)
            {
                // Errors are only written to the console; the caller sees null, and the next call
                // reads the files again.
                Console.WriteLine(e.Message);
                _controllerSetting.Remove(lang);
            }

            // Gives null when the catch removed the entry.
            return _controllerSetting.TryGetValue(lang, out var setting) ? setting : null;
        }


        /// <summary>
        /// AdcSetting.xml を作成します。
        /// </summary>
        /// <param name="lang">読み込むアプリ言語</param>
        /// <param name="definitionDirectory">言語設定ファイルのあるディレクトリ</param>
        public void Serialize(string lang, string definitionDirectory)
        {
            // Failures are only printed, so the caller cannot tell whether the file was written.
            // This includes an empty path when neither the language file nor the English file
            // exists.
            try
            {
                var serializer = new XmlSerializer(typeof(ControllerSetting));

                // Two-space indentation and UTF-8 encoding.
                var settings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = "  ",
                    Encoding = System.Text.Encoding.UTF8
                };
                // Writes to the same language-specific path the loader reads from.
                using (XmlWriter writer = XmlWriter.Create(AdcSettingPath(lang, definitionDirectory), settings))
                {
                    // Writes the public properties as they stand, so the CAD items, types and
                    // parameters merged from JSON go into the file too.
                    serializer.Serialize(writer, this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// A missing element leaves its property null. Deserialize and OnDeserialized dereference
        /// CadList, ComponentList and ErrorCode directly, so a file without one of them ends in the
        /// catch and yields null.
        /// </summary>
        [XmlElement("Property")]
        public Property Property { get; set; }

        [XmlElement("CadList")]
        public CadList CadList { get; set; }

        [XmlElement("ErrorCode")]
        public ErrorCode ErrorCode { get; set; }

        [XmlElement("ComponentList")]
        public ComponentList ComponentList { get; set; }

        /// <summary>
        /// Adc_settingの読み込み後に行われるメソッド
        /// </summary>
        public void OnDeserialized()
        {
            // ValueList is appended to and never cleared, so the split must run only once per
            // instance; the error map below is cleared instead.
            foreach (var component in ComponentList.Components)
            {
                foreach (var type in component.TypeList.Types)
                {
                    foreach (var param in type.ParamList.Params)
                    {
                        // Param.value を , で分割してValueListに格納する
                        if (!string.IsNullOrEmpty(param.Value))
                        {
                            // Splits a comma-separated value into the value list, e.g. "a,b" adds
                            // "a" and "b".
                            foreach (var value in param.Value.Split(','))
                            {
                                // The list is created only for parameters with a non-empty Value;
                                // other parameters keep whatever ValueList they already had.
                                if (param.ValueList == null)
                                {
                                    param.ValueList = new ObservableCollection<string>();
                                }

                                param.ValueList.Add(value);
                            }
                        }
                    }
                }
            }

            // Clearing first makes a rebuild start from an empty map, so old codes do not survive.
            _errorMessageMap.Clear();
            // Error codes whose rc is not an integer are skipped; a duplicate rc makes Add throw.
            foreach (var item in ErrorCode.Items)
            {
                // For example, rc="12" is stored under 12, while rc="E1" is skipped and later
                // lookups of it give "".
                if (int.TryParse(item.Rc, out int rc))
                {
                    _errorMessageMap.Add(rc, item.Desc);
                }
            }
        }

        /// <summary>
        /// Only the first component with the key and its first type with the CAD id are used; a
        /// duplicate parameter key makes Add throw.
        /// </summary>
        public Dictionary<string, Param> GetParamList(string componentType, string cadId)
        {
            // Stays empty when no component or type matches.
            var ret = new Dictionary<string, Param>();
            foreach (var component in ComponentList.Components)
            {
                if (component.Key == componentType)
                {
                    foreach (var type in component.TypeList.Types)
                    {
                        if (type.Key == cadId)
                        {
                            foreach (var param in type.ParamList.Params)
                            {
                                // The key comes from the XML or JSON parameter, so parameters
                                // merged under an existing type share this dictionary with the XML
                                // ones.
                                ret.Add(param.Key, param);
                            }

                            // Stops after the first type whose key equals the CAD id.
                            break;
                        }
                    }

                    // Stops after the first component with this key, even when that component has
                    // no matching type.
                    break;
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Holds three header values as plain strings; nothing shown here parses them.
    /// </summary>
    public class Property
    {
        [XmlElement("FormatVersion")]
        public string FormatVersion { get; set; }

        [XmlElement("JournalId")]
        public string JournalId { get; set; }

        [XmlElement("CreatedAt")]
        public string CreatedAt { get; set; }
    }

    public class CadList
    {
        [XmlElement("Item")]
        public ObservableCollection<CadListItem> Items { get; set; }
    }

    /// <summary>
    /// Id is what the extension lookups return, and Name is the localized display text.
    /// </summary>
    public class CadListItem
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// A comma-separated list of extensions without dots, which may be empty for items merged
        /// from JSON.
        /// </summary>
        [XmlAttribute("ext")]
        public string Ext { get; set; }

        /// <summary>
        /// Having no XML attribute, this property maps by XmlSerializer default to a child element
        /// named after it.
        /// </summary>
        public string OutputPartExtension { get; set; }
    }

    public class ErrorCode
    {
        [XmlElement("Item")]
        public ObservableCollection<ErrorCodeItem> Items { get; set; }
    }

    public class ErrorCodeItem
    {
        /// <summary>
        /// Kept as text and parsed only in OnDeserialized, so a non-numeric rc stays in the XML but
        /// never reaches the error map.
        /// </summary>
        [XmlAttribute("rc")]
        public string Rc { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }
    }

    public class ComponentList
    {
        [XmlElement("Component")]
        public ObservableCollection<Component> Components { get; set; }
    }

    /// <summary>
    /// Key is matched against a JSON service type during the merge and against the componentType
    /// argument of GetParamList.
    /// </summary>
    public class Component
    {
        [XmlElement("TypeList")]
        public TypeList TypeList { get; set; }

        [XmlAttribute("input")]
        public string Input { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("key")]
        public string Key { get; set; }

    }

    public class TypeList
    {
        [XmlElement("Type")]
        public ObservableCollection<ComponentType> Types { get; set; }
    }

    /// <summary>
    /// Key holds a CAD id and ComponentName a service id, the two values that the lookups in
    /// AsfalisConfiguration and GetParamList match on.
    /// </summary>
    public class ComponentType
    {
        [XmlElement("SubProcessList")]
        public SubProcessList SubProcessList { get; set; }

        [XmlElement("ParamList")]
        public ParamList ParamList { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("componentName")]
        public string ComponentName { get; set; }
    }

    public class SubProcessList
    {
        [XmlElement("SubProcess")]
        public ObservableCollection<SubProcess> SubProcesses { get; set; }
    }

    public class SubProcess
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }
    }

    public class ParamList
    {
        [XmlElement("Param")]
        public ObservableCollection<Param> Params { get; set; }
    }
}
