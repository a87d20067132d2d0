/*
 * Reads and writes preference values by name through reflection, and merges one preference object
 * into another. Plain settings are public properties reached by a '/' separated key path, and text
 * values are parsed into int, double or bool to match each property's type. Per CadId and version
 * values live in CadConfigurationList entries, each with typed properties and a
 * ParameterDictionary fallback, and translation values live in "CadIdTo"-prefixed dictionaries
 * keyed by CadId. Every public operation reports success as a bool and turns exceptions into
 * false. Cad writes append configurations to the shared list, and later reads, listings and merges
 * find them there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elysium.AsfalisLite.Model.DataStore;

namespace SettingUtilImpl
{
    /// <summary>
    /// Every lookup reflects over the runtime type of this or of the configuration, so properties
    /// declared in a subclass are also reachable by key.
    /// </summary>
    public class PreferenceCUDataV1 : PreferenceCUDataBase
    {
        /// <summary>
        /// A read needs a non-null final value. A property that exists but holds null reports
        /// false.
        /// </summary>
        private bool GetMemberFromKeyForRead(string key, out object target, out PropertyInfo prop)
        {
            // The owner of the last property is not needed for a read, so it is dropped here.
            object parent;
            if (!this.GetMemberFromKey(key, out parent, out target, out prop))
            {
                // A missing property or a broken path has already been turned into false by
                // GetMemberFromKey.
                return false;
            }

            // Callers go on to call target.ToString or unbox target, so a null final value must be
            // refused here rather than throw later.
            return target != null;
        }

        /// <summary>
        /// A write needs only the object that owns the last property, so the final value may be
        /// null.
        /// </summary>
        private bool GetMemberFromKeyForWrite(string key, out object parent, out PropertyInfo prop)
        {
            // The current value is irrelevant for a write, because it is replaced through prop on
            // parent.
            object target;
            if (!this.GetMemberFromKey(key, out parent, out target, out prop))
            {
                // Without a resolved property there is nothing to call SetValue on.
                return false;
            }

            // Callers pass parent as the instance to SetValue, so it must be an object.
            return parent != null;
        }

        /// <summary>
        /// Walks a '/' separated path of public property names from this object. For example "A/B"
        /// ends with parent set to the value of A, prop set to B, and target set to the value of B.
        /// Any segment that names no property gives false. A null midway makes the next GetType
        /// call throw, and the catch turns that into false.
        /// </summary>
        private bool GetMemberFromKey(string key, out object parent, out object target, out PropertyInfo prop)
        {
            // Out parameters are set before the try, so every false return, including the one from
            // the catch, leaves them null.
            parent = null;
            target = null;
            prop = null;
            try
            {
                // An empty key yields one empty segment. GetProperty then finds nothing, so the
                // result is false.
                string[] keyNameList = key.Split('/');
                // The walk starts at this, so the first segment is a property of this object's
                // runtime type.
                object currentParent = this;
                // currentTarget starts as this so that the first loop pass copies it into
                // currentParent.
                object currentTarget = this;
                // currentProp stays null only if the loop never runs, which Split cannot cause.
                PropertyInfo currentProp = null;

                // Example for "A/B/C": pass one reads A on this, pass two reads B on A's value,
                // pass three reads C on B's value, leaving parent as B's value.
                foreach (string property in keyNameList)
                {
                    // Each pass moves one level down, so the value read on the previous pass
                    // becomes the owner for this lookup.
                    currentParent = currentTarget;
                    // GetProperty matches the name case-sensitively among public properties, so
                    // "a" does not find "A". An ambiguous match throws and ends in false.
                    currentProp = currentParent.GetType().GetProperty(property);
                    if (currentProp == null)
                    {
                        // The outputs stay null because the early return skips the assignments
                        // below.
                        return false;
                    }

                    // GetValue is called on every segment, including the last, so the caller also
                    // gets the final value. An indexed property throws here and gives false.
                    currentTarget = currentProp.GetValue(currentParent, null);
                }

                // The outputs are written only after the whole path resolved, so a caller never
                // sees a half-walked result.
                parent = currentParent;
                target = currentTarget;
                prop = currentProp;

            }
            catch
            {
                // Any throw in the walk, such as a null midway or a throwing getter, is reported
                // as "not found" and not passed on.
                return false;
            }

            // Split returns at least one segment, so reaching here means the loop ran and prop was
            // found.
            return prop != null;
        }

        /// <summary>
        /// Returns the value of any property type as its ToString text, so an int 5 reads as "5"
        /// and a bool true as "True".
        /// </summary>
        public bool ReadSettings(string key, out string value)
        {
            // value stays null on every false path, so callers may test it as well as the result.
            value = null;
            try
            {
                object target;
                PropertyInfo prop;
                if (!this.GetMemberFromKeyForRead(key, out target, out prop))
                {
                    // A missing key and a null value both report false here.
                    return false;
                }

                // ToString runs in the try, so a throwing override gives false instead of an
                // exception.
                value = target.ToString();
            }
            catch
            {
                // Any exception leaves value null, because the assignment above did not complete.
                return false;
            }

            // ToString on a non-null target is expected to give text, so this is true on every
            // successful read.
            return value != null;
        }

        /// <summary>
        /// Reads a flag that may be stored either as a real bool or as its text form.
        /// </summary>
        public bool ReadBoolSettings(string key, out bool value)
        {
            // value is false whenever the result is false.
            value = false;
            try
            {
                object target;
                PropertyInfo prop;
                if (!this.GetMemberFromKeyForRead(key, out target, out prop))
                {
                    // A null bool? property is refused here, before any conversion.
                    return false;
                }

                // Type checks compare only the short type Name. A string property is parsed from
                // text; any other type is cast straight from the boxed value. A cast to the wrong
                // type throws, and the catch reports false.
                if(prop.PropertyType.Name == typeof(string).Name)
                {
                    // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                    // white space. Other text throws, which gives false.
                    value = bool.Parse(target.ToString());
                }
                else
                {
                    // Unboxing needs the exact boxed type. A bool? holding a value boxes as a
                    // plain bool, so it passes, while an int property throws and gives false.
                    value = (bool)target;
                }
            }
            catch
            {
                // value keeps its earlier false, because an assignment that throws never
                // completes.
                return false;
            }

            // Reached only when one of the two conversions gave a value.
            return true;
        }

        /// <summary>
        /// Reads a double that may be stored as a double, a double? or as text.
        /// </summary>
        public bool ReadDoubleSettings(string key, out double value)
        {
            // value is 0 whenever the result is false.
            value = 0;
            try
            {
                object target;
                PropertyInfo prop;
                if (!this.GetMemberFromKeyForRead(key, out target, out prop))
                {
                    // A null double? property is rejected here, before any unboxing.
                    return false;
                }

                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // double.Parse and the ToString calls use the current culture, so a value
                    // written under one decimal separator may fail to parse under another.
                    value = double.Parse(target.ToString());
                }
                else
                {
                    // An int or float property does not unbox as double and ends in false, so only
                    // double and double? properties are read directly.
                    value = (double)target;
                }
            }
            catch
            {
                // value stays 0 after a failed parse or cast.
                return false;
            }

            // Reached only when one of the two conversions gave a value.
            return true;
        }

        /// <summary>
        /// Reads an int that may be stored as an int, an int? or as text.
        /// </summary>
        public bool ReadIntegerSettings(string key, out int value)
        {
            // value is 0 whenever the result is false.
            value = 0;
            try
            {
                object target;
                PropertyInfo prop;
                if (!this.GetMemberFromKeyForRead(key, out target, out prop))
                {
                    // A null int? property is rejected here, before any unboxing.
                    return false;
                }

                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // int.Parse accepts only whole numbers in range: "12" gives 12, while "12.0"
                    // or "3000000000" throws and ends in false.
                    value = int.Parse(target.ToString());
                }
                else
                {
                    // A long, short or double property fails this unboxing and reports false,
                    // since no widening or narrowing is attempted.
                    value = (int)target;
                }
            }
            catch
            {
                // value stays 0 after a failed parse or cast.
                return false;
            }

            // Reached only when one of the two conversions gave a value.
            return true;
        }

        /// <summary>
        /// Stores text into a property after converting it to the property's type. For example "42"
        /// into an int property sets 42, and "42" into a string property sets "42".
        /// </summary>
        public bool WriteSettings(string key, string value)
        {
            try
            {
                object parent;
                PropertyInfo prop;
                // The final property may currently hold null; only the object that owns it must
                // exist.
                if (!this.GetMemberFromKeyForWrite(key, out parent, out prop))
                {
                    // An unknown key reports false without changing anything.
                    return false;
                }

                // The nullable branches compare against typeof(int?).Name, which is "Nullable`1".
                // Any Nullable<T> passes that first test, and the underlying type check then picks
                // the right parser. Properties of any other type are refused with false.
                if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // A string property takes value as given, so a null value clears the setting.
                    prop.SetValue(parent, value, null);
                }
                else if (prop.PropertyType.Name == typeof(int).Name
                    || (prop.PropertyType.Name == typeof(int?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name))
                {
                    // Parse failures throw and end in false, leaving the property unchanged.
                    prop.SetValue(parent, int.Parse(value), null);
                }
                else if (prop.PropertyType.Name == typeof(double).Name
                    || (prop.PropertyType.Name == typeof(double?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name))
                {
                    // double.Parse uses the current culture, and a null value throws
                    // ArgumentNullException, which ends in false.
                    prop.SetValue(parent, double.Parse(value), null);
                }
                else if (prop.PropertyType.Name == typeof(bool).Name
                    || (prop.PropertyType.Name == typeof(bool?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name))
                {
                    // bool.Parse refuses text such as "1" or "yes", which ends in false without a
                    // change.
                    prop.SetValue(parent, bool.Parse(value), null);
                }
                else
                {
                    // Enum, long, float, collection and other property types are not converted and
                    // are left as they were.
                    return false;
                }
            }
            catch
            {
                // Covers parse failures as well as a setter that throws or a property without a
                // setter.
                return false;
            }

            // true means the setter was called, not that the stored value differs from before.
            return true;
        }

        /// <summary>
        /// Stores an int into a property of a compatible type.
        /// </summary>
        public bool WriteIntegerSettings(string key, int value)
        {
            try
            {
                object parent;
                PropertyInfo prop;
                // A null current value is fine here, because only the owner is needed.
                if (!this.GetMemberFromKeyForWrite(key, out parent, out prop))
                {
                    // An unknown key reports false without changing anything.
                    return false;
                }

                // An int may be stored into an int, an int? or a string property. A double or bool
                // property is refused rather than converted.
                if (prop.PropertyType.Name == typeof(int).Name
                    || (prop.PropertyType.Name == typeof(int?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name))
                {
                    // A boxed int is accepted by SetValue for an int? property as well as for an
                    // int property.
                    prop.SetValue(parent, value, null);
                }
                else if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // The number is stored as text in the current culture, for example -5 becomes
                    // "-5", which ReadIntegerSettings can parse back.
                    prop.SetValue(parent, value.ToString(), null);
                }
                else
                {
                    // No conversion into double, long or other numeric types is made.
                    return false;
                }
            }
            catch
            {
                // A property without a setter or a throwing setter ends here.
                return false;
            }

            // true means the setter was called on the owner.
            return true;
        }

        /// <summary>
        /// Stores a bool into a bool, a bool? or a string property.
        /// </summary>
        public bool WriteBoolSettings(string key, bool value)
        {
            try
            {
                object parent;
                PropertyInfo prop;
                // A null current value is fine, because only the owner is needed.
                if (!this.GetMemberFromKeyForWrite(key, out parent, out prop))
                {
                    // An unknown key reports false without changing anything.
                    return false;
                }

                if (prop.PropertyType.Name == typeof(bool).Name
                    || (prop.PropertyType.Name == typeof(bool?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name))
                {
                    // A boxed bool fits both bool and bool? properties.
                    prop.SetValue(parent, value, null);
                }
                else if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // bool.ToString gives "True" or "False", which ReadBoolSettings' bool.Parse
                    // accepts back.
                    prop.SetValue(parent, value.ToString(), null);
                }
                else
                {
                    // int and other non-bool, non-string properties are left unchanged.
                    return false;
                }
            }
            catch
            {
                // A property without a setter or a throwing setter ends here.
                return false;
            }

            // true means the setter was called on the owner.
            return true;
        }

        /// <summary>
        /// Stores a double into a double, a double? or a string property.
        /// </summary>
        public bool WriteDoubleSettings(string key, double value)
        {
            try
            {
                object parent;
                PropertyInfo prop;
                // A null current value is fine, because only the owner is needed.
                if (!this.GetMemberFromKeyForWrite(key, out parent, out prop))
                {
                    // An unknown key reports false without changing anything.
                    return false;
                }

                if (prop.PropertyType.Name == typeof(double).Name
                    || (prop.PropertyType.Name == typeof(double?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name))
                {
                    // An int property is not set from a double, which keeps the fractional part
                    // from being silently lost.
                    prop.SetValue(parent, value, null);
                }
                else if (prop.PropertyType.Name == typeof(string).Name)
                {
                    // Text is written in the current culture, for example 1.5 may become "1,5",
                    // and ReadDoubleSettings parses it back only under a matching culture.
                    prop.SetValue(parent, value.ToString(), null);
                }
                else
                {
                    // Properties of any other type are refused.
                    return false;
                }
            }
            catch
            {
                // A property without a setter or a throwing setter ends here.
                return false;
            }

            // true means the setter was called on the owner.
            return true;
        }

        /// <summary>
        /// Reads one value for a CadId and version pair, from a typed property first and the
        /// parameter dictionary second.
        /// </summary>
        public bool ReadCadSettings(string cadId, string cadVersion, string key, out string value)
        {
            // value is null whenever no configuration is found or the lookup throws.
            value = null;

            // Configurations are found by CadId and ElVersion. The first match wins if the list
            // holds duplicates. When no configuration exists, a read returns false.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                // String == compares ordinally and case-sensitively, so "v1" and "V1" are
                // different versions. A null id matches only configurations whose CadId is null.
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });

            // A read never creates a configuration; only the Write methods add one.
            if (cadConfig == null)
                return false;

            try
            {
                // Lookup order matters: a typed property on the configuration shadows a
                // ParameterDictionary entry of the same name, so a parameter named like a property
                // is never reached here.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                // A null key makes GetProperty throw, and the catch returns false.
                if (paramInfo != null)
                {
                    // A null property value makes ToString throw, and the catch returns false.
                    value = paramInfo.GetValue(cadConfig, null).ToString();
                    // Any property type is returned as its text, matching how ReadSettings treats
                    // top-level properties.
                    return true;
                }

                // A stored empty or null parameter reports false, although value then holds that
                // text.
                if (cadConfig.ParameterDictionary.TryGetValue(key, out value))
                {
                    // A null ParameterDictionary makes TryGetValue throw, which the catch turns
                    // into false.
                    return string.IsNullOrEmpty(value) == false;
                }
            }
            catch
            {
                // value may hold a partly read result only on the dictionary path, where
                // TryGetValue has already set it.
                return false;
            }

            // Reached when the key is neither a property nor a dictionary entry, and TryGetValue
            // has then left value null.
            return false;
        }

        /// <summary>
        /// Reads an int for a CadId and version pair, accepting typed int values or text on either
        /// path.
        /// </summary>
        public bool ReadCadIntegerSettings(string cadId, string cadVersion, string key, out int value)
        {
            // value is 0 whenever the result is false.
            value = 0;

            // Both the id and the version must match exactly; the first match is used.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });

            // A missing configuration reports false, and no configuration is created.
            if (cadConfig == null)
                return false;

            try
            {
                // Typed properties are tried before the dictionary, as in ReadCadSettings.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // String properties are parsed; other properties are unboxed directly, and
                        // a type mismatch throws into the catch.
                        value = int.Parse(paramInfo.GetValue(cadConfig, null).ToString());
                    }
                    else
                    {
                        // A null int? property value makes this unboxing throw, and the catch
                        // returns false. An int? holding a value unboxes normally.
                        value = (int)paramInfo.GetValue(cadConfig, null);
                    }
                    // The dictionary is not consulted once a property of that name exists, even if
                    // the property read failed.
                    return true;
                }

                string valueAsString;
                if (cadConfig.ParameterDictionary.TryGetValue(key, out valueAsString))
                {
                    // Unlike ReadCadSettings, an empty stored string is not reported quietly;
                    // int.Parse throws and the catch gives false.
                    value = int.Parse(valueAsString);
                    // Reached only when the stored text parsed as a whole number.
                    return true;
                }
            }
            catch
            {
                // value stays 0, because the assignments that throw never complete.
                return false;
            }

            // Neither a property nor a dictionary entry matched the key.
            return false;
        }

        /// <summary>
        /// Reads a flag for a CadId and version pair from a property or from dictionary text.
        /// </summary>
        public bool ReadCadBoolSettings(string cadId, string cadVersion, string key, out bool value)
        {
            // value is false whenever the result is false.
            value = false;

            // Both the id and the version must match exactly; the first match is used.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });

            // A missing configuration reports false, and no configuration is created.
            if (cadConfig == null)
                return false;

            try
            {
                // Typed properties are tried before the dictionary, as in ReadCadSettings.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // A null string property value makes ToString throw here, which reports
                        // false.
                        value = bool.Parse(paramInfo.GetValue(cadConfig, null).ToString());
                    }
                    else
                    {
                        // A bool? holding a value boxes as bool and unboxes here; a null one
                        // throws and reports false.
                        value = (bool)paramInfo.GetValue(cadConfig, null);
                    }
                    // The dictionary is not consulted once a property of that name exists.
                    return true;
                }

                string valueAsString;
                if (cadConfig.ParameterDictionary.TryGetValue(key, out valueAsString))
                {
                    // Dictionary text is parsed the same way as a string property, so only "True"
                    // or "False" in any case is accepted.
                    value = bool.Parse(valueAsString);
                    // Reached only when the stored text parsed as a flag.
                    return true;
                }
            }
            catch
            {
                // value stays false after a failed parse or unboxing.
                return false;
            }

            // Neither a property nor a dictionary entry matched the key.
            return false;
        }

        /// <summary>
        /// Reads a double for a CadId and version pair from a property or from dictionary text.
        /// </summary>
        public bool ReadCadDoubleSettings(string cadId, string cadVersion, string key, out double value)
        {
            // value is 0.0 whenever the result is false.
            value = 0.0;

            // Both the id and the version must match exactly; the first match is used.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });

            // A missing configuration reports false, and no configuration is created.
            if (cadConfig == null)
                return false;

            try
            {
                // Typed properties are tried before the dictionary, as in ReadCadSettings.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // Parsing uses the current culture, so the text must use the local decimal
                        // separator.
                        value = double.Parse(paramInfo.GetValue(cadConfig, null).ToString());
                    }
                    else
                    {
                        // An int or float property fails this unboxing and reports false.
                        value = (double)paramInfo.GetValue(cadConfig, null);
                    }
                    // The dictionary is not consulted once a property of that name exists.
                    return true;
                }

                string valueAsString;
                if (cadConfig.ParameterDictionary.TryGetValue(key, out valueAsString))
                {
                    // Dictionary text written by WriteCadDoubleSettings under the same culture
                    // parses back here.
                    value = double.Parse(valueAsString);
                    // Reached only when the stored text parsed as a double.
                    return true;
                }
            }
            catch
            {
                // value stays 0.0 after a failed parse or unboxing.
                return false;
            }

            // Neither a property nor a dictionary entry matched the key.
            return false;
        }

        /// <summary>
        /// A write creates and appends a configuration for an unknown CadId and version pair before
        /// trying the key. The new entry stays in the list even if the write then fails.
        /// </summary>
        public bool WriteCadSettings(string cadId, string cadVersion, string key, string value)
        {
            // The same exact match on CadId and ElVersion as in the reads, so a value written here
            // is found by the Read methods with the same pair.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });
            if (cadConfig == null)
            {
                // The new configuration carries only its ids, and every other member keeps
                // whatever the constructor gives it.
                cadConfig = new PreferenceDataV1.CadConfiguration();
                cadConfig.CadId = cadId;
                cadConfig.ElVersion = cadVersion;

                // The entry is appended before the key is tried, so even a refused write leaves
                // the pair visible to ReadCadId and ReadCadVersion.
                this.CadConfigurationList.Add(cadConfig);
            }

            try
            {
                // A null key makes GetProperty throw, and the catch returns false.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    // A property of a type not listed here is not set and reports false.
                    if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // String properties take value as given, including null.
                        paramInfo.SetValue(cadConfig, value, null);
                    }
                    else if (paramInfo.PropertyType.Name == typeof(int).Name
                        || (paramInfo.PropertyType.Name == typeof(int?).Name
                            && Nullable.GetUnderlyingType(paramInfo.PropertyType).Name == typeof(int).Name))
                    {
                        // int.Parse failures throw, leaving the property unchanged and the result
                        // false.
                        paramInfo.SetValue(cadConfig, int.Parse(value), null);
                    }
                    else if (paramInfo.PropertyType.Name == typeof(double).Name
                        || (paramInfo.PropertyType.Name == typeof(double?).Name
                            && Nullable.GetUnderlyingType(paramInfo.PropertyType).Name == typeof(double).Name))
                    {
                        // double.Parse uses the current culture.
                        paramInfo.SetValue(cadConfig, double.Parse(value), null);
                    }
                    else if (paramInfo.PropertyType.Name == typeof(bool).Name
                        || (paramInfo.PropertyType.Name == typeof(bool?).Name
                            && Nullable.GetUnderlyingType(paramInfo.PropertyType).Name == typeof(bool).Name))
                    {
                        // Only "True" or "False", in any case and with surrounding white space,
                        // are accepted.
                        paramInfo.SetValue(cadConfig, bool.Parse(value), null);
                    }
                    else
                    {
                        return false;
                    }
                    // Reached only after one of the typed setters ran.
                    return true;
                }

                // Keys that match no property go into ParameterDictionary as raw text, with no
                // type check.
                cadConfig.ParameterDictionary[key] = value;
                // The indexer adds a new key or replaces the text of an existing one, so the last
                // write for a key wins.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception; the created configuration, if any, is not removed.
            return false;
        }

        /// <summary>
        /// Stores an int for a CadId and version pair, creating the configuration if needed.
        /// </summary>
        public bool WriteCadIntegerSettings(string cadId, string cadVersion, string key, int value)
        {
            // Both the id and the version must match exactly; the first match is used.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });
            if (cadConfig == null)
            {
                // The new configuration carries only its ids until the write below succeeds.
                cadConfig = new PreferenceDataV1.CadConfiguration();
                cadConfig.CadId = cadId;
                cadConfig.ElVersion = cadVersion;

                // The entry is appended before the key is tried, so even a refused write leaves it
                // in the list.
                this.CadConfigurationList.Add(cadConfig);
            }

            try
            {
                // A null key makes GetProperty throw, and the catch returns false.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    if (paramInfo.PropertyType.Name == typeof(int).Name
                        || (paramInfo.PropertyType.Name == typeof(int?).Name
                            && Nullable.GetUnderlyingType(paramInfo.PropertyType).Name == typeof(int).Name))
                    {
                        // The boxed int fits both int and int? properties.
                        paramInfo.SetValue(cadConfig, value, null);
                    }
                    else if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // A string property gets the number's text in the current culture.
                        paramInfo.SetValue(cadConfig, value.ToString(), null);
                    }
                    else
                    {
                        // A property of another type refuses the write. The configuration created
                        // above still remains.
                        return false;
                    }
                    // Reached only after one of the two setters ran.
                    return true;
                }

                // Dictionary entries always hold text, so numbers and flags are stored through
                // ToString in the current culture.
                cadConfig.ParameterDictionary[key] = value.ToString();
                // Stored text is parsed back by ReadCadIntegerSettings.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception, such as a setter that throws.
            return false;
        }

        /// <summary>
        /// Stores a flag for a CadId and version pair, creating the configuration if needed.
        /// </summary>
        public bool WriteCadBoolSettings(string cadId, string cadVersion, string key, bool value)
        {
            // Both the id and the version must match exactly; the first match is used.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });
            if (cadConfig == null)
            {
                // The new configuration carries only its ids until the write below succeeds.
                cadConfig = new PreferenceDataV1.CadConfiguration();
                cadConfig.CadId = cadId;
                cadConfig.ElVersion = cadVersion;

                // The entry is appended before the key is tried, so even a refused write leaves it
                // in the list.
                this.CadConfigurationList.Add(cadConfig);
            }

            try
            {
                // A null key makes GetProperty throw, and the catch returns false.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    if (paramInfo.PropertyType.Name == typeof(bool).Name
                        || (paramInfo.PropertyType.Name == typeof(bool?).Name
                            && Nullable.GetUnderlyingType(paramInfo.PropertyType).Name == typeof(bool).Name))
                    {
                        // The boxed bool fits both bool and bool? properties.
                        paramInfo.SetValue(cadConfig, value, null);
                    }
                    else if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // A string property gets "True" or "False".
                        paramInfo.SetValue(cadConfig, value.ToString(), null);
                    }
                    else
                    {
                        // A property of another type refuses the write; the configuration created
                        // above remains.
                        return false;
                    }
                    // Reached only after one of the two setters ran.
                    return true;
                }

                // "True" or "False" stored here is read back by ReadCadBoolSettings through
                // bool.Parse.
                cadConfig.ParameterDictionary[key] = value.ToString();
                // The indexer adds the key or replaces its earlier text.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception, such as a setter that throws.
            return false;
        }

        /// <summary>
        /// Stores a double for a CadId and version pair, creating the configuration if needed.
        /// </summary>
        public bool WriteCadDoubleSettings(string cadId, string cadVersion, string key, double value)
        {
            // Both the id and the version must match exactly; the first match is used.
            PreferenceDataV1.CadConfiguration cadConfig = this.CadConfigurationList.Find(delegate (PreferenceDataV1.CadConfiguration config)
            {
                return config.CadId == cadId && config.ElVersion == cadVersion;
            });
            if (cadConfig == null)
            {
                // The new configuration carries only its ids until the write below succeeds.
                cadConfig = new PreferenceDataV1.CadConfiguration();
                cadConfig.CadId = cadId;
                cadConfig.ElVersion = cadVersion;

                // The entry is appended before the key is tried, so even a refused write leaves it
                // in the list.
                this.CadConfigurationList.Add(cadConfig);
            }

            try
            {
                // A null key makes GetProperty throw, and the catch returns false.
                PropertyInfo paramInfo = cadConfig.GetType().GetProperty(key);
                if (paramInfo != null)
                {
                    if (paramInfo.PropertyType.Name == typeof(double).Name
                        || (paramInfo.PropertyType.Name == typeof(double?).Name
                            && Nullable.GetUnderlyingType(paramInfo.PropertyType).Name == typeof(double).Name))
                    {
                        // The boxed double fits both double and double? properties, but not float
                        // or int.
                        paramInfo.SetValue(cadConfig, value, null);
                    }
                    else if (paramInfo.PropertyType.Name == typeof(string).Name)
                    {
                        // A string property gets the number's text in the current culture.
                        paramInfo.SetValue(cadConfig, value.ToString(), null);
                    }
                    else
                    {
                        // A property of another type refuses the write; the configuration created
                        // above remains.
                        return false;
                    }
                    // Reached only after one of the two setters ran.
                    return true;
                }

                // The text is written under the current culture, and ReadCadDoubleSettings parses
                // it back under the same culture.
                cadConfig.ParameterDictionary[key] = value.ToString();
                // The indexer adds the key or replaces its earlier text.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception, such as a setter that throws.
            return false;
        }

        /// <summary>
        /// Returns each CadId once, in first-seen order. Ids from stored configurations come first,
        /// followed by ids that have only a default version in CadIdToDefaultCadVersion.
        /// </summary>
        public bool ReadCadId(out string[] cadIds)
        {
            // On a false result cadIds is an empty array, not null, because the assignment below
            // always runs.
            cadIds = null;

            // Example: configurations (X,1), (X,2), (Y,1) and default keys Z and X give [X, Y, Z].
            List<string> cadIdList = new List<string>();
            // base.CadConfigurationList is the same list that the Cad Write methods append to.
            foreach (PreferenceDataV1.CadConfiguration config in base.CadConfigurationList)
            {
                // Find returns null for a missing string, so the test means "not yet added". An id
                // that is itself null would be added again on every pass.
                if (cadIdList.Find(delegate (string cadId)
                {
                    return cadId == config.CadId;
                }) == null)
                {
                    cadIdList.Add(config.CadId);
                }
            }

            // Default-version keys are appended in the collection's enumeration order, after all
            // configured ids.
            foreach (var cadIdToVersion in base.CadIdToDefaultCadVersion)
            {
                // The linear Find keeps the cost quadratic in the number of ids, which is fine
                // only for short lists.
                if (cadIdList.Find(delegate (string cadId)
                {
                    return cadId == cadIdToVersion.Key;
                }) == null)
                {
                    cadIdList.Add(cadIdToVersion.Key);
                }
            }

            // The array is a copy, so changing it does not change the stored configurations.
            cadIds = cadIdList.ToArray();

            // false means no id is known from either source.
            return cadIds.Length > 0;
        }

        /// <summary>
        /// Lists the distinct versions stored for one CadId. Default versions are not included, so
        /// a CadId from ReadCadId may yield no versions here.
        /// </summary>
        public bool ReadCadVersion(string cadId, out string[] cadVersions)
        {
            // On a false result cadVersions is an empty array, not null.
            cadVersions = null;

            // Example: configurations (X,1), (X,2), (X,1), (Y,3) and cadId X give [1, 2], in list
            // order.
            List<string> cadVersionList = new List<string>();
            foreach (PreferenceDataV1.CadConfiguration config in base.CadConfigurationList)
            {
                // Ordinal, case-sensitive match, the same as the Cad Read and Write methods use.
                if (config.CadId == cadId)
                {
                    // The Find-equals-null test means "not yet listed", so a null ElVersion would
                    // be added once per such configuration.
                    if (cadVersionList.Find(delegate (string cadVersion)
                    {
                        return cadVersion == config.ElVersion;
                    }) == null)
                    {
                        cadVersionList.Add(config.ElVersion);
                    }
                }
            }

            // The array is a copy, so changing it does not change the stored configurations.
            cadVersions = cadVersionList.ToArray();

            // false means the id has no stored configuration.
            return cadVersions.Length > 0;
        }

        /// <summary>
        /// Flattens all configurations into four parallel arrays, where index i in each array
        /// describes the same setting. A single configuration can add many entries.
        /// </summary>
        public bool ReadAllCadSettings(out string[] cadIds, out string[] cadVersions, out string[] keys, out string[] values)
        {
            // On a false result the four arrays are empty, not null.
            cadIds = null;
            cadVersions = null;
            keys = null;
            values = null;

            // The four lists are always appended together, which keeps their indexes aligned.
            List<string> cadIdList = new List<string>();
            List<string> cadVersionList = new List<string>();
            List<string> keyList = new List<string>();
            List<string> valueList = new List<string>();

            foreach (PreferenceDataV1.CadConfiguration config in base.CadConfigurationList)
            {
                // GetProperties returns public properties in no guaranteed order, so row order
                // within one configuration may vary.
                PropertyInfo[] properties = config.GetType().GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    // The identifying fields and the dictionary itself are not settings rows.
                    // Dictionary entries are listed separately below.
                    if (prop.Name == "CadId" || prop.Name == "ElVersion" || prop.Name == "ParameterDictionary")
                        continue;
                    // Unset values, null strings and empty nullables alike, are skipped.
                    if (prop.GetValue(config, null) == null)
                        continue;

                    cadIdList.Add(config.CadId);
                    cadVersionList.Add(config.ElVersion);
                    keyList.Add(prop.Name);
                    // Each non-null property becomes one row holding its ToString text.
                    valueList.Add(prop.GetValue(config, null).ToString());
                }

                // Dictionary rows follow the property rows of the same configuration. A null
                // ParameterDictionary throws here, and this method has no catch.
                foreach (KeyValuePair<string, string> param in config.ParameterDictionary)
                {
                    cadIdList.Add(config.CadId);
                    cadVersionList.Add(config.ElVersion);
                    keyList.Add(param.Key);
                    valueList.Add(param.Value);
                }
            }

            // All four arrays have the same length, one entry per row.
            cadIds = cadIdList.ToArray();
            cadVersions = cadVersionList.ToArray();
            keys = keyList.ToArray();
            values = valueList.ToArray();

            // The result is true only when at least one row was produced; configurations with
            // nothing set add none.
            return cadIds.Length > 0;
        }

        /// <summary>
        /// Matching needs an exact AppName and AppVersion. The first matching entry is used.
        /// </summary>
        public bool GetInstallDirectory(string appName, string appVersion, out string installDir)
        {
            // installDir is null whenever the result is false.
            installDir = null;

            // base.InstallDirectory is the list that OverwriteSettings merges into.
            PreferenceCUDataBase.AppInstallDirectory installDirConfig = base.InstallDirectory.Find(delegate (AppInstallDirectory info)
            {
                // Both strings compare ordinally and case-sensitively, and a null argument matches
                // only entries with a null field.
                return appName == info.AppName && appVersion == info.AppVersion;
            });
            if (installDirConfig == null)
            {
                return false;
            }

            // The result is true even if the matching entry holds a null DirectoryPath.
            installDir = installDirConfig.DirectoryPath;
            return true;
        }

        /// <summary>
        /// The key may itself be a path, so "A/Output" reads "A/OutputDirectory". A property of any
        /// type is returned as its ToString text.
        /// </summary>
        public bool ReadDirectoryPath(string key, out string directory)
        {
            // The setting's property name is the key with "Directory" appended. For example
            // "Output" maps to the path "OutputDirectory".
            return this.ReadSettings(key + "Directory", out directory);
        }

        public bool WriteDirectoryPath(string key, string directory)
        {
            // The text is converted to the property's type by WriteSettings, so a string property
            // stores it unchanged.
            return this.WriteSettings(key + "Directory", directory);
        }

        // translation settings is able to read like "CadIdTo{key}"
        public bool ReadTranslationSettings(string cadId, string key, out string value)
        {
            // value is null whenever the result is false.
            value = null;
            // Translation options sit in a dictionary property named "CadIdTo" plus the key, with
            // one entry per CadId. For example key "Units" reads CadIdTo Units[cadId].
            string actualKey = "CadIdTo" + key;

            try
            {
                // The dictionary itself is the target, so a null dictionary property reports false
                // here.
                object target;
                PropertyInfo prop;
                if (!this.GetMemberFromKeyForRead(actualKey, out target, out prop))
                {
                    // A missing "CadIdTo" property or a null dictionary returns false.
                    return false;
                }

                // Dictionaries of bool, int and double values are turned into text. Other value
                // types return false.
                if (target is Dictionary<string, string>)
                {
                    // TryGetValue throws for a null cadId, and the catch below returns false.
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out value))
                    {
                        // A stored null string reports false, although value then holds null.
                        return value != null;
                    }
                    return false;
                }
                else if (target is Dictionary<string, bool>)
                {
                    bool boolVal;
                    if ((target as Dictionary<string, bool>).TryGetValue(cadId, out boolVal))
                    {
                        // The flag is turned into "True" or "False".
                        value = boolVal.ToString();
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, int>)
                {
                    int intVal;
                    if ((target as Dictionary<string, int>).TryGetValue(cadId, out intVal))
                    {
                        // The number is turned into its text under the current culture.
                        value = intVal.ToString();
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, double>)
                {
                    double doubleVal;
                    if ((target as Dictionary<string, double>).TryGetValue(cadId, out doubleVal))
                    {
                        // The number is turned into its text under the current culture.
                        value = doubleVal.ToString();
                        return true;
                    }
                    return false;
                }

                // The property exists but holds another kind of value, so nothing is read.
                return false;
            }
            catch
            {
            }

            // Reached only after an exception, such as a null cadId.
            return false;
        }

        public bool ReadTranslationBoolSettings(string cadId, string key, out bool value)
        {
            // value is false whenever the result is false.
            value = false;
            string actualKey = "CadIdTo" + key;

            try
            {
                object target;
                PropertyInfo prop;
                // A missing "CadIdTo" property or a null dictionary returns false.
                if (!this.GetMemberFromKeyForRead(actualKey, out target, out prop))
                {
                    return false;
                }

                // A native bool dictionary is tried first. A string dictionary is parsed, and bad
                // text ends in false through the catch.
                if (target is Dictionary<string, bool>)
                {
                    // TryGetValue sets value to false when cadId is absent, which matches the
                    // failure default.
                    if ((target as Dictionary<string, bool>).TryGetValue(cadId, out value))
                    {
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, string>)
                {
                    string stringVal;
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out stringVal))
                    {
                        // Only "True" or "False", ignoring case and surrounding white space, parse
                        // here.
                        value = bool.Parse(stringVal);
                        return true;
                    }
                    return false;
                }

                // Int and double dictionaries are not turned into flags.
                return false;
            }
            catch
            {
            }

            // Reached after a failed parse or a null cadId.
            return false;
        }

        public bool ReadTranslationIntegerSettings(string cadId, string key, out int value)
        {
            // value is 0 whenever the result is false.
            value = 0;
            string actualKey = "CadIdTo" + key;

            try
            {
                object target;
                PropertyInfo prop;
                // A missing "CadIdTo" property or a null dictionary returns false.
                if (!this.GetMemberFromKeyForRead(actualKey, out target, out prop))
                {
                    return false;
                }

                if (target is Dictionary<string, int>)
                {
                    // TryGetValue sets value to 0 when cadId is absent.
                    if ((target as Dictionary<string, int>).TryGetValue(cadId, out value))
                    {
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, string>)
                {
                    string stringVal;
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out stringVal))
                    {
                        // Only whole numbers in int range parse; "2.5" throws and ends in false.
                        value = int.Parse(stringVal);
                        return true;
                    }
                    return false;
                }

                // Bool and double dictionaries are not converted to int.
                return false;
            }
            catch
            {
            }

            // Reached after a failed parse or a null cadId.
            return false;
        }

        public bool ReadTranslationDoubleSettings(string cadId, string key, out double value)
        {
            // value is 0 whenever the result is false.
            value = 0;
            string actualKey = "CadIdTo" + key;

            try
            {
                object target;
                PropertyInfo prop;
                // A missing "CadIdTo" property or a null dictionary returns false.
                if (!this.GetMemberFromKeyForRead(actualKey, out target, out prop))
                {
                    return false;
                }

                if (target is Dictionary<string, double>)
                {
                    // TryGetValue sets value to 0 when cadId is absent.
                    if ((target as Dictionary<string, double>).TryGetValue(cadId, out value))
                    {
                        return true;
                    }
                    return false;
                }
                else if (target is Dictionary<string, string>)
                {
                    string stringVal;
                    if ((target as Dictionary<string, string>).TryGetValue(cadId, out stringVal))
                    {
                        // Parsing uses the current culture, so the stored text must use the local
                        // decimal separator.
                        value = double.Parse(stringVal);
                        return true;
                    }
                    return false;
                }

                // Int and bool dictionaries are not read as doubles.
                return false;
            }
            catch
            {
            }

            // Reached after a failed parse or a null cadId.
            return false;
        }

        /// <summary>
        /// Stores text for one CadId in the "CadIdTo" dictionary named by key, converting the text
        /// to the dictionary's value type.
        /// </summary>
        public bool WriteTranslationSettings(string cadId, string key, string value)
        {
            string actualKey = "CadIdTo" + key;

            try
            {
                object parent;
                PropertyInfo prop;
                // The write form of the lookup accepts a null dictionary, but the type checks
                // below then reject it.
                if (!this.GetMemberFromKeyForWrite(actualKey, out parent, out prop))
                {
                    // A key with no "CadIdTo" property returns false.
                    return false;
                }

                // The dictionary must already exist. A null property value matches no branch and
                // returns false, and nothing creates it.
                object target = prop.GetValue(parent, null);
                // Assigning through the indexer adds a new CadId or replaces an existing one.
                // Parse failures leave the dictionary unchanged.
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
                    // A null dictionary or a dictionary of another value type is left unchanged.
                    return false;
                }

                // true means the entry was added or replaced.
                return true;
            }
            catch
            {
            }

            // Reached after a parse failure or a null cadId.
            return false;
        }

        /// <summary>
        /// Stores an int for one CadId in the matching "CadIdTo" dictionary.
        /// </summary>
        public bool WriteTranslationIntegerSettings(string cadId, string key, int value)
        {
            string actualKey = "CadIdTo" + key;

            try
            {
                object parent;
                PropertyInfo prop;
                // The write form of the lookup accepts a null dictionary, but the type checks
                // below then reject it.
                if (!this.GetMemberFromKeyForWrite(actualKey, out parent, out prop))
                {
                    // A key with no "CadIdTo" property returns false.
                    return false;
                }

                // The dictionary is changed in place, so no setter is needed on the property.
                object target = prop.GetValue(parent, null);
                // The indexer adds cadId or replaces its value, and a null cadId throws into the
                // catch.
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
                    // Double and bool dictionaries are not filled from an int.
                    return false;
                }

                // true means the entry was added or replaced.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception, such as a null cadId.
            return false;
        }

        /// <summary>
        /// Stores a flag for one CadId in the matching "CadIdTo" dictionary.
        /// </summary>
        public bool WriteTranslationBoolSettings(string cadId, string key, bool value)
        {
            string actualKey = "CadIdTo" + key;

            try
            {
                object parent;
                PropertyInfo prop;
                // The write form of the lookup accepts a null dictionary, but the type checks
                // below then reject it.
                if (!this.GetMemberFromKeyForWrite(actualKey, out parent, out prop))
                {
                    // A key with no "CadIdTo" property returns false.
                    return false;
                }

                // The dictionary is changed in place, so no setter is needed on the property.
                object target = prop.GetValue(parent, null);
                // A string dictionary receives "True" or "False" instead, which
                // ReadTranslationBoolSettings parses back.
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
                    // A null dictionary or another value type is left unchanged.
                    return false;
                }

                // true means the entry was added or replaced.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception, such as a null cadId.
            return false;
        }

        /// <summary>
        /// Stores a double for one CadId in the matching "CadIdTo" dictionary.
        /// </summary>
        public bool WriteTranslationDoubleSettings(string cadId, string key, double value)
        {
            string actualKey = "CadIdTo" + key;

            try
            {
                object parent;
                PropertyInfo prop;
                // The write form of the lookup accepts a null dictionary, but the type checks
                // below then reject it.
                if (!this.GetMemberFromKeyForWrite(actualKey, out parent, out prop))
                {
                    // A key with no "CadIdTo" property returns false.
                    return false;
                }

                // The dictionary is changed in place, so no setter is needed on the property.
                object target = prop.GetValue(parent, null);
                // A string dictionary receives the number's text in the current culture instead.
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
                    // Int and bool dictionaries are not filled from a double.
                    return false;
                }

                // true means the entry was added or replaced.
                return true;
            }
            catch
            {
            }

            // Reached only after an exception, such as a null cadId.
            return false;
        }

        /// <summary>
        /// Merges newData into this instance property by property. A null string or null nullable
        /// value in newData keeps the current value, while non-nullable int, bool and double always
        /// overwrite, so a default zero or false in newData replaces a stored value. Each property
        /// runs in its own try, so one failing property is skipped and the rest are still merged.
        /// The result is always true.
        /// </summary>
        public bool OverwriteSettings(PreferenceCUDataV1 newData)
        {
            // Properties come from newData's runtime type. One declared only on a subtype makes
            // SetValue on this throw, and that property is skipped. A null newData throws here,
            // outside the try.
            foreach (var prop in newData.GetType().GetProperties())
            {
                try
                {
                    // Scalar properties are set through their setters, so a getter-only scalar
                    // throws and is skipped.
                    if (prop.PropertyType.Name == typeof(string).Name)
                    {
                        // The as cast gives null for a null string, which the check below turns
                        // into "keep current value".
                        string value = prop.GetValue(newData, null) as string;
                        if (value == null)
                        {
                            continue;
                        }

                        prop.SetValue(this, value, null);
                    }
                    else if (prop.PropertyType.Name == typeof(int).Name
                        || prop.PropertyType.Name == typeof(bool).Name
                        || prop.PropertyType.Name == typeof(double).Name)
                    {
                        // No null test is needed, because a non-nullable value type always boxes
                        // to a value. Example: newData holding 0 resets a stored 7 to 0.
                        prop.SetValue(this, prop.GetValue(newData, null), null);
                    }
                    else if (prop.PropertyType.Name == typeof(int?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(int).Name)
                    {
                        // A boxed int? with a value arrives as a boxed int, and as int? unwraps
                        // it. A null arrives as null and is skipped.
                        int? value = prop.GetValue(newData, null) as int?;
                        if (value != null)
                        {
                            prop.SetValue(this, value, null);
                        }
                    }
                    else if (prop.PropertyType.Name == typeof(bool?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(bool).Name)
                    {
                        // A null bool? leaves the current flag in place.
                        bool? value = prop.GetValue(newData, null) as bool?;
                        if (value != null)
                        {
                            prop.SetValue(this, value, null);
                        }
                    }
                    else if (prop.PropertyType.Name == typeof(double?).Name
                        && Nullable.GetUnderlyingType(prop.PropertyType).Name == typeof(double).Name)
                    {
                        // A null double? leaves the current number in place.
                        double? value = prop.GetValue(newData, null) as double?;
                        if (value != null)
                        {
                            prop.SetValue(this, value, null);
                        }
                    }
                    else if (prop.GetValue(newData, null) is Dictionary<string, string>)
                    {
                        // Dictionaries are merged key by key: keys in newData add or replace
                        // entries, and keys found only in this instance are kept. If this instance
                        // holds no dictionary for the property, the indexer throws and the catch
                        // skips that property.
                        var dictionary = prop.GetValue(newData, null) as Dictionary<string, string>;
                        // The dictionary on this is changed in place, so it keeps entries that
                        // newData does not mention.
                        var thisDictionary = prop.GetValue(this, null) as Dictionary<string, string>;
                        foreach (var param in dictionary)
                        {
                            thisDictionary[param.Key] = param.Value;
                        }
                    }
                    else if (prop.GetValue(newData, null) is Dictionary<string, bool>)
                    {
                        // The same key-by-key merge as for string dictionaries, applied to flags.
                        var dictionary = prop.GetValue(newData, null) as Dictionary<string, bool>;
                        // A null dictionary on this makes the indexer below throw, and the
                        // property is skipped.
                        var thisDictionary = prop.GetValue(this, null) as Dictionary<string, bool>;
                        foreach (var param in dictionary)
                        {
                            thisDictionary[param.Key] = param.Value;
                        }
                    }
                    else if (prop.GetValue(newData, null) is Dictionary<string, int>)
                    {
                        // The same key-by-key merge, applied to int values.
                        var dictionary = prop.GetValue(newData, null) as Dictionary<string, int>;
                        // A null dictionary on this makes the indexer below throw, and the
                        // property is skipped.
                        var thisDictionary = prop.GetValue(this, null) as Dictionary<string, int>;
                        foreach (var param in dictionary)
                        {
                            thisDictionary[param.Key] = param.Value;
                        }
                    }
                    else if (prop.GetValue(newData, null) is Dictionary<string, double>)
                    {
                        // The same key-by-key merge, applied to double values.
                        var dictionary = prop.GetValue(newData, null) as Dictionary<string, double>;
                        // A null dictionary on this makes the indexer below throw, and the
                        // property is skipped.
                        var thisDictionary = prop.GetValue(this, null) as Dictionary<string, double>;
                        foreach (var param in dictionary)
                        {
                            thisDictionary[param.Key] = param.Value;
                        }
                    }
                    else if (prop.GetValue(newData, null) is List<PreferenceCUDataBase.AppInstallDirectory>)
                    {
                        // Install directories are matched on AppName plus AppVersion. A match is
                        // replaced by the element from newData itself, so both lists then share
                        // that object.
                        var data = prop.GetValue(newData, null) as List<PreferenceCUDataBase.AppInstallDirectory>;
                        // A null list on this makes Find throw, and the catch skips the whole
                        // list.
                        var thisData = prop.GetValue(this, null) as List<PreferenceCUDataBase.AppInstallDirectory>;
                        foreach (var newElem in data)
                        {
                            var elem = thisData.Find(delegate (PreferenceCUDataBase.AppInstallDirectory _elem)
                            {
                                return _elem.AppName == newElem.AppName && _elem.AppVersion == newElem.AppVersion;
                            });
                            if (elem == null)
                            {
                                // Unmatched entries are appended after the existing ones, in
                                // newData's order.
                                thisData.Add(newElem);
                            }
                            else
                            {
                                // The replacement keeps the position of the old entry in the list.
                                thisData[thisData.IndexOf(elem)] = newElem;
                            }
                        }
                    }
                    else if (prop.GetValue(newData, null) is List<PreferenceDataV1.CadConfiguration>)
                    {
                        // CAD configurations are matched on CadId plus ElVersion. An unmatched
                        // configuration is added by reference. A matched one is merged field by
                        // field with the same null-skipping rules as the top level.
                        var data = prop.GetValue(newData, null) as List<PreferenceDataV1.CadConfiguration>;
                        // A null list on this makes Find throw, and the catch skips the whole
                        // list.
                        var thisData = prop.GetValue(this, null) as List<PreferenceDataV1.CadConfiguration>;
                        // One try covers the whole list, so a throw while merging one
                        // configuration skips every configuration after it in newData.
                        foreach (var newConfig in data)
                        {
                            var config = thisData.Find(delegate (PreferenceDataV1.CadConfiguration _config)
                            {
                                return _config.CadId == newConfig.CadId && _config.ElVersion == newConfig.ElVersion;
                            });
                            if (config == null)
                            {
                                // The added configuration is the same object as in newData, so
                                // later changes through either instance affect both.
                                thisData.Add(newConfig);
                            }
                            else
                            {
                                // Properties of types not listed below, such as other collections,
                                // are left unchanged on the matched configuration.
                                foreach (var param in newConfig.GetType().GetProperties())
                                {
                                    // CadId and ElVersion form the match key, so they are never
                                    // overwritten.
                                    if (param.Name == @"CadId" || param.Name == @"ElVersion")
                                    {
                                        continue;
                                    }
                                    else if (param.PropertyType.Name == typeof(string).Name)
                                    {
                                        string value = param.GetValue(newConfig, null) as string;
                                        if (value != null)
                                        {
                                            param.SetValue(config, value, null);
                                        }
                                    }
                                    else if (param.PropertyType.Name == typeof(int).Name
                                        || param.PropertyType.Name == typeof(bool).Name
                                        || param.PropertyType.Name == typeof(double).Name)
                                    {
                                        // Non-nullable values always overwrite, so a default 0 or
                                        // false in newConfig replaces the stored value.
                                        param.SetValue(config, param.GetValue(newConfig, null), null);
                                    }
                                    else if (param.PropertyType.Name == typeof(int?).Name
                                        && Nullable.GetUnderlyingType(param.PropertyType).Name == typeof(int).Name)
                                    {
                                        // A null int? in newConfig keeps the stored value.
                                        int? value = param.GetValue(newConfig, null) as int?;
                                        if (value != null)
                                        {
                                            param.SetValue(config, value, null);
                                        }
                                    }
                                    else if (param.PropertyType.Name == typeof(bool?).Name
                                        && Nullable.GetUnderlyingType(param.PropertyType).Name == typeof(bool).Name)
                                    {
                                        // A null bool? in newConfig keeps the stored value.
                                        bool? value = param.GetValue(newConfig, null) as bool?;
                                        if (value != null)
                                        {
                                            param.SetValue(config, value, null);
                                        }
                                    }
                                    else if (param.PropertyType.Name == typeof(double?).Name
                                        && Nullable.GetUnderlyingType(param.PropertyType).Name == typeof(double).Name)
                                    {
                                        // A null double? in newConfig keeps the stored value.
                                        double? value = param.GetValue(newConfig, null) as double?;
                                        if (value != null)
                                        {
                                            param.SetValue(config, value, null);
                                        }
                                    }
                                    else if (param.GetValue(newConfig, null) is Dictionary<string, string>)
                                    {
                                        var dictionary = param.GetValue(newConfig, null) as Dictionary<string, string>;
                                        // Keys in newConfig's dictionary add or replace entries,
                                        // and keys found only in the existing configuration are
                                        // kept. A null dictionary here throws and ends the whole
                                        // list merge.
                                        var thisDictionary = param.GetValue(config, null) as Dictionary<string, string>;
                                        foreach (var elem in dictionary)
                                        {
                                            thisDictionary[elem.Key] = elem.Value;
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

            // Failures are swallowed per property, so callers cannot tell from the result whether
            // anything was skipped.
            return true;
        }
    }
}
