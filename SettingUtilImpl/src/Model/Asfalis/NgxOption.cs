/*
 * Defines a JSON model read and written with Newtonsoft.Json, whose JsonProperty attributes map
 * snake_case JSON keys to the C# properties. The root object holds a list of CADs and a list of
 * services. Each service holds its parameters, and each parameter can list allowed values. Text
 * fields such as names, labels, descriptions and display names are string-to-string dictionaries.
 * A JSON key that is absent leaves its property null rather than empty, so readers must handle
 * null lists and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace SettingUtilImpl.Model.Asfalis
{
    using Newtonsoft.Json;

    public class NgxOption
    {
        [JsonProperty("cad_list")]
        public List<Cad> CadList { get; set; }

        [JsonProperty("service_list")]
        public List<Service> ServiceList { get; set; }

        public class Cad
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// A list of extensions, unlike the single comma-separated Ext string that the
            /// controller setting's CAD list splits at run time.
            /// </summary>
            [JsonProperty("extension")]
            public List<string> Extension { get; set; }

            [JsonProperty("name")]
            public Dictionary<string, string> Name { get; set; }

            [JsonProperty("output_part_extension")]
            public string OutputPartExtension { get; set; }
        }

        public class Service
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("cad_id")]
            public string CadId { get; set; }

            [JsonProperty("label")]
            public Dictionary<string, string> Label { get; set; }

            [JsonProperty("parameters")]
            public List<Parameter> Parameters { get; set; }
            /// <summary>
            /// Describes one parameter of a service; Default, InputType, ShowByDefault and Type
            /// keep the raw JSON strings, with no conversion to bool or number.
            /// </summary>
            public class Parameter
            {
                [JsonProperty("key")]
                public string Key { get; set; }

                [JsonProperty("default")]
                public string Default { get; set; }

                [JsonProperty("description")]
                public Dictionary<string, string> Description { get; set; }

                [JsonProperty("display_name")]
                public Dictionary<string, string> DisplayName { get; set; }

                [JsonProperty("input_type")]
                public string InputType { get; set; }

                [JsonProperty("show_by_default")]
                public string ShowByDefault { get; set; }

                [JsonProperty("type")]
                public string Type { get; set; }

                [JsonProperty("parameter_values")]
                public List<ParameterValue> ParameterValues { get; set; }
            }

            /// <summary>
            /// One choice offered for a parameter: the stored value and its display names.
            /// </summary>
            public class ParameterValue
            {
                [JsonProperty("value")]
                public string Value { get; set; }

                [JsonProperty("display_name")]
                public Dictionary<string, string> DisplayName { get; set; }
            }
        }

    }
}
