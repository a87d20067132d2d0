/*
 * Fills gaps in the settings data from the local machine registry and lists installed products
 * with their registry values. LoadFromRegistry copies the license server, port and scenario
 * directory only where the data still lacks them, then rebuilds the install directory list from
 * GetProductInfo. GetProductInfo visits every subkey of the root key and each of its version
 * subkeys, plus the subkeys of each extra root in _additionalProductRegKeys, whose names a
 * delegate turns into an app name and version. Each key that holds a requested value becomes one
 * dictionary carrying AppName and AppVersion, and its Location value is then rewritten by
 * AdjustLocation. Every opened key is closed in a finally block, and registry errors end the walk
 * quietly, so partial results are still returned.
 */
using SettingUtilImpl.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>
    /// SU設定に関する棄却予定なレジストリキーの読み込み機能を提供します。
    /// </summary>
    internal class PreferenceSUSettingsLoaderFromRegistry : IPreferenceSUSettingsLoaderFromRegistry
    {
        /// <summary>操作対象の設定情報ファイルの存在するディレクトリのパスを解決するオブジェクト</summary>
        private ISpecialDirectory SpecialDirectory { get; }

        /// <summary>指定したキーの値を読み取るオブジェクト</summary>
        private IRegistryAccessor RegistryAccessor { get; }

        /// <summary>追加のコンポーネント情報が存在するキー群</summary>
        private ProductRegKey[] _additionalProductRegKeys = new ProductRegKey[]
        {
            new ProductRegKey(@"SOFTWARE\Elysium\ASFALIS_Component\Installations", GetWorkerNodeVersion)
        };
        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        /// <param name="specialDirectory">操作対象の設定情報ファイルの存在するディレクトリのパスを解決する<see cref="ISpecialDirectory"/></param>
        /// <param name="registryAccessor">指定したキーの値を読み取る<see cref="IRegistryAccessor"/></param>
        public PreferenceSUSettingsLoaderFromRegistry(ISpecialDirectory specialDirectory, IRegistryAccessor registryAccessor)
        {
            SpecialDirectory = specialDirectory;
            RegistryAccessor = registryAccessor;
        }
        /// <summary>
        /// サブキー名からワーカノードのアプリケーション名とバージョンを取得します。
        /// </summary>
        private static bool GetWorkerNodeVersion(string keyName, out string appName, out string appVersion)
        {
            // Both outputs start as null, so a subkey that does not match returns false with
            // nothing set, and GetProductInfo then skips it.
            appName = null;
            appVersion = null;
            string appComponentKey = "ASFALIS_Component-";
            // The prefix test ignores case; any subkey without the prefix is not treated as a
            // product entry.
            if (keyName.StartsWith(appComponentKey, StringComparison.OrdinalIgnoreCase))
            {
                appName = "WorkerNode";
                // Everything after the prefix becomes the version, so a subkey named with the
                // prefix followed by "2.1" yields "2.1", and a name equal to the bare prefix
                // yields an empty version.
                appVersion = keyName.Substring(appComponentKey.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// レジストリの情報から、SU設定ファイルよりも優先度の低い設定情報を取得し、設定情報に格納する
        /// </summary>
        /// <param name="pref">取得した情報を書き込む<see cref="PreferenceSUData"/></param>
        public bool LoadFromRegistry(ref PreferenceSUData pref)
        {
            // When the settings key cannot be opened, the method returns false before touching the
            // install directory list, so pref is left exactly as it came in.
            IRegistryKey keySettingUtil = RegistryAccessor.OpenLocalMachineSubKey(PreferenceSUCommon.RegKeySettingUtil);
            if (keySettingUtil == null)
            {
                return false;
            }
            try
            {
                // Only null fields are filled, so values from the settings file win; an empty
                // string from the file counts as set and is kept.
                if (pref.LicenseServer == null)
                {
                    // The as cast yields null when the value is absent or is not a string, leaving
                    // the field null.
                    pref.LicenseServer = keySettingUtil.GetValue(PreferenceSUCommon.regKeyLicServer) as string;
                }
                if (pref.LicensePort == null)
                {
                    pref.LicensePort = keySettingUtil.GetValue(PreferenceSUCommon.regKeyLicPort) as string;
                }
                // The registry directory is used only when the list is empty, and it becomes one
                // unlabeled entry, whose directory is null if the value is absent. Either way the
                // list is no longer empty afterwards, which RemoveScenarioDirectoryImpl relies on
                // when it reads index 0.
                if (pref.ScenarioDirectoryList.Count == 0)
                {
                    string dir = keySettingUtil.GetValue(PreferenceSUCommon.regKeyScenarioDir) as string;
                    pref.ScenarioDirectoryList = new List<PreferenceSUData.ScenarioInfo>()
                    {
                        new PreferenceSUData.ScenarioInfo(dir, null)
                    };
                }
            }
            catch
            {
            }
            finally
            {
                // The key is closed even when a read throws; the exception itself is swallowed, so
                // fields filled before the failure stay filled.
                keySettingUtil.Close();
            }
            // The list is rebuilt on every call. Its first entry, with null name and version,
            // always points at SettingUtilDirectory, which is why SettingUtility entries from the
            // registry are skipped below.
            pref.InstallDirectory.Clear();
            pref.InstallDirectory.Add(new PreferenceSUData.AppInstallDirectory { AppName = null, AppVersion = null, DirectoryPath = SpecialDirectory.SettingUtilDirectory });
            // Only the Location value is requested; when no product is found the list keeps just
            // the first entry and the method still returns true.
            if (GetProductInfo(new string[] { PreferenceSUCommon.regKeyLocation }, out Dictionary<string, string>[] productInfos))
            {
                foreach (Dictionary<string, string> info in productInfos)
                {
                    info.TryGetValue(KeyAppName, out string name);
                    // The name comparison ignores case, so any spelling of SettingUtility is
                    // dropped; a missing AppName gives null and does not match.
                    if (string.Equals(name, KeySettingUtility, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    info.TryGetValue(KeyAppVersion, out string version);
                    // This value has already passed through AdjustLocation, so it may differ from
                    // the raw registry string, and it is an empty string when the key had no
                    // Location.
                    info.TryGetValue(PreferenceSUCommon.regKeyLocation, out string dir);
                    pref.InstallDirectory.Add(new PreferenceSUData.AppInstallDirectory
                    {
                        AppName = name,
                        AppVersion = version,
                        DirectoryPath = dir
                    });
                }
            }
            return true;
        }
        /// <summary>
        /// インストールディレクトリの絶対パスを返します。
        /// </summary>
        private string AdjustLocation(string appName, string appVersion, string location)
        {
            // Chooses the install path by app name, ignoring case. SettingUtility always maps to
            // SettingUtilDirectory, whatever the registry holds. Components appends the version
            // and then the app name, so location "C:\X" with version "2.0" gives
            // "C:\X\2.0\Components". Every other app keeps its location unchanged.
            switch (appName)
            {
                case var name when string.Equals(name, "SettingUtility", StringComparison.OrdinalIgnoreCase):
                    return SpecialDirectory.SettingUtilDirectory;
                case var name when string.Equals(name, "Components", StringComparison.OrdinalIgnoreCase):
                    // The entry of the application key itself has no version.
                    return Path.Combine(location, appVersion ?? string.Empty, appName);
                default:
                    return location;
            }
        }

        /// <summary>
        /// レジストリから製品バージョンを取得します。
        /// </summary>
        public bool GetProductVersion(string appName, string appVersion, out string productVersion)
        {
            // Only ProductVersion is requested, and the first entry whose AppName and AppVersion
            // both match exactly, with case counting, supplies it. A null appVersion matches the
            // entry for the application key itself. If nothing matches, the ?. leaves
            // productVersion null, and the method returns true only for a non-empty value.
            productVersion = null;
            if (GetProductInfo(new string[] { KeyProductVersion }, out Dictionary<string, string>[] productInfos))
            {
                productInfos.FirstOrDefault((Dictionary<string, string> info) =>
                {
                    return info.TryGetValue(KeyAppName, out string name) && appName == name
                    && info.TryGetValue(KeyAppVersion, out string ver) && appVersion == ver;
                })?.TryGetValue(KeyProductVersion, out productVersion);
            }
            return !string.IsNullOrEmpty(productVersion);
        }

        /// <summary>
        /// レジストリから指定した条件の情報を取得します。
        /// </summary>
        /// <param name="regKeyNames">取得対象の値</param>
        /// <param name="productInfos">配列</param>
        public bool GetProductInfo(string[] regKeyNames, out Dictionary<string, string>[] productInfos)
        {
            // The output stays null if the walk returns early because the root key is missing;
            // callers must check the return value before using it.
            productInfos = null;
            var productList = new List<Dictionary<string, string>>();
            // Every opened key is recorded here, so the finally block can close all of them,
            // including those opened before an exception.
            var openedRegKeyAll = new List<IRegistryKey>();
            try
            {
                IRegistryKey keyRoot = RegistryAccessor.OpenLocalMachineSubKey(PreferenceSUCommon.RegKeyRoot);
                if (keyRoot == null)
                {
                    // The finally block still runs on this path, closing nothing.
                    return false;
                }
                openedRegKeyAll.Add(keyRoot);

                // Each direct subkey name of the root key is taken as an application name.
                foreach (string appName in keyRoot.GetSubKeyNames())
                {
                    IRegistryKey keyApp = keyRoot.OpenSubKey(appName);
                    if (keyApp == null)
                    {
                        continue;
                    }
                    openedRegKeyAll.Add(keyApp);

                    if (FindRegKeyValue(keyApp, regKeyNames, out Dictionary<string, string> regKeyValueMap))
                    {
                        // The entry for the application key itself gets a null AppVersion, which
                        // is how GetProductVersion and AdjustLocation tell it apart from its
                        // version subkeys.
                        productList.Add(new Dictionary<string, string>(regKeyValueMap) { { KeyAppName, appName }, { KeyAppVersion, null } });
                    }
                    // A key with no subkeys contributes at most the single entry above.
                    string[] subKeyNames = keyApp.GetSubKeyNames();
                    if (subKeyNames == null || subKeyNames.Length < 1)
                    {
                        continue;
                    }
                    foreach (string appVersion in subKeyNames)
                    {
                        // Each version subkey that holds a requested value becomes its own entry,
                        // with the subkey name as AppVersion.
                        IRegistryKey keySubApp = keyApp.OpenSubKey(appVersion);
                        if (keySubApp == null)
                        {
                            continue;
                        }
                        openedRegKeyAll.Add(keySubApp);

                        if (FindRegKeyValue(keySubApp, regKeyNames, out regKeyValueMap))
                        {
                            productList.Add(new Dictionary<string, string>(regKeyValueMap) { { KeyAppName, appName }, { KeyAppVersion, appVersion } });
                        }
                    }
                }
                // Under these extra roots a subkey's name must be turned into an app name and
                // version by the root's delegate. A subkey whose name the delegate rejects is
                // dropped, even when it holds requested values.
                foreach (ProductRegKey productKey in _additionalProductRegKeys)
                {
                    IRegistryKey keyRootProduct = RegistryAccessor.OpenLocalMachineSubKey(productKey.KeyRoot);
                    if (keyRootProduct == null)
                    {
                        continue;
                    }
                    openedRegKeyAll.Add(keyRootProduct);

                    string[] subKeyNames = keyRootProduct.GetSubKeyNames();
                    if (subKeyNames == null || subKeyNames.Length < 1)
                    {
                        continue;
                    }
                    foreach (string subKeyName in subKeyNames)
                    {
                        IRegistryKey keyApp = keyRootProduct.OpenSubKey(subKeyName);
                        if (keyApp == null)
                        {
                            continue;
                        }
                        openedRegKeyAll.Add(keyApp);
                        if (FindRegKeyValue(keyApp, regKeyNames, out Dictionary<string, string> regKeyValueMap) &&
                        productKey.GetAppNameVersion(subKeyName, out string appName, out string appVersion))
                        {
                            productList.Add(new Dictionary<string, string>(regKeyValueMap) { { KeyAppName, appName }, { KeyAppVersion, appVersion } });
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Every key recorded in openedRegKeyAll is closed once, whether the walk finished
                // or threw.
                foreach (var key in openedRegKeyAll)
                {
                    key.Close();
                }
            }
            // This runs after the finally block, so entries gathered before a swallowed exception
            // are still returned. Each entry is rebuilt by AdjustLocationInRegKeyValue, which also
            // gives it a Location key.
            productInfos = productList.ConvertAll(AdjustLocationInRegKeyValue).ToArray();
            return productInfos.Length > 0;
        }
        /// <summary>
        /// コンポーネント毎のバージョンをKeyを取得します
        /// </summary>
        /// <param name="regKey">対象のコンポーネント名を格納したレジストリKey</param>
        /// <param name="regKeyNames">取得対象のレジストリKey</param>
        /// <param name="regKeyValueMap">取得したKey・Value情報のコレクション</param>
        private static bool FindRegKeyValue(IRegistryKey regKey, string[] regKeyNames, out Dictionary<string, string> regKeyValueMap)
        {
            // Only values stored as strings are copied; missing or non-string values are left out
            // of the map.
            regKeyValueMap = new Dictionary<string, string>();
            foreach (string regKeyName in regKeyNames)
            {
                if (regKey.GetValue(regKeyName) is string value)
                {
                    regKeyValueMap[regKeyName] = value;
                }
            }

            // When the caller asks for Component or Plugin, every value name starting with that
            // word, apart from its ProductVersion companions, is checked as a flag. For example,
            // if Component_A is "1" and Component_A_ProductVersion is "3.0", the map gets
            // Component_A_ProductVersion mapped to "3.0"; flags other than "1" are ignored.
            foreach (var keyComponent in new string[] { KeyComponent, KeyPlugin })
            {
                if (regKeyNames.Contains(keyComponent))
                {
                    foreach (var comp in regKey.GetValueNames().Where((item) => item.StartsWith(keyComponent) && !item.EndsWith(KeyProductVersion)).ToArray())
                    {
                        if ("1" == regKey.GetValue(comp) as string)
                        {
                            var keyProductVersion = comp + "_" + KeyProductVersion;
                            if (regKey.GetValue(keyProductVersion) is string productVersion)
                            {
                                regKeyValueMap[keyProductVersion] = productVersion;
                            }
                        }
                    }
                }
            }

            // A key counts as found when at least one value was copied, even if all of them are
            // component or plugin versions.
            return regKeyValueMap.Count > 0;
        }

        /// <summary>
        /// Adds an empty Location when the entry lacks one, so AdjustLocation runs for every entry,
        /// then returns a new dictionary in which only Location is changed. For example, a
        /// SettingUtility entry with no Location still ends up with SettingUtilDirectory.
        /// </summary>
        private Dictionary<string, string> AdjustLocationInRegKeyValue(Dictionary<string, string> regKeyValueMap)
        {
            regKeyValueMap.TryGetValue(KeyAppName, out string appName);
            regKeyValueMap.TryGetValue(KeyAppVersion, out string appVersion);
            if (!regKeyValueMap.TryGetValue(PreferenceSUCommon.regKeyLocation, out string _))
            {
                regKeyValueMap[PreferenceSUCommon.regKeyLocation] = string.Empty;
            }
            return regKeyValueMap.ToDictionary(item => item.Key, item => item.Key == PreferenceSUCommon.regKeyLocation ? AdjustLocation(appName, appVersion, item.Value) : item.Value);
        }

        /// <summary>
        /// GetProductInfo adds AppName and AppVersion to every result dictionary; the other keys
        /// are requested value names or flag prefixes.
        /// </summary>
        public static readonly string KeySettingUtility = "SettingUtility";
        public static readonly string KeyAppName = "AppName";
        public static readonly string KeyAppVersion = "AppVersion";
        public static readonly string KeyProductVersion = "ProductVersion";
        public static readonly string KeyComponent = "Component";
        public static readonly string KeyPlugin = "Plugin";

        /// <summary>パッケージ情報を格納しているレジストリキーが共通している複数のコンポーネントが格納されているサブキーから製品・設定バージョン情報を取得するメソッドのデリゲート</summary>
        /// <param name="keyName">サブキー名</param>
        /// <param name="appName">アプリケーション名</param>
        /// <param name="appVersion">アプリケーションの設定バージョン</param>
        /// <returns>サブキー名からアプリケーションの情報を取得できる場合はtrue</returns>
        private delegate bool GetAppNameVersion(string keyName, out string appName, out string appVersion);

        /// <summary>
        /// 追加のサブキーを定義した構造体
        /// </summary>
        private class ProductRegKey
        {
            /// <summary>
            /// Pairs an extra root key path with the delegate that turns its subkey names into an
            /// app name and version.
            /// </summary>
            private string _keyRoot;
            private GetAppNameVersion _appNameVersionGetter;

            public ProductRegKey(string keyRoot, GetAppNameVersion appNameVersionGetter)
            {
                _keyRoot = keyRoot;
                _appNameVersionGetter = appNameVersionGetter;
            }
            public string KeyRoot
            {
                get
                {
                    return _keyRoot;
                }
            }

            public bool GetAppNameVersion(string keyName, out string appName, out string appVersion)
            {
                // With no delegate, every subkey under this root is rejected, so nothing from that
                // root is ever collected.
                if (_appNameVersionGetter != null)
                {
                    return _appNameVersionGetter(keyName, out appName, out appVersion);
                }
                appName = null;
                appVersion = null;
                return false;
            }

        }
    }
}
