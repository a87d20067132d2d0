/*
 * Reads, merges and writes a JSON preference file that is kept per user scope, application name
 * and version. There are three scope roots: public documents for all users, roaming app data, and
 * local app data. GetSettingsDirectory builds the folder. LoadSettings reads one level, and
 * LoadSettingsRecursively folds the levels listed by SUSettingsManager.GetPriorityForRead into one
 * object. WriteSettings saves a level; for an all-user write by a non-administrator, it starts
 * SettingUtil.exe elevated with a staged temp file. For the all-user common level, HKLM registry
 * values fill in missing license and scenario fields and rebuild the install directory list.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using Elysium.AsfalisLite.Model.DataStore;

namespace SettingUtilImpl
{
    public static class PreferenceCU
    {
        /// <summary>
        /// Appended to every settings directory by GetPreferenceFileName, so each scope, app and
        /// version level holds exactly one file with this name.
        /// </summary>
        private const string FileNamePreferenceV1 = @"preference_v1.json";
        private static readonly string publicPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
        private static readonly string appdataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        private static readonly string localPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        /// <summary>
        /// Starts with a backslash because scope roots and level folders are joined by plain
        /// concatenation, e.g. appdataPath + this + "\Viewer\2.0".
        /// </summary>
        private const string commonPath = @"\Elysium\3DxSUITE\Config";
        private static readonly string versionListFile = @"config\versionlist.txt";
        /// <summary>
        /// When set through SetRunAsAdmin, WriteSettings returns false instead of launching another
        /// elevated process for an all-user write by a non-administrator.
        /// </summary>
        private static bool bRunAsAdmin = false;

        public enum UserScope : int
        {
            AllUser,
            UserSpecific,
            LocallyBoundUserSpecific
        };
        /// <summary>
        /// Any value other than 1 or 2 falls back to AllUser, including negatives and out-of-range
        /// values, so user = 5 resolves to the public folder.
        /// </summary>
        private static UserScope GetUserScope(int iUser)
        {
            switch (iUser)
            {
                case 1:
                    return UserScope.UserSpecific;
                case 2:
                    return UserScope.LocallyBoundUserSpecific;
                default:
                    return UserScope.AllUser;
            }
        }

        /// <summary>
        /// The environment variable overrides the install location. If CommonProgramW6432 is also
        /// unset, concatenation treats the null as empty and only the relative part remains.
        /// </summary>
        private static string SettingUtilDir
        {
            get
            {
                var settingUtilDir = Environment.GetEnvironmentVariable("ELY_E3DS_SETTING_UTILITY_DIR");
                if (string.IsNullOrEmpty(settingUtilDir))
                {
                    settingUtilDir = Environment.GetEnvironmentVariable("CommonProgramW6432") + @"\Elysium\3DxSUITE\Setting Utility";
                }
                return settingUtilDir;
            }
        }

        public static void SetRunAsAdmin(bool runAsAdmin)
        {
            bRunAsAdmin = runAsAdmin;
        }

        /// <summary>
        /// Filled on the first read of Versions and never refreshed for the life of the process.
        /// </summary>
        private static string[] _versions;
        /// <summary>
        /// The file is split on commas and line breaks, so "EX8.0,EX9.0\r\n" yields two entries.
        /// Read errors are swallowed, and the finally block guarantees at least one entry, so
        /// callers never see null or an empty array.
        /// </summary>
        private static string[] Versions
        {
            get
            {
                if (_versions == null)
                {
                    try
                    {
                        var path = Path.Combine(SettingUtilDir, versionListFile);
                        if (File.Exists(path))
                        {
                            using (var reader = new StreamReader(path))
                            {
                                _versions = reader.ReadToEnd().Split(new[] { ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Runs whether the file was missing, unreadable or empty.
                        if (_versions == null || _versions.Length == 0)
                        {
                            _versions = new[] { "EX9.0" };
                        }
                    }
                }
                return _versions;
            }
        }
        /// <summary>
        /// Takes the last entry in file order without sorting, so a list "EX9.0,EX8.0" reports
        /// "EX8.0".
        /// </summary>
        public static string LatestVersion
        {
            get
            {
                return Versions.Last();
            }
        }

        /// <summary>
        /// An empty appName maps to the "\Common" folder, and the version is appended only when
        /// non-empty. Example: user 1, "Viewer", "2.0" gives the roaming app data path +
        /// "\Elysium\3DxSUITE\Config\Viewer\2.0". The default branch cannot be reached because
        /// GetUserScope only returns the three listed values.
        /// </summary>
        public static string GetSettingsDirectory(int user, string appName, string appVersion)
        {
            string dir;
            if (string.IsNullOrEmpty(appName))
            {
                dir = @"\Common";
            }
            else
            {
                dir = @"\" + appName;
            }
            if (!string.IsNullOrEmpty(appVersion))
            {
                dir = dir + @"\" + appVersion;
            }

            switch (GetUserScope(user))
            {
                case UserScope.UserSpecific:
                    return appdataPath + commonPath + dir;
                case UserScope.LocallyBoundUserSpecific:
                    return localPath + commonPath + dir;
                case UserScope.AllUser:
                    return publicPath + commonPath + dir;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns null when no level in the read chain has a readable file. Otherwise it returns
        /// the merged value, which may itself be null.
        /// </summary>
        public static string GetComponentDirectory(int user, string appName, string appVersion)
        {
            string componentDirectory = null;
            PreferenceCUDataV1 pref;
            if(LoadSettingsRecursively(user, appName, appVersion, new DateTime(), out pref))
            {
                componentDirectory = pref.ComponentModuleDirectory;
            }
            return componentDirectory;
        }

        private static string GetPreferenceFileName(int user, string appName, string appVersion)
        {
            return GetSettingsDirectory(user, appName, appVersion) + @"\" + FileNamePreferenceV1;
        }

        /// <summary>
        /// Levels are visited after Reverse is called on the priority collection. The first level
        /// that loads becomes the result object, and each later one is applied onto it with
        /// OverwriteSettings, so that first object is modified in place. The time argument is not
        /// used. Returns false only when no level loads.
        /// </summary>
        public static bool LoadSettingsRecursively(int user, string appName, string appVersion, DateTime time, out PreferenceCUDataV1 pref)
        {
            pref = null;
            var priority = SUSettingsManager.GetPriorityForRead(user, appName, appVersion);
            priority.Reverse();
            foreach(var level in priority)
            {
                PreferenceCUDataV1 levelPref = null;
                DateTime dateTime;
                // A default time turns off the write-time check, so every existing file in the
                // chain is read.
                if(LoadSettings(level.Item1, level.Item2, level.Item3, new DateTime(), out levelPref, out dateTime))
                {
                    if(pref == null)
                    {
                        pref = levelPref;
                    }
                    else
                    {
                        pref.OverwriteSettings(levelPref);
                    }
                }
            }
            return pref != null;
        }

        /// <summary>
        /// time is a last-seen write time. When it is non-default and the file is not newer, the
        /// method returns false with newTime set, which lets callers poll. Example: time 10:00 and
        /// file written 09:59 gives false; a file written 10:01 is parsed. newTime stays default
        /// when the file is missing.
        /// </summary>
        public static bool LoadSettings(int user, string appName, string appVersion, DateTime time, out PreferenceCUDataV1 pref, out DateTime newTime, bool createFile = true)
        {
            pref = null;
            newTime = new DateTime();
            var prefFile = GetPreferenceFileName(user, appName, appVersion);
            if (!File.Exists(prefFile))
            {
                // Only the all-user common level with a version is created on demand. Initialize
                // reloads with createFile false, so this does not recurse, but its WriteSettings
                // may prompt for elevation.
                if (createFile && user == 0 && string.IsNullOrEmpty(appName) && !string.IsNullOrEmpty(appVersion))
                {
                    PreferenceCU.Initialize(user, appName, appVersion, null, null, null, false);
                }
                // Checked again because Initialize reports failure through its return value, for
                // example when elevation is declined, and that value is not inspected here.
                if (!File.Exists(prefFile))
                {
                    return false;
                }
            }
            newTime = File.GetLastWriteTime(prefFile);
            if (time != default(DateTime) && DateTime.Compare(time, newTime) >= 0)
            {
                return false;
            }
            try
            {
                using (StreamReader sr = new StreamReader(prefFile))
                {
                    string json = sr.ReadToEnd();
                    // Content such as "null" deserializes to null and counts as failure. Malformed
                    // JSON throws and is also turned into false.
                    pref = JsonConvert.DeserializeObject<PreferenceCUDataV1>(json);
                    if (pref == null)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            // Registry values apply only to the all-user common level, for any version. Only null
            // fields are filled, so values stored in the file take precedence.
            if(user == 0 && string.IsNullOrEmpty(appName))
            {
                LoadFromRegistry(ref pref);
            }
            // Records the folder the data came from when the JSON does not carry it.
            if(pref.SettingsDirectory == null)
            {
                pref.SettingsDirectory = GetSettingsDirectory(user, appName, appVersion);
            }
            return true;
        }

        public static bool WriteSettings(int user, string appName, string appVersion, PreferenceCUDataV1 pref, out DateTime newTime)
        {
            var prefFile = GetPreferenceFileName(user, appName, appVersion);
            // Read before writing so a failed write reports the file's unchanged time.
            newTime = File.GetLastWriteTime(prefFile);

            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            bool isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            // Only user values of zero or below take the elevation route. Administrators and
            // per-user scopes fall through to the direct write at the end.
            if (user <= 0 && !isAdmin)
            {
                if(bRunAsAdmin)
                {
                    return false;
                }
                // The same staging path under the user's temp folder is reused on every call. The
                // elevated process receives it through /TargetPath.
                var tempFile = Path.GetTempPath() + @"CU\" + FileNamePreferenceV1;
                if (!CreateJsonFile(tempFile, pref))
                {
                    return false;
                }
                try
                {
                    using (var p = new Process())
                    {
                        p.StartInfo.FileName = SettingUtilDir + @"\SettingUtil.exe";
                        // Example arguments: /Command:Write /RunAs /AppName:Viewer /AppVersion:2.0
                        // /TargetPath:"<temp>CU\preference_v1.json". The user scope is not passed.
                        var args = @"/Command:Write";
                        args += @" /RunAs";
                        if (!string.IsNullOrEmpty(appName))
                        {
                            args += @" /AppName:" + appName;
                        }
                        if (!string.IsNullOrEmpty(appVersion))
                        {
                            args += @" /AppVersion:" + appVersion;
                        }
                        args += @" /TargetPath:""" + tempFile + @"""";
                        p.StartInfo.Arguments = args;
                        // The RunAs verb with shell execute shows the elevation prompt. Declining
                        // it raises a Win32Exception, which is shown in a message box and leads to
                        // false.
                        p.StartInfo.Verb = "RunAs";
                        p.StartInfo.UseShellExecute = true;
                        p.Start();
                        // Blocks until the child exits. True is returned whatever the child's exit
                        // code, and newTime is re-read so callers can see whether the target file
                        // actually changed.
                        p.WaitForExit();
                        p.Close();
                        newTime = File.GetLastWriteTime(prefFile);
                        return true;
                    }
                }
                catch (Win32Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                return false;
            }

            if (CreateJsonFile(prefFile, pref))
            {
                newTime = File.GetLastWriteTime(prefFile);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges an external JSON file into the level's current settings and writes the result. If
        /// the level has no file, or OverwriteSettings returns false, the incoming object is
        /// written unchanged. Any exception yields false.
        /// </summary>
        public static bool WriteSettingsFromJsonFile(int user, string appName, string appVersion, string fromJson)
        {
            try
            {
                PreferenceCUDataV1 pref = null;
                using (StreamReader sr = new StreamReader(fromJson))
                {
                    string json = sr.ReadToEnd();
                    pref = JsonConvert.DeserializeObject<PreferenceCUDataV1>(json);
                    if (pref == null)
                    {
                        return false;
                    }
                }

                PreferenceCUDataV1 currentPref = null;
                DateTime dateTime;
                // createFile is false so a missing common file is not created before the merge.
                var loaded = LoadSettings(user, appName, appVersion, new DateTime(), out currentPref, out dateTime, false);

                if (loaded && currentPref.OverwriteSettings(pref))
                {
                    pref = currentPref;
                }
                return WriteSettings(user, appName, appVersion, pref, out dateTime);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exports settings to jsonFile. In recursive mode it fails when no level loads. In
        /// single-level mode a missing file gives an empty object with SettingsDirectory set, so an
        /// export file is still produced; this load may create the common file on demand.
        /// </summary>
        public static bool ReadSettingsFromJsonFile(int user, string appName, string appVersion, bool recursive, string jsonFile)
        {
            try
            {
                PreferenceCUDataV1 pref = null;
                if (recursive)
                {
                    if(!LoadSettingsRecursively(user, appName, appVersion, new DateTime(), out pref))
                    {
                        return false;
                    }
                }
                else
                {
                    DateTime dateTime;
                    if (!LoadSettings(user, appName, appVersion, new DateTime(), out pref, out dateTime))
                    {
                        pref = new PreferenceCUDataV1();
                        pref.SettingsDirectory = GetSettingsDirectory(user, appName, appVersion);
                    }
                }
                return CreateJsonFile(jsonFile, pref);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts from the level's existing data, or an empty object, and overwrites only the
        /// arguments that are non-empty. ThirdPartyNoticesPath is reset on every call. The result
        /// is written through WriteSettings, so a non-administrator initializing the all-user scope
        /// triggers elevation.
        /// </summary>
        public static bool Initialize(int user, string appName, string appVersion, string licServer = null, string licPort = null, string scenarioDir = null, bool initCadConfig = false, string componentDir = null)
        {
            PreferenceCUDataV1 prefData;
            DateTime dt;
            if (!LoadSettings(user, appName, appVersion, new DateTime(), out prefData, out dt, false))
            {
                prefData = new PreferenceCUDataV1();
            }
            if (!string.IsNullOrEmpty(componentDir))
            {
                prefData.ComponentModuleDirectory = componentDir;
            }
            if (!string.IsNullOrEmpty(licServer))
            {
                prefData.LicenseServer = licServer;
            }
            if (!string.IsNullOrEmpty(licPort))
            {
                prefData.LicensePort = licPort;
            }
            // The cast requires the object to be a PreferenceDataV1 at run time; otherwise an
            // InvalidCastException propagates to the caller.
            if (!string.IsNullOrEmpty(scenarioDir))
            {
                ((PreferenceDataV1)prefData).ScenarioDirectory = scenarioDir;
            }

            if (initCadConfig)
            {
                // Runs after the componentDir override, so the CAD setup receives the new
                // component directory.
                CommonCadSettings.Initialize(appName, appVersion, prefData.ComponentModuleDirectory, ref prefData);
            }

            prefData.ThirdPartyNoticesPath = Path.Combine(SettingUtilDir, @"doc\third_party_notices.html");
            return WriteSettings(user, appName, appVersion, prefData, out dt);
        }

        /// <summary>
        /// A missing file counts as success. Only a failed delete returns false, and there is no
        /// elevation path here.
        /// </summary>
        public static bool Clear(int user, string appName, string appVersion)
        {
            var prefFile = GetPreferenceFileName(user, appName, appVersion);
            if (File.Exists(prefFile))
            {
                try
                {
                    File.Delete(prefFile);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates any missing parent folders and replaces an existing file with indented JSON. A
        /// null prefData is written as "null", which LoadSettings later treats as a failed load.
        /// </summary>
        private static bool CreateJsonFile(string jsonFile, PreferenceCUDataV1 prefData)
        {
            try
            {
                var dir = Path.GetDirectoryName(jsonFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (StreamWriter sw = new StreamWriter(jsonFile))
                {
                    string json = JsonConvert.SerializeObject(prefData, Formatting.Indented);
                    sw.Write(json);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Under HKLM, SettingUtility holds the license and scenario defaults. Every subkey of the
        /// root is read as an application, and each of its subkeys as a version, each with an
        /// optional Location value.
        /// </summary>
        private const string regKeyRoot = @"SOFTWARE\Elysium\3DxSUITE";
        private const string regKeySettingUtil = regKeyRoot + @"\SettingUtility";
        private const string regKeyLicPort = @"ElySecPort";
        private const string regKeyLicServer = @"ElySecServer";
        private const string regKeyScenarioDir = @"ScenarioFolder";
        private const string regKeyLocation = @"Location";

        /// <summary>
        /// Returns false without changing InstallDirectory when the SettingUtility key is absent.
        /// Otherwise it fills null license and scenario fields, then rebuilds InstallDirectory.
        /// Values that are not strings become null through the as casts and are skipped or stored
        /// as null.
        /// </summary>
        internal static bool LoadFromRegistry(ref PreferenceCUDataV1 pref)
        {
            var rk = Registry.LocalMachine.OpenSubKey(regKeySettingUtil);
            if (rk == null)
            {
                return false;
            }
            try
            {
                if (pref.LicenseServer == null)
                {
                    pref.LicenseServer = rk.GetValue(regKeyLicServer) as string;
                }
                if (pref.LicensePort == null)
                {
                    pref.LicensePort = rk.GetValue(regKeyLicPort) as string;
                }
                if (((PreferenceDataV1)pref).ScenarioDirectory == null)
                {
                    ((PreferenceDataV1)pref).ScenarioDirectory = rk.GetValue(regKeyScenarioDir) as string;
                }
            }
            catch
            {
            }
            finally
            {
                rk.Close();
            }
            var rkList = new List<RegistryKey>();
            // Cleared first so entries read from the JSON file are replaced and repeated loads do
            // not add duplicates.
            pref.InstallDirectory.Clear();
            try
            {
                // The utility's own folder is added with null name and version, even when the root
                // key is missing.
                pref.InstallDirectory.Add(new PreferenceCUDataBase.AppInstallDirectory(null, null, SettingUtilDir));
                var rkRoot = Registry.LocalMachine.OpenSubKey(regKeyRoot);
                if (rkRoot == null)
                {
                    return true;
                }

                rkList.Add(rkRoot);
                // The SettingUtility subkey is enumerated like any application, so a Location
                // value there would also produce an entry.
                foreach (var rkAppName in rkRoot.GetSubKeyNames())
                {
                    var rkApp = rkRoot.OpenSubKey(rkAppName);
                    if (rkApp == null)
                    {
                        continue;
                    }
                    rkList.Add(rkApp);
                    var location = rkApp.GetValue(regKeyLocation) as string;
                    if (location != null)
                    {
                        pref.InstallDirectory.Add(new PreferenceCUDataBase.AppInstallDirectory(rkAppName, null, location));
                    }

                    var versionNames = rkApp.GetSubKeyNames();
                    if (versionNames == null || versionNames.Length == 0)
                    {
                        continue;
                    }
                    foreach (var versionName in versionNames)
                    {
                        var rkVersion = rkApp.OpenSubKey(versionName);
                        if (rkVersion == null)
                        {
                            continue;
                        }
                        rkList.Add(rkVersion);
                        location = rkVersion.GetValue(regKeyLocation) as string;
                        if (location != null)
                        {
                            pref.InstallDirectory.Add(new PreferenceCUDataBase.AppInstallDirectory(rkAppName, versionName, location));
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Every key opened during enumeration is closed even if it stops partway. Entries
                // added before an exception remain in the list.
                foreach (var key in rkList)
                {
                    key.Close();
                }
            }
            return true;
        }
    }
}
