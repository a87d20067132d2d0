/*
 * Reads, writes, compares and merges PreferenceSUData settings by string keys, mostly through
 * reflection. Generic reads and writes walk a "/"-separated property path with GetMemberFromKey,
 * then parse, cast or stringify the value to the requested type. Per-CAD settings go to the first
 * CadConfigurationList entry whose CadId and ElVersion match, and names that are not properties
 * fall back to that entry's ParameterDictionary. Translation settings live in dictionaries named
 * "CadIdTo" plus the key, indexed by CAD id. CreateUpdatePreference builds a delta in which null
 * means unchanged and a null parameter value means removal, and OverwriteSettings merges using
 * those same conventions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.VisualBasic.FileIO;

using System.IO;
using System.Text;

namespace SettingUtilImpl.Model
{
    /// <summary>
    /// Static holder for the extension methods. It declares no fields, so each method works only on
    /// the objects it is given or returns.
    /// </summary>
    public static class PreferenceSUDataExtensions
    {
        // Internal helper methods

        private static bool GetMemberFromKeyForRead(this PreferenceSUData data, string key, out object target, out PropertyInfo prop)
        {
            // Path resolution for reads succeeds only when every segment names a property and the
            // final value is non-null. A property that currently holds null therefore reads as
            // missing for every reader built on this, such as ReadSettings and
            // ReadTranslationSettings.
            object parent;

            if (!GetMemberFromKey(data, key, out parent, out target, out prop))
            {
                return false;
            }

            // The non-null target is required because callers call ToString on it, cast it or test
            // its type without checking for null again.
            return (target != null);
        }

        /// <summary>
        /// Fallback used by ReadSettings when the key is not a property path. The key is read as
        /// one comma-separated record: the first field names a public method of PreferenceSUData
        /// and the other fields are its string arguments. For example, Name,a,"b,c" looks up
        /// Name(string, string) and calls it with a and b,c. Returns true once a method is invoked,
        /// even when its result is not a string; value is then null and ReadSettings reports
        /// failure.
        /// </summary>
        private static bool InvokeMethod(this PreferenceSUData data, string key, out string value)
        {
            value = null;

            // TextFieldParser reads from a stream, so the key text is wrapped as UTF-8 bytes in a
            // memory stream.
            using (var parser = new TextFieldParser(new MemoryStream(Encoding.UTF8.GetBytes(key))))
            {
                parser.SetDelimiters(",");
                // Quoted fields let one argument contain commas. Without this, such an argument
                // would split in two and change the signature being looked up.
                parser.HasFieldsEnclosedInQuotes = true;

                // Only the first record is used, because every path through the loop body returns.
                // A key containing line breaks has its later lines ignored.
                while (!parser.EndOfData)
                {
                    string[] fields = parser.ReadFields();
                    if (fields == null)
                    {
                        return false;
                    }

                    //args that pass as stringified object array.
                    Type[] args = Enumerable.Repeat(typeof(string), fields.Length - 1).ToArray();
                    // The lookup needs an exact signature of fields.Length - 1 string parameters.
                    // A method with any other parameter type or count is not found, and the read
                    // fails.
                    MethodInfo methodInfo = typeof(PreferenceSUData).GetMethod(fields[0], args);
                    if (methodInfo == null)
                    {
                        return false;
                    }

                    // The arguments are the fields after the method name, copied in order into the
                    // object array that Invoke takes.
                    object[] param = new object[fields.Length - 1];
                    Array.Copy(fields, 1, param, 0, param.Length);

                    // Exceptions thrown by the invoked method are not caught here. They arrive as
                    // TargetInvocationException and are caught by ReadSettings, which then returns
                    // false.
                    value = methodInfo.Invoke(data, param) as string;

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Path resolution for writes needs only the owning object and the PropertyInfo. The final
        /// value may be null, so a property that currently holds null can still be assigned.
        /// </summary>
        private static bool GetMemberFromKeyForWrite(this PreferenceSUData data, string key, out object parent, out PropertyInfo prop)
        {
            object target;

            if (!GetMemberFromKey(data, key, out parent, out target, out prop))
            {
                return false;
            }

            return (parent != null);
        }

        /// <summary>
        /// Walks the key one segment at a time, moving down one property per step. For "A/B", step
        /// one gives parent = data, prop = A, target = data.A; step two gives parent = data.A, prop
        /// = B, target = data.A.B. The outputs stay null unless the whole path resolves. Any
        /// exception, including one caused by a null key or a null intermediate value, yields
        /// false.
        /// </summary>
        private static bool GetMemberFromKey(this PreferenceSUData data, string key, out object parent, out object target, out PropertyInfo prop)
        {
            parent = null;
            target = null;
            prop = null;

            try
            {
                // An empty key gives one empty segment, which cannot resolve to a property, so the
                // result is false.
                string[] keyGroup = key.Split('/');
                object currentParent = data;
                object currentTarget = data;
                PropertyInfo currentProp = null;

                foreach (var segment in keyGroup)
                {
                    // Each step's owner is the previous step's value. Starting both at data makes
                    // the first segment a property of data itself.
                    currentParent = currentTarget;

                    // The lookup uses the exact, case-sensitive public property name on the
                    // runtime type of the current owner, so properties declared on derived types
                    // are found too.
                    currentProp = currentParent.GetType().GetProperty(segment);
                    if (currentProp == null)
                    {  // key not found
                        return false;
                    }

                    // If this value is null and another segment follows, the next GetType call
                    // throws, and the catch turns that into false.
                    currentTarget = currentProp.GetValue(currentParent);
                }

                parent = currentParent;
                target = currentTarget;
                prop = currentProp;
            }
            catch
            {  // key not found
                return false;
            }

            return (prop != null);
        }

        /// <summary>
        /// Reads preferences on SettingUtil as a string type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="key">Specify a key name that describes the current setting status. When specifying a hierarchical structure, describe it in the "/" delimited format.</param>
        /// <param name="value">It represents a value in a key name</param>
        /// <returns>Return true if it can read string, otherwise, return false.</returns>
        public static bool ReadSettings(this PreferenceSUData data, string key, out string value)
        {
            // value starts as null so that every failure path, including the catch, leaves the
            // caller with null.
            value = null;

            try
            {
                // A property path takes precedence over method invocation. The value is rendered
                // with ToString, so a bool reads as True or False and numbers use the current
                // culture's format.
                if (GetMemberFromKeyForRead(data, key, out object target, out PropertyInfo prop))
                {
                    value = target.ToString();
                }
                else
                {
                    // Reached when the key is not a resolvable path or its property holds null.
                    // The key is then tried as a method-call record.
                    if (!InvokeMethod(data, key, out value))
                    {
                        return false;
                    }
                }
            }
            catch
            {  // key not found
                return false;
            }
            // A method call that returned null or a non-string result ends here as false.
            return (value != null);
        }

        /// <summary>
        /// Reads preferences on SettingUtil as a boolean type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="key">Specify a key name that describes the current setting status. When specifying a hierarchical structure, describe it in the "/" delimited format.</param>
        /// <param name="value">It represents a value in a key name</param>
        /// <returns>Return true if it can read boolean, otherwise, return false.</returns>
        public static bool ReadBoolSettings(this PreferenceSUData data, string key, out bool value)
        {
            value = false;

            try
            {
                // Unlike ReadSettings, there is no method-call fallback. Only property paths with
                // a non-null value can be read.
                if (!GetMemberFromKeyForRead(data, key, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                // Types are compared by Name only. A string property is parsed, and any other
                // property must already hold a boxed bool.
                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // bool.Parse accepts True or False in any letter case, with surrounding white
                    // space. Any other text throws, the catch returns false, and value stays
                    // false.
                    value = bool.Parse(target.ToString());
                }
                else
                {
                    // Unboxing needs an exact bool, so an int property throws InvalidCastException
                    // and the read fails. A bool? property that has a value boxes as bool and
                    // works.
                    value = (bool)target;
                }
            }
            catch
            {  // key not found
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads preferences on SettingUtil as a double type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="key">Specify a key name that describes the current setting status. When specifying a hierarchical structure, describe it in the "/" delimited format.</param>
        /// <param name="value">It represents a value in a key name</param>
        /// <returns>Return true if it can read double, otherwise, return false.</returns>
        public static bool ReadDoubleSettings(this PreferenceSUData data, string key, out double value)
        {
            value = 0;

            try
            {
                if (!GetMemberFromKeyForRead(data, key, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // double.Parse uses the current culture's separators, so the same text can
                    // give different numbers under different cultures.
                    value = double.Parse(target.ToString());
                }
                else
                {
                    // A boxed int or float is not a double, so the cast throws and the read
                    // returns false. Only a double, or a double? that has a value, succeeds.
                    value = (double)target;
                }
            }
            catch
            {  // key not found
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads preferences on SettingUtil as a int type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="key">Specify a key name that describes the current setting status. When specifying a hierarchical structure, describe it in the "/" delimited format.</param>
        /// <param name="value">It represents a value in a key name</param>
        /// <returns>Return true if it can read int, otherwise, return false.</returns>
        public static bool ReadIntegerSettings(this PreferenceSUData data, string key, out int value)
        {
            value = 0;

            try
            {
                if (!GetMemberFromKeyForRead(data, key, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // int.Parse rejects fractions such as "1.5" and out-of-range values such as
                    // "3000000000". Both throw and end as false.
                    value = int.Parse(target.ToString());
                }
                else
                {
                    // Only a boxed int unboxes here. Properties of type long or short make the
                    // read fail.
                    value = (int)target;
                }
            }
            catch
            {  // key not found
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keys listed here bypass reflection in WriteSettings and go to
        /// WriteSettingsForSpecialKey. Matching is exact and case-sensitive, and ScenarioDirectory
        /// is the only entry.
        /// </summary>
        private static bool IsSpecialKeyForWrite(string key)
        {
            string[] keys = {    "ScenarioDirectory",
                             };

            return keys.Contains(key);
        }

        /// <summary>
        /// Writes preferences on SettingUtil as a string type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="key">Specify a key name that describes the current setting status. When specifying a hierarchical structure, describe it in the "/" delimited format.</param>
        /// <param name="value">It represents a value in a key name</param>
        /// <returns>Return true if it can write string, otherwise, return false.</returns>
        public static bool WriteSettings(this PreferenceSUData data, string key, string value)
        {
            try
            {
                // This check runs before the path lookup, so a ScenarioDirectory write edits the
                // scenario list instead of searching for a property of that name.
                if (IsSpecialKeyForWrite(key))
                {
                    return WriteSettingsForSpecialKey(data, key, value);
                }

                if (!GetMemberFromKeyForWrite(data, key, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                // Property types are matched by Name. A nullable type's Name is Nullable`1
                // whatever it wraps, so the extra test on the underlying type decides whether the
                // int, double or bool parser applies.
                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // The text is stored unchanged, so a null value sets the property to null.
                    prop.SetValue(parent, value);
                }
                else if (  (prop.PropertyType.Name == typeof(int).Name)
                        || (  (prop.PropertyType.Name == typeof(int?).Name) 
                           && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name)))
                {
                    // Parsing throws on null, non-numeric or out-of-range text such as "12a" or
                    // "3000000000". The catch returns false, and the property keeps its old value.
                    prop.SetValue(parent, int.Parse(value));
                }
                else if (  (prop.PropertyType.Name == typeof(double).Name)
                        || (  (prop.PropertyType.Name == typeof(double?).Name)
                           && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name)))
                {
                    // double.Parse follows the current culture's number format, matching how
                    // ReadSettings renders doubles with ToString.
                    prop.SetValue(parent, double.Parse(value));
                }
                else if (  (prop.PropertyType.Name == typeof(bool).Name)
                        || (  (prop.PropertyType.Name == typeof(bool?).Name) 
                           && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name)))
                {
                    // Only True or False text, in any letter case, is accepted.
                    prop.SetValue(parent, bool.Parse(value));
                }
                else
                {
                    // Any other property type, such as a list or dictionary, cannot be written
                    // from a string here.
                    return false;
                }
            }
            catch
            {  // key not found
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles keys routed by IsSpecialKeyForWrite and has no try block, so exceptions reach
        /// the caller. For ScenarioDirectory, the value replaces the Path of the first scenario and
        /// keeps its label and any later entries. With no scenarios, a one-entry list is built from
        /// the value and null. Any other key returns false.
        /// </summary>
        public static bool WriteSettingsForSpecialKey(this PreferenceSUData data, string key, string value)
        {
            if (key == "ScenarioDirectory")
            {
                List<PreferenceSUData.ScenarioInfo> scenarios;
                // ReadScenarioDirectory returns the live list, so setting Path on its first
                // element changes data directly. The write below then stores that same list again.
                if (ReadScenarioDirectory(data, out scenarios) && scenarios.Count > 0)
                {
                    scenarios[0].Path = value;
                }
                else
                {
                    // This branch also covers an existing empty list, which ReadScenarioDirectory
                    // reports as false.
                    scenarios = new List<PreferenceSUData.ScenarioInfo>
                        {
                            new PreferenceSUData.ScenarioInfo(value, null)
                        };
                }
                // WriteScenarioDirectory always returns true, so a ScenarioDirectory write always
                // reports success.
                return WriteScenarioDirectory(data, scenarios);
            }
            return false;
        }

        /// <summary>
        /// int and int? properties take the value directly, and string properties take its ToString
        /// text, so 42 becomes "42". A double or bool property is refused with false rather than
        /// converted.
        /// </summary>
        public static bool WriteIntegerSettings(this PreferenceSUData data, string key, int value)
        {
            try
            {
                if (!GetMemberFromKeyForWrite(data, key, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                if (  (prop.PropertyType.Name == typeof(int).Name)
                   || (  (prop.PropertyType.Name == typeof(int?).Name)
                      && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name)))
                {
                    prop.SetValue(parent, value);
                }
                else if (prop.PropertyType.Name == typeof(string).Name)
                {
                    prop.SetValue(parent, value.ToString());
                }
                else
                {
                    return false;
                }
            }
            catch
            {  // key not found
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns each entry with a non-null value into its KeyValuePair text, of the form [key,
        /// value], so that set operations compare key and value together. For {a: "1", b: null} the
        /// set is {"[a, 1]"}, so an entry whose value is null counts the same as an absent key. The
        /// dictionary itself must not be null.
        /// </summary>
        static HashSet<string> DictToHashSetWithoutNullValue(Dictionary<string, string> dict)
        {
            return new HashSet<string>(dict.Where(d => d.Value != null).Select(d => d.ToString()));
        }

        /// <summary>
        /// Equality for scenario entries. Labels must match exactly, and paths must match after
        /// trailing backslashes are removed, so C:\Scenarios\ equals C:\Scenarios. Two null paths
        /// are equal. IsUpdatedScenarioDirectory passes this comparer to SequenceEqual, which calls
        /// only Equals.
        /// </summary>
        private class CompareScenarioDirectory : IEqualityComparer<PreferenceSUData.ScenarioInfo>
        {
            public bool Equals(PreferenceSUData.ScenarioInfo scenario1, PreferenceSUData.ScenarioInfo scenario2)
            {
                string path1 = scenario1.Path?.TrimEnd('\\');
                string path2 = scenario2.Path?.TrimEnd('\\');
                return (scenario1.Label == scenario2.Label) && (path1 == path2);
            }

            public int GetHashCode(PreferenceSUData.ScenarioInfo scenario)
            {
                return (scenario.Path.GetHashCode() ^ scenario.Label.GetHashCode()).GetHashCode();
            }
        }

        /// <summary>
        /// Decides whether a new scenario list should replace the old one. A null or empty new list
        /// never counts as a change, so these paths cannot clear the list. A null old list with a
        /// non-empty new list does count. Otherwise the lists are compared by position, so [A, B]
        /// and [B, A] differ, as do lists of different length.
        /// </summary>
        private static bool IsUpdatedScenarioDirectory(List<PreferenceSUData.ScenarioInfo> oldList,
                                                       List<PreferenceSUData.ScenarioInfo> newList)
        {
            if ((newList == null) || (newList.Count == 0))
            {
                return false;
            }
            if (oldList == null)
            {
                return true;
            }
            return !(oldList.SequenceEqual(newList, new CompareScenarioDirectory()));
        }

        /// <summary>
        /// Path comparison helper. Both paths go through PreferenceSUCommon.NormalizePath, lose
        /// trailing backslashes and are lower-cased before an ordinal string compare, so letter
        /// case and trailing backslashes of the normalized form do not affect the result.
        /// </summary>
        internal static class CompareFilePath
        {
            public static bool Equals(string path1, string path2)
            {
                return NormalizeFilePathToCompare(path1) == NormalizeFilePathToCompare(path2);
            }

            static string NormalizeFilePathToCompare(string filePath)
            {
                return PreferenceSUCommon.NormalizePath(filePath).TrimEnd('\\').ToLower();
            }
        }

        /// <summary>
        /// Compares one CAD configuration with its previous state and, when anything changed,
        /// builds the delta to send. A missing old configuration is treated as a default one that
        /// is disabled, so a new enabled entry always counts as changed. The delta carries the
        /// identity, adapter types and enabled flag in full, but only the changed parameters.
        /// </summary>
        private static bool CreateUpdateCadConfig(PreferenceSUData.CadConfiguration oldConfig,
                                                  PreferenceSUData.CadConfiguration newConfig,
                                                  out PreferenceSUData.CadConfiguration updateConfig)
        {
            updateConfig = null;

            var oldCadConfig = oldConfig;
            if (oldConfig == null)
            {
                oldCadConfig = new PreferenceSUData.CadConfiguration();
                oldCadConfig.IsEnabled = false;
            }

            // flag on for updated config
            bool updated = ( (oldCadConfig.ReaderAdapterType != newConfig.ReaderAdapterType)
                          || (oldCadConfig.WriterAdapterType != newConfig.WriterAdapterType)
                          || (oldCadConfig.IsEnabled != newConfig.IsEnabled));
            // Parameters are compared only when the scalar fields match, because one scalar
            // difference already decides the result.
            if (!updated)
            {
                var diffNew = DictToHashSetWithoutNullValue(newConfig.ParameterDictionary);
                var diffOld = DictToHashSetWithoutNullValue(oldCadConfig.ParameterDictionary);

                // The symmetric difference keeps entries found on one side only. For example, old
                // {a: "1"} and new {a: "2"} give the sets {"[a, 1]"} and {"[a, 2]"}. Their
                // symmetric difference has two items, so the configuration counts as updated.
                diffNew.SymmetricExceptWith(diffOld);
                updated = (diffNew.Count > 0);
            }

            if (!updated)
            {
                // updateConfig stays null on this path.
                return updated;
            }

            // create update config
            updateConfig = new PreferenceSUData.CadConfiguration
            {
                CadId = newConfig.CadId,
                ElVersion = newConfig.ElVersion,
                ReaderAdapterType = newConfig.ReaderAdapterType,
                WriterAdapterType = newConfig.WriterAdapterType,
                IsEnabled = newConfig.IsEnabled,
                ParameterDictionary = CreateUpdateParameterDictionary(oldCadConfig.ParameterDictionary, newConfig.ParameterDictionary)
            };

            return updated;
        }

        /// <summary>
        /// Builds the parameter delta. With no old dictionary, the new one is returned as is, the
        /// same instance; with no new one, every old key maps to null. Otherwise, over the union of
        /// keys (old keys first), it keeps each key present on one side only or with different
        /// values. Each kept key maps to its new value, or to null when removed. Example: old {a:
        /// 1, b: 2} and new {b: 3, c: 4} give {a: null, b: 3, c: 4}.
        /// </summary>
        private static Dictionary<string, string> CreateUpdateParameterDictionary(Dictionary<string, string> oldParamDict,
                                                                                 Dictionary<string, string> newParamDict)
        {
            // newly added value
            if (oldParamDict == null)
            {
                return newParamDict;
            }

            // delete all values
            if (newParamDict == null)
            {
                // Null values act as removal markers. OverwriteSettings deletes parameter keys
                // whose incoming value is null or empty.
                return oldParamDict.ToDictionary(dict => dict.Key, dict => (string)null);
            }
            
            // create update key/value pair
            return oldParamDict.Concat(newParamDict.Where(dict => !oldParamDict.ContainsKey(dict.Key)))
                            .Where(dict => oldParamDict.TryGetValue(dict.Key, out string oldValue)
                                        != newParamDict.TryGetValue(dict.Key, out string newValue)
                                        || oldValue != newValue)
                            .ToDictionary(dict => dict.Key, dict => (newParamDict.TryGetValue(dict.Key, out string value) ? value : null));
        }

        /// <summary>
        /// Produces a PreferenceSUData that holds only what newPref changes relative to oldPref,
        /// and sets updated when anything was copied. Scalar settings are copied only when the new
        /// value is non-null and differs, so null in newPref means keep and a setting cannot be
        /// cleared through this delta. The returned object is built even when nothing changed, so
        /// callers must check updated.
        /// </summary>
        public static PreferenceSUData CreateUpdatePreference(this PreferenceSUData oldPref, PreferenceSUData newPref, out bool updated)
        {
            updated = false;

            var updatePref = new PreferenceSUData(false);
            // These three are reset to null so that, in the delta, they read as unchanged unless a
            // change is copied in below.
            updatePref.SavePreviousTranslationOption = null;
            updatePref.EnableScenarioExecute = null;
            updatePref.LicenseType = null;
            
            // Each test needs a non-null new value that differs from the old one; a null new value
            // is never copied.
            if (  (newPref.LicenseServer != null)
               && (oldPref.LicenseServer != newPref.LicenseServer))
            {
                updatePref.LicenseServer = newPref.LicenseServer;
                updated = true;
            }

            if ((newPref.LicensePort != null)
                && (oldPref.LicensePort != newPref.LicensePort))
            {
                updatePref.LicensePort = newPref.LicensePort;
                updated = true;
            }

            if ((newPref.LicenseType != null)
                && (oldPref.LicenseType != newPref.LicenseType))
            {
                updatePref.LicenseType = newPref.LicenseType;
                updated = true;
            }

            if ((newPref.LicenseFile != null)
                && (oldPref.LicenseFile != newPref.LicenseFile))
            {
                updatePref.LicenseFile = newPref.LicenseFile;
                updated = true;
            }

            if (  (newPref.EnableScenarioExecute != null)
               && (oldPref.EnableScenarioExecute != newPref.EnableScenarioExecute))
            {
                updatePref.EnableScenarioExecute = newPref.EnableScenarioExecute;
                updated = true;
            }

            if (  (newPref.SavePreviousTranslationOption != null)
               && (oldPref.SavePreviousTranslationOption != newPref.SavePreviousTranslationOption))
            {
                updatePref.SavePreviousTranslationOption = newPref.SavePreviousTranslationOption;
                updated = true;
            }

            if ((newPref.ComponentModuleDirectory != null)
                && (oldPref.ComponentModuleDirectory != newPref.ComponentModuleDirectory))
            {
                updatePref.ComponentModuleDirectory = newPref.ComponentModuleDirectory;
                updated = true;
            }

            if ((newPref.ComponentTimeout != null)
                && (oldPref.ComponentTimeout != newPref.ComponentTimeout))
            {
                updatePref.ComponentTimeout = newPref.ComponentTimeout;
                updated = true;
            }

            if ((newPref.EnvironmentVariables != null)
                && (oldPref.EnvironmentVariables != newPref.EnvironmentVariables))
            {
                updatePref.EnvironmentVariables = newPref.EnvironmentVariables;
                updated = true;
            }
            // The scenario list is compared with IsUpdatedScenarioDirectory, so order matters and
            // trailing backslashes do not. When it changed, the delta holds newPref's list
            // instance, not a copy.
            if (IsUpdatedScenarioDirectory(oldPref.ScenarioDirectoryList, newPref.ScenarioDirectoryList))
            {
                updatePref.ScenarioDirectoryList = newPref.ScenarioDirectoryList;
                updated = true;
            }
            if ((newPref.WorkingDirectory != null)
                && (oldPref.WorkingDirectory != newPref.WorkingDirectory))
            {
                updatePref.WorkingDirectory = newPref.WorkingDirectory;
                updated = true;
            }
            if ((newPref.CustomComponentDirectory != null)
                && (oldPref.CustomComponentDirectory != newPref.CustomComponentDirectory))
            {
                updatePref.CustomComponentDirectory = newPref.CustomComponentDirectory;
                updated = true;
            }
            if ((newPref.Language != null)
                && (oldPref.Language != newPref.Language))
            {
                updatePref.Language = newPref.Language;
                updated = true;
            }
            if ((newPref.LogRootDirectory != null)
                && (oldPref.LogRootDirectory != newPref.LogRootDirectory))
            {
                updatePref.LogRootDirectory = newPref.LogRootDirectory;
                updated = true;
            }
            if ((newPref.LengthUnit != null)
                && (oldPref.LengthUnit != newPref.LengthUnit))
            {
                updatePref.LengthUnit = newPref.LengthUnit;
                updated = true;
            }

            // CadConfiguration
            var oldCadList = oldPref.CadConfigurationList.ToList();
            // oldCadList is a separate list, so removing matched entries leaves oldPref untouched.
            // Whatever remains after this loop existed only in the old preferences.
            foreach (var newConfig in newPref.CadConfigurationList)
            {
                // remove old config from list
                var oldConfig = oldCadList.Find(cadConfig => (cadConfig.CadId == newConfig.CadId) &&
                                                             (cadConfig.ElVersion == newConfig.ElVersion));
                // Only the first entry with the same CadId and ElVersion is removed, so any second
                // entry with that pair stays behind as a leftover.
                if (oldConfig != null)
                {
                    oldCadList.Remove(oldConfig);
                }

                // create update cad config
                if (CreateUpdateCadConfig(oldConfig, newConfig, out var updateCadConfig))
                {
                    // Unchanged configurations add nothing, so the delta lists only CAD entries
                    // that differ.
                    updatePref.CadConfigurationList.Add(updateCadConfig);
                    updated = true;
                }
            }

            // disable leftover configs (i.e. enabled configs that are not in new list)
            if (oldCadList.Where(config => config.IsEnabled).Count() > 0)
            {
                // Old configurations that were enabled but are absent from newPref are sent as
                // disabled entries, with every parameter key mapped to null. OverwriteSettings
                // turns those nulls into key removals. Leftovers that were already disabled are
                // not sent.
                var leftover = oldCadList.Where(config => config.IsEnabled).Select(config => 
                {
                    var newConfig = new PreferenceSUData.CadConfiguration
                    {
                        CadId = config.CadId,
                        ElVersion = config.ElVersion,
                        IsEnabled = false
                    };

                    foreach (var key in config.ParameterDictionary.Keys)
                    {
                        newConfig.ParameterDictionary.Add(key, null);
                    }

                    return newConfig;
                });

                // The Select is lazy; AddRange runs it once, so the disabled copies are created at
                // this point.
                updatePref.CadConfigurationList.AddRange(leftover);
                updated = true;
            }

            // translation
            foreach (var cadIdToVersionNew in newPref.CadIdToDefaultCadVersion)
            {
                // Translation maps report only entries that are new or whose value differs. Keys
                // missing from newPref are not reported, so no entry is removed through the delta.
                // The three boolean maps below follow the same rule.
                if (!oldPref.CadIdToDefaultCadVersion.TryGetValue(cadIdToVersionNew.Key, out string value)
                 || (value != cadIdToVersionNew.Value))
                {
                    updatePref.CadIdToDefaultCadVersion[cadIdToVersionNew.Key] = cadIdToVersionNew.Value;
                    updated = true;
                }
            }
            foreach (var cadIdToOnMemoryModeNew in newPref.CadIdToIsOnMemoryMode)
            {
                if (  (!oldPref.CadIdToIsOnMemoryMode.TryGetValue(cadIdToOnMemoryModeNew.Key, out bool value))
                    || (value != cadIdToOnMemoryModeNew.Value))
                {
                    updatePref.CadIdToIsOnMemoryMode[cadIdToOnMemoryModeNew.Key] = cadIdToOnMemoryModeNew.Value;
                    updated = true;
                }
            }
            foreach (var cadIdToOnMemoryModeNew in newPref.CadIdToIsWriterOnMemoryMode)
            {
                if ((!oldPref.CadIdToIsWriterOnMemoryMode.TryGetValue(cadIdToOnMemoryModeNew.Key, out bool value))
                    || (value != cadIdToOnMemoryModeNew.Value))
                {
                    updatePref.CadIdToIsWriterOnMemoryMode[cadIdToOnMemoryModeNew.Key] = cadIdToOnMemoryModeNew.Value;
                    updated = true;
                }
            }

            foreach (var cadIdToUseStandaloneNew in newPref.CadIdToUseStandaloneAdapter)
            {
                if (  (!oldPref.CadIdToUseStandaloneAdapter.TryGetValue(cadIdToUseStandaloneNew.Key, out bool value))
                   || (value != cadIdToUseStandaloneNew.Value))
                {
                    updatePref.CadIdToUseStandaloneAdapter[cadIdToUseStandaloneNew.Key] = cadIdToUseStandaloneNew.Value;
                    updated = true;
                }
            }

            return updatePref;
        }

        /// <summary>
        /// bool and bool? properties take the value directly. A string property stores True or
        /// False, as produced by ToString. Any other type returns false.
        /// </summary>
        public static bool WriteBoolSettings(this PreferenceSUData data, string key, bool value)
        {
            try
            {
                if (!GetMemberFromKeyForWrite(data, key, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                if ((prop.PropertyType.Name == typeof(bool).Name)
                 || ( (prop.PropertyType.Name == typeof(bool?).Name)
                    && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name)))
                {
                    prop.SetValue(parent, value);
                }
                else if (prop.PropertyType.Name == typeof(string).Name)
                {
                    prop.SetValue(parent, value.ToString());
                }
                else
                {
                    return false;
                }
            }
            catch
            {  // key not found
                return false;
            }

            return true;
        }

        /// <summary>
        /// A string property receives the current-culture text of the number, which
        /// ReadDoubleSettings parses back using the same culture.
        /// </summary>
        public static bool WriteDoubleSettings(this PreferenceSUData data, string key, double value)
        {
            try
            {
                if (!GetMemberFromKeyForWrite(data, key, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                if ((prop.PropertyType.Name == typeof(double).Name)
                 || ((prop.PropertyType.Name == typeof(double?).Name)
                    && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name)))
                {
                    prop.SetValue(parent, value);
                }
                else if (prop.PropertyType.Name == typeof(string).Name)
                {
                    prop.SetValue(parent, value.ToString());
                }
                else
                {
                    return false;
                }
            }
            catch
            {  // key not found
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads preferences on translation as a string type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="cadId">The cad id</param>
        /// <param name="cadVersion">The cad version</param>
        /// <param name="key">Specify a advanced option key</param>
        /// <param name="value">The advanced option value</param>
        /// <returns>Return true if it can read string, otherwise, return false.</returns>
        public static bool ReadCadSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, out string value)
        {
            // Uses the first configuration whose CadId and ElVersion exactly equal the arguments,
            // and fails if there is none. Unlike the WriteCad methods, it never creates one.
            value = null;
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {
                return false;
            }

            try
            {
                // A real property of the configuration takes precedence. Only names that are not
                // properties are looked up in ParameterDictionary.
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    // A property holding null throws on ToString, and the catch reports false.
                    value = prop.GetValue(config).ToString();
                    return true;
                }
                else if(config.ParameterDictionary.TryGetValue(key, out value))
                {
                    // An entry whose value is null or empty counts as not set, matching the
                    // convention that such values mark removal.
                    return !string.IsNullOrEmpty(value);
                }
            }
            catch
            {  // key not found
                return false;
            }

            // Also reached when the name is neither a property nor a parameter key.
            return false;
        }

        /// <summary>
        /// Integer read from one configuration. A string property or a parameter is parsed with
        /// int.Parse; any other property must hold a boxed int. A failed parse or null text throws
        /// and ends as false.
        /// </summary>
        public static bool ReadCadIntegerSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, out int value)
        {
            value = 0;
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {
                return false;
            }

            try
            {
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        value = int.Parse(prop.GetValue(config).ToString());
                    }
                    else
                    {
                        value = (int)prop.GetValue(config);
                    }
                    return true;
                }
                else if (config.ParameterDictionary.TryGetValue(key, out string param))
                {
                    // Parameters are stored as text, so this parse is the only conversion: "7"
                    // gives 7, while "7.0" fails.
                    value = int.Parse(param);
                    return true;
                }
            }
            catch
            {  // key not found
                return false;
            }

            return false;
        }

        /// <summary>
        /// Same lookup as the integer reader, using bool.Parse for text, which accepts only True or
        /// False in any letter case.
        /// </summary>
        public static bool ReadCadBoolSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, out bool value)
        {
            value = false;
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {
                return false;
            }

            try
            {
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        value = bool.Parse(prop.GetValue(config).ToString());
                    }
                    else
                    {
                        value = (bool)prop.GetValue(config);
                    }
                    return true;
                }
                else if (config.ParameterDictionary.TryGetValue(key, out string param))
                {
                    value = bool.Parse(param);
                    return true;
                }
            }
            catch
            {  // key not found
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same lookup again, using double.Parse with the current culture for text, and requiring
        /// an exact boxed double for non-string properties.
        /// </summary>
        public static bool ReadCadDoubleSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, out double value)
        {
            value = 0;
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {
                return false;
            }

            try
            {
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        value = double.Parse(prop.GetValue(config).ToString());
                    }
                    else
                    {
                        value = (double)prop.GetValue(config);
                    }
                    return true;
                }
                else if (config.ParameterDictionary.TryGetValue(key, out string param))
                {
                    value = double.Parse(param);
                    return true;
                }
            }
            catch
            {  // key not found
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes preferences on translation as a string type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="cadId">The cad id</param>
        /// <param name="cadVersion">The cad version</param>
        /// <param name="key">Specify a advanced option key</param>
        /// <param name="value">The advanced option value</param>
        /// <returns>Return true if it can write string, otherwise, return false.</returns>
        public static bool WriteCadSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, string value)
        {
            // A missing configuration for this CadId and ElVersion is created and appended before
            // the write is tried, so it stays in the list even when the value then fails to parse.
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {  // making new cad configuration
                config = new PreferenceSUData.CadConfiguration { CadId = cadId, ElVersion = cadVersion };
                data.CadConfigurationList.Add(config);
            }

            try
            {
                // Names of real properties are converted to the property's type. All other names
                // are stored as raw text in ParameterDictionary, adding or replacing the entry.
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        prop.SetValue(config, value);
                    }
                    else if ((prop.PropertyType.Name == typeof(int).Name)
                          || ((prop.PropertyType.Name == typeof(int?).Name)
                             && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name)))
                    {
                        prop.SetValue(config, int.Parse(value));
                    }
                    else if ((prop.PropertyType.Name == typeof(double).Name)
                          || ((prop.PropertyType.Name == typeof(double?).Name)
                             && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name)))
                    {
                        prop.SetValue(config, double.Parse(value));
                    }
                    else if ((prop.PropertyType.Name == typeof(bool).Name)
                          || ((prop.PropertyType.Name == typeof(bool?).Name)
                             && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name)))
                    {
                        prop.SetValue(config, bool.Parse(value));
                    }
                    else
                    {
                        // A property of any other type, such as ParameterDictionary itself, is
                        // refused.
                        return false;
                    }
                    return true;
                }
                else
                {
                    // Stored without parsing. A null value is kept as a null entry, which
                    // ReadCadSettings reports as unset.
                    config.ParameterDictionary[key] = value;
                    return true;
                }
            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Integer write to one configuration. For parameters, the number is stored as its ToString
        /// text, which ReadCadIntegerSettings can parse back.
        /// </summary>
        public static bool WriteCadIntegerSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, int value)
        {
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {  // making new cad configuration
                config = new PreferenceSUData.CadConfiguration { CadId = cadId, ElVersion = cadVersion };
                data.CadConfigurationList.Add(config);
            }

            try
            {
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if ((prop.PropertyType.Name == typeof(int).Name)
                    || ((prop.PropertyType.Name == typeof(int?).Name)
                       && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name)))
                    {
                        prop.SetValue(config, value);
                    }
                    else if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        prop.SetValue(config, value.ToString());
                    }
                    else
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    config.ParameterDictionary[key] = value.ToString();
                    return true;
                }
            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Bool write to one configuration. Parameters receive True or False as text, which
        /// bool.Parse in ReadCadBoolSettings accepts.
        /// </summary>
        public static bool WriteCadBoolSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, bool value)
        {
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {  // making new cad configuration
                config = new PreferenceSUData.CadConfiguration { CadId = cadId, ElVersion = cadVersion };
                data.CadConfigurationList.Add(config);
            }

            try
            {
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if ((prop.PropertyType.Name == typeof(bool).Name)
                     || ((prop.PropertyType.Name == typeof(bool?).Name)
                        && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name)))
                    {
                        prop.SetValue(config, value);
                    }
                    else if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        prop.SetValue(config, value.ToString());
                    }
                    else
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    config.ParameterDictionary[key] = value.ToString();
                    return true;
                }
            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Double write to one configuration. Parameters receive the current-culture text of the
        /// number.
        /// </summary>
        public static bool WriteCadDoubleSettings(this PreferenceSUData data, string cadId, string cadVersion, string key, double value)
        {
            var config = data.CadConfigurationList.Find(cadConfig => (cadConfig.CadId == cadId) && (cadConfig.ElVersion == cadVersion));
            if (config == null)
            {  // making new cad configuration
                config = new PreferenceSUData.CadConfiguration { CadId = cadId, ElVersion = cadVersion };
                data.CadConfigurationList.Add(config);
            }

            try
            {
                PropertyInfo prop = config.GetType().GetProperty(key);
                if (prop != null)
                {
                    if ((prop.PropertyType.Name == typeof(double).Name)
                     || ((prop.PropertyType.Name == typeof(double?).Name)
                        && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name)))
                    {
                        prop.SetValue(config, value);
                    }
                    else if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        prop.SetValue(config, value.ToString());
                    }
                    else
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    config.ParameterDictionary[key] = value.ToString();
                    return true;
                }
            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Collects distinct CAD ids, first from configurations in list order, then from ids that
        /// only have a default version. Returns false when neither source has any.
        /// </summary>
        public static bool ReadCadId(this PreferenceSUData data, out string[] cadIds)
        {
            cadIds = null;
            var idList = new List<string>();

            foreach (var config in data.CadConfigurationList)
            {
                if (idList.Find(cadId => cadId == config.CadId) == null)
                {
                    idList.Add(config.CadId); // no overlap
                }
            }

            foreach (var cadIdToVersion in data.CadIdToDefaultCadVersion)
            {
                if (idList.Find(cadId => cadId == cadIdToVersion.Key) == null)
                {
                    idList.Add(cadIdToVersion.Key); // no overlap
                }
            }

            cadIds = idList.ToArray();

            return cadIds.Length != 0;
        }

        /// <summary>
        /// Lists the versions for one CAD id in configuration order, each once. The id must match
        /// exactly.
        /// </summary>
        public static bool ReadCadVersion(this PreferenceSUData data, string cadId, out string[] cadVersions)
        {
            cadVersions = null;
            var versionList = new List<string>();

            foreach (var config in data.CadConfigurationList)
            {
                if ((config.CadId == cadId)
                    && (versionList.Find(cadVersion => cadVersion == config.ElVersion) == null))
                {
                    versionList.Add(config.ElVersion); // no overlap
                }
            }

            cadVersions = versionList.ToArray();

            return cadVersions.Length != 0;
        }

        /// <summary>
        /// Flattens all configurations into four parallel arrays, where index i of each array
        /// describes one setting: CAD id, version, name and value. Each configuration contributes
        /// its public properties first, then its parameters. Returns false when no row was
        /// produced.
        /// </summary>
        public static bool ReadAllCadSettings(this PreferenceSUData data, out string[] cadIds, out string[] cadVersions, out string[] keys, out string[] values)
        {
            cadIds = null;
            cadVersions = null;
            keys = null;
            values = null;

            // CadId and ElVersion already appear in their own arrays, and ParameterDictionary is
            // expanded into separate rows below, so these names are skipped along with the other
            // two listed.
            string[] exceptedKeys = { "CadId", "ElVersion", "ParameterDictionary", "ConvertToV1", "ConvertToV2" };

            var cadIdList = new List<string>();
            var cadVersionList = new List<string>();
            var keyList = new List<string>();
            var valueList = new List<string>();

            foreach (var config in data.CadConfigurationList)
            {
                PropertyInfo[] properties = config.GetType().GetProperties();
                foreach (var prop in properties)
                {
                    if (exceptedKeys.Contains(prop.Name))
                    {
                        continue;
                    }

                    // String properties holding null are dropped, so no row appears for them.
                    if ((prop.PropertyType.Name == typeof(string).Name) && (prop.GetValue(config) == null))
                    {
                        continue; // filter null string value
                    }

                    cadIdList.Add(config.CadId);
                    cadVersionList.Add(config.ElVersion);
                    keyList.Add(prop.Name);
                    valueList.Add(prop.GetValue(config).ToString());
                }

                // Parameter rows are added as stored, so unlike property rows their values can be
                // null or empty.
                foreach (var param in config.ParameterDictionary)
                {
                    cadIdList.Add(config.CadId);
                    cadVersionList.Add(config.ElVersion);
                    keyList.Add(param.Key);
                    valueList.Add(param.Value);
                }
            }

            cadIds = cadIdList.ToArray();
            cadVersions = cadVersionList.ToArray();
            keys = keyList.ToArray();
            values = valueList.ToArray();

            return cadIds.Length != 0;
        }

        /// <summary>
        /// Finds the install directory for an application name. It tries the version exactly as
        /// given, then the form returned by PreferenceSUCommon.Version(appVersion).Registry; the
        /// first match in that order wins.
        /// </summary>
        public static bool GetInstallDirectory(this PreferenceSUData data, string appName, string appVersion, out string installDir)
        {
            installDir = null;
            var versionList = new string[] { appVersion, PreferenceSUCommon.Version(appVersion).Registry };

            for (int i = 0; i < versionList.Length; i++)
            {
                var version = versionList[i];
                var info = data.InstallDirectory.Find(installInfo => (appName == installInfo.AppName) && (version == installInfo.AppVersion));
                if (info != null)
                {
                    installDir = info.DirectoryPath;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists every recorded version of an application in stored order, duplicates included.
        /// Returns false when the name has no entries.
        /// </summary>
        public static bool GetInstallVersions(this PreferenceSUData data, string appName, out string[] versions)
        {
            versions = null;
            var infoList = data.InstallDirectory.FindAll(info => appName == info.AppName);
            if (infoList == null || !infoList.Any())
            {
                return false;
            }

            versions = infoList.ConvertAll(_ => (_ as PreferenceSUData.AppInstallDirectory).AppVersion).ToArray();
            return true;
        }

        /// <summary>
        /// The key names a directory setting without its suffix, so Working reads the
        /// WorkingDirectory property.
        /// </summary>
        public static bool ReadDirectoryPath(this PreferenceSUData data, string key, out string directory)
        {
            return (data.ReadSettings(key + "Directory", out directory));
        }

        /// <summary>
        /// The suffix is added the same way, so Scenario becomes ScenarioDirectory, which
        /// WriteSettings hands to WriteSettingsForSpecialKey.
        /// </summary>
        public static bool WriteDirectoryPath(this PreferenceSUData data, string key, string directory)
        {
            return (data.WriteSettings(key + "Directory", directory));
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes the caller makes reach data. The
        /// list is returned through the out parameter even when the result is false because it is
        /// empty.
        /// </summary>
        public static bool ReadScenarioDirectory(this PreferenceSUData data, out List<PreferenceSUData.ScenarioInfo> scenarios)
        {
            scenarios = data.ScenarioDirectoryList;
            return ((scenarios != null) && (scenarios.Any()));
        }

        /// <summary>
        /// Stores the given reference without copying or checking it, and always returns true.
        /// </summary>
        public static bool WriteScenarioDirectory(this PreferenceSUData data, List<PreferenceSUData.ScenarioInfo> scenarios)
        {
            data.ScenarioDirectoryList = scenarios;
            return true;
        }

        /// <summary>
        /// Reads preferences on translation as a string type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="cadId">The cad id</param>
        /// <param name="key">Specify a advanced option key</param>
        /// <param name="value">The advanced option value</param>
        /// <returns>Return true if it can read string, otherwise, return false.</returns>
        public static bool ReadTranslationSettings(this PreferenceSUData data, string cadId, string key, out string value)
        {
            // Reads one CAD id's entry from the dictionary property named CadIdTo plus key. For
            // example, the key DefaultCadVersion reads CadIdToDefaultCadVersion[cadId]. String,
            // bool, int and double dictionaries are supported, and the result is returned as text.
            value = null;

            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForRead(data, propertyName, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                // Each branch tests the dictionary's value type. A dictionary of any other value
                // type reaches the final false.
                if (target is Dictionary<string, string>)
                {
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out string stringValue))
                    {
                        value = stringValue;
                        // A stored null counts as missing.
                        return (value != null);
                    }
                    return false;
                }
                else if (target is Dictionary<string, bool>)
                {
                    if ((target as Dictionary<string, bool>).TryGetValue(cadId, out bool boolValue))
                    {
                        // Bool values come out as True or False.
                        value = boolValue.ToString();
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, int>)
                {
                    if ((target as Dictionary<string, int>).TryGetValue(cadId, out int intValue))
                    {
                        value = intValue.ToString();
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, double>)
                {
                    if ((target as Dictionary<string, double>).TryGetValue(cadId, out double doubleValue))
                    {
                        // The number is formatted with the current culture.
                        value = doubleValue.ToString();
                        return true;
                    }
                    return false;
                }

                // error case in member type
                return false;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Accepts a bool dictionary directly, or a string dictionary whose text bool.Parse
        /// accepts. Int and double dictionaries are refused.
        /// </summary>
        public static bool ReadTranslationBoolSettings(this PreferenceSUData data, string cadId, string key, out bool value)
        {
            value = false;

            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForRead(data, propertyName, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                if (target is Dictionary<string, bool>)
                {
                    if ((target as Dictionary<string, bool>).TryGetValue(cadId, out value))
                    {
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, string>)
                {
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out string stringValue))
                    {
                        // Null or unrecognised text throws, and the catch returns false with value
                        // left false.
                        value = bool.Parse(stringValue);
                        return true;
                    }
                    return false;
                }

                // error case in member type
                return false;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Accepts an int dictionary directly, or a string dictionary whose text int.Parse accepts.
        /// </summary>
        public static bool ReadTranslationIntegerSettings(this PreferenceSUData data, string cadId, string key, out int value)
        {
            value = 0;

            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForRead(data, propertyName, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                if (target is Dictionary<string, int>)
                {
                    if ((target as Dictionary<string, int>).TryGetValue(cadId, out value))
                    {
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, string>)
                {
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out string stringValue))
                    {
                        value = int.Parse(stringValue);
                        return true;
                    }
                    return false;
                }

                // error case in member type
                return false;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Accepts a double dictionary directly, or a string dictionary parsed with double.Parse
        /// under the current culture.
        /// </summary>
        public static bool ReadTranslationDoubleSettings(this PreferenceSUData data, string cadId, string key, out double value)
        {
            value = 0;

            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForRead(data, propertyName, out object target, out PropertyInfo prop))
                {
                    return false;
                }

                if (target is Dictionary<string, double>)
                {
                    if ((target as Dictionary<string, double>).TryGetValue(cadId, out value))
                    {
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, string>)
                {
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out string stringValue))
                    {
                        value = double.Parse(stringValue);
                        return true;
                    }
                    return false;
                }

                // error case in member type
                return false;

            }
            catch
            {  // key not found
            }

            return false;
        }


        /// <summary>
        /// Writes preferences on translation as a string type value.
        /// </summary>
        /// <param name="data">Extended member variale</param>
        /// <param name="cadId">The cad id</param>
        /// <param name="key">Specify a advanced option key</param>
        /// <param name="value">The advanced option value</param>
        /// <returns>Return true if it can write string, otherwise, return false.</returns>
        public static bool WriteTranslationSettings(this PreferenceSUData data, string cadId, string key, string value)
        {
            // Sets cadId's entry in the dictionary named CadIdTo plus key, adding or replacing it.
            // For typed dictionaries the text is parsed first. A failed parse throws before the
            // assignment, so the dictionary is unchanged and the result is false.
            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForWrite(data, propertyName, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                // Writes into the existing dictionary rather than replacing it. A property holding
                // null matches no dictionary type and returns false.
                var target = prop.GetValue(parent);
                if (target is Dictionary<string, string>)
                {
                    (target as Dictionary<string, string>)[cadId] = value;
                }
                else if (target is Dictionary<string, bool>)
                {
                    (target as Dictionary<string, bool>)[cadId] = bool.Parse(value);
                }
                else if (target is Dictionary<string, int>)
                {
                    (target as Dictionary<string, int>)[cadId] = int.Parse(value);
                }
                else if (target is Dictionary<string, double>)
                {
                    (target as Dictionary<string, double>)[cadId] = double.Parse(value);
                }
                else
                {
                    return false;
                }
                return true;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// An int dictionary takes the value directly; a string dictionary takes its ToString text.
        /// </summary>
        public static bool WriteTranslationIntegerSettings(this PreferenceSUData data, string cadId, string key, int value)
        {
            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForWrite(data, propertyName, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                var target = prop.GetValue(parent);
                if (target is Dictionary<string, int>)
                {
                    (target as Dictionary<string, int>)[cadId] = value;
                }
                else if (target is Dictionary<string, string>)
                {
                    (target as Dictionary<string, string>)[cadId] = value.ToString();
                }
                else
                {
                    return false;
                }
                return true;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// A bool dictionary takes the value directly; a string dictionary takes True or False.
        /// </summary>
        public static bool WriteTranslationBoolSettings(this PreferenceSUData data, string cadId, string key, bool value)
        {
            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForWrite(data, propertyName, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                var target = prop.GetValue(parent);
                if (target is Dictionary<string, bool>)
                {
                    (target as Dictionary<string, bool>)[cadId] = value;
                }
                else if (target is Dictionary<string, string>)
                {
                    (target as Dictionary<string, string>)[cadId] = value.ToString();
                }
                else
                {
                    return false;
                }
                return true;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// A double dictionary takes the value directly; a string dictionary takes its
        /// current-culture text.
        /// </summary>
        public static bool WriteTranslationDoubleSettings(this PreferenceSUData data, string cadId, string key, double value)
        {
            string propertyName = "CadIdTo" + key;
            try
            {
                if (!GetMemberFromKeyForWrite(data, propertyName, out object parent, out PropertyInfo prop))
                {
                    return false;
                }

                var target = prop.GetValue(parent);
                if (target is Dictionary<string, double>)
                {
                    (target as Dictionary<string, double>)[cadId] = value;
                }
                else if (target is Dictionary<string, string>)
                {
                    (target as Dictionary<string, string>)[cadId] = value.ToString();
                }
                else
                {
                    return false;
                }
                return true;

            }
            catch
            {  // key not found
            }

            return false;
        }

        /// <summary>
        /// Merges newData into data property by property. Strings and nullable values are copied
        /// only when newData holds one, while plain int, bool and double are always copied.
        /// Dictionaries gain or update entries but lose none. Install entries are appended only for
        /// new name and version pairs. The scenario list is replaced when
        /// IsUpdatedScenarioDirectory reports a change, and CAD configurations are merged one by
        /// one. Each property has its own try, so a failure skips only that property.
        /// </summary>
        public static bool OverwriteSettings(this PreferenceSUData data, PreferenceSUData newData)
        {
            PropertyInfo[] properties = newData.GetType().GetProperties();
            foreach (var prop in properties)
            {
                try
                {
                    if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        // A null string in newData means keep the current value.
                        if (!(prop.GetValue(newData) is string newValue))
                        {
                            continue;
                        }

                        prop.SetValue(data, newValue);
                    }
                    else if (  (prop.PropertyType.Name == typeof(int).Name)
                            || (prop.PropertyType.Name == typeof(bool).Name)
                            || (prop.PropertyType.Name == typeof(double).Name))
                    {
                        // Non-nullable values have no unset state, so newData's value always
                        // replaces the current one, even a default such as 0 or false.
                        prop.SetValue(data, prop.GetValue(newData));
                    }
                    else if ((prop.PropertyType.Name == typeof(int?).Name)
                          && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name))
                    {
                        // The is test fails for an int? without a value, which keeps the current
                        // value. The bool? and double? branches below follow the same rule.
                        if (!(prop.GetValue(newData) is int newValue))
                        {
                            continue;
                        }

                        prop.SetValue(data, newValue);
                    }
                    else if ((prop.PropertyType.Name == typeof(bool?).Name)
                          && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name))
                    {
                        if (!(prop.GetValue(newData) is bool newValue))
                        {
                            continue;
                        }

                        prop.SetValue(data, newValue);
                    }
                    else if ((prop.PropertyType.Name == typeof(double?).Name)
                          && (Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name))
                    {
                        if (!(prop.GetValue(newData) is double newValue))
                        {
                            continue;
                        }

                        prop.SetValue(data, newValue);
                    }
                    else if (prop.GetValue(newData) is Dictionary<string, string> newDict)
                    {
                        // Entries are written into data's existing dictionary. If that dictionary
                        // is null, the indexer throws and the catch skips this property.
                        var oldDict = prop.GetValue(data) as Dictionary<string, string>;

                        // A null value from newData is copied as null too. Keys that newData lacks
                        // keep their current values.
                        foreach(var newKeyValue in newDict)
                        {
                            // add new or update
                            oldDict[newKeyValue.Key] = newKeyValue.Value;
                        }
                    }
                    else if (prop.GetValue(newData) is Dictionary<string, bool> newDictBoolValue)
                    {
                        var oldDictBoolValue = prop.GetValue(data) as Dictionary<string, bool>;

                        foreach (var newKeyValue in newDictBoolValue)
                        {
                            // add new or update
                            oldDictBoolValue[newKeyValue.Key] = newKeyValue.Value;
                        }
                    }
                    else if (prop.GetValue(newData) is Dictionary<string, int> newDictIntValue)
                    {
                        var oldDictIntValue = prop.GetValue(data) as Dictionary<string, int>;

                        foreach (var newKeyValue in newDictIntValue)
                        {
                            // add new or update
                            oldDictIntValue[newKeyValue.Key] = newKeyValue.Value;
                        }
                    }
                    else if (prop.GetValue(newData) is Dictionary<string, double> newDictDoubleValue)
                    {
                        var oldDictDoubleValue = prop.GetValue(data) as Dictionary<string, double>;

                        foreach (var newKeyValue in newDictDoubleValue)
                        {
                            // add new or update
                            oldDictDoubleValue[newKeyValue.Key] = newKeyValue.Value;
                        }
                    }
                    else if (prop.GetValue(newData) is List<PreferenceSUData.AppInstallDirectory> newApps)
                    {
                        // Entries are matched by AppName and AppVersion. An entry that already
                        // exists keeps its current directory path, even if newData's differs.
                        var oldApps = prop.GetValue(data) as List<PreferenceSUData.AppInstallDirectory>;

                        foreach (var newApp in newApps)
                        {
                            if (oldApps.Find(_elem => (_elem.AppName == newApp.AppName)
                                                   && (_elem.AppVersion == newApp.AppVersion)) == null)
                            {
                                oldApps.Add(newApp); // new or overwrite
                            }
                            else
                            {
                                ; // this elem is already registered.
                            }
                        }
                    }
                    else if (prop.GetValue(newData) is List<PreferenceSUData.ScenarioInfo> newScenarios)
                    {
                        // The new list instance replaces the old one only when it is non-empty and
                        // differs in some position by label or path.
                        if (IsUpdatedScenarioDirectory(prop.GetValue(data) as List<PreferenceSUData.ScenarioInfo>,
                                                       newScenarios))
                        {
                            prop.SetValue(data, newScenarios);
                        }
                    }
                    else if (prop.GetValue(newData) is List<PreferenceSUData.CadConfiguration> newCadConfigurations)
                    {
                        var oldConfigurations = prop.GetValue(data) as List<PreferenceSUData.CadConfiguration>;

                        foreach (var newConfig in newCadConfigurations)
                        {
                            var oldConfig = oldConfigurations.Find(_config => (_config.CadId == newConfig.CadId)
                                                                           && (_config.ElVersion == newConfig.ElVersion));
                            // A configuration not yet present is added as a new object constructed
                            // from newConfig. Parameters whose value is null or empty are dropped,
                            // since those values mean removal.
                            if (oldConfig == null)
                            {
                                var configuration = new PreferenceSUData.CadConfiguration(newConfig)
                                {
                                    ParameterDictionary = newConfig.ParameterDictionary
                                                                    .Where(item => !string.IsNullOrEmpty(item.Value))
                                                                    .ToDictionary(item => item.Key, item => item.Value)
                                };
                                oldConfigurations.Add(configuration); // new or overwrite
                            }
                            else
                            {
                                // CadConfiguration  // ParameterDictionary
                                PropertyInfo[] configProperties = newConfig.GetType().GetProperties();
                                // For an existing configuration, each public property except CadId
                                // and ElVersion is merged. Strings and nullables are copied only
                                // when set, plain int, bool and double always, and the parameter
                                // dictionary is merged key by key.
                                foreach (var configProp in configProperties)
                                {
                                    if (configProp.Name == "CadId"
                                        || configProp.Name == "ElVersion")
                                    {
                                        continue;
                                    }

                                    if (configProp.PropertyType.Name == typeof(string).Name)
                                    {
                                        if (!(configProp.GetValue(newConfig) is string newValue))
                                        {
                                            continue;
                                        }

                                        configProp.SetValue(oldConfig, newValue);
                                    }
                                    else if ((configProp.PropertyType.Name == typeof(int).Name)
                                      || (configProp.PropertyType.Name == typeof(bool).Name)
                                      || (configProp.PropertyType.Name == typeof(double).Name))
                                    {
                                        configProp.SetValue(oldConfig, configProp.GetValue(newConfig));
                                    }
                                    else if ((configProp.PropertyType.Name == typeof(int?).Name)
                                      && (Nullable.GetUnderlyingType(configProp.PropertyType).Name == typeof(int).Name))
                                    {
                                        if (!(configProp.GetValue(newConfig) is int newValue))
                                        {
                                            continue;
                                        }

                                        configProp.SetValue(oldConfig, newValue);
                                    }
                                    else if ((configProp.PropertyType.Name == typeof(bool?).Name)
                                          && (Nullable.GetUnderlyingType(configProp.PropertyType).Name == typeof(bool).Name))
                                    {
                                        if (!(configProp.GetValue(newConfig) is bool newValue))
                                        {
                                            continue;
                                        }

                                        configProp.SetValue(oldConfig, newValue);
                                    }
                                    else if ((configProp.PropertyType.Name == typeof(double?).Name)
                                          && (Nullable.GetUnderlyingType(configProp.PropertyType).Name == typeof(double).Name))
                                    {
                                        if (!(configProp.GetValue(newConfig) is double newValue))
                                        {
                                            continue;
                                        }

                                        configProp.SetValue(oldConfig, newValue);
                                    }
                                    else if (configProp.GetValue(newConfig) is Dictionary<string, string>)
                                    {
                                        var newParamDict = configProp.GetValue(newConfig) as Dictionary<string, string>;
                                        var oldParamDict = configProp.GetValue(oldConfig) as Dictionary<string, string>;

                                        foreach (var newKeyValue in newParamDict)
                                        {
                                            // A null or empty value removes the key here. This is
                                            // how the null markers produced by
                                            // CreateUpdatePreference take effect.
                                            if (string.IsNullOrEmpty(newKeyValue.Value))
                                            {
                                                // delete key
                                                if (oldParamDict.ContainsKey(newKeyValue.Key))
                                                {
                                                    oldParamDict.Remove(newKeyValue.Key);
                                                }
                                            }
                                            else
                                            {
                                                // add new or update
                                                oldParamDict[newKeyValue.Key] = newKeyValue.Value;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { 
                }
            }

            // Runs once after the loop and outside any try, so an exception from it reaches the
            // caller instead of being swallowed.
            data.OverwriteLogDirectoryParts(newData);

            return true;
        }

    }
}
