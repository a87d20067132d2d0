/*
 * Builds the text of an About view that lists installed products. The constructor asks
 * PreferenceSU for product details, sorts them with CompareProductInfo, and concatenates one block
 * per product into the string exposed by ProductInfo. Sorting puts the setting utility first, then
 * other products by name, and products sharing a name by ascending numeric version.
 */
using SettingUtilImpl.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Elysium;
using Elysium.ApplicationBase;
using SettingUtilImpl.Properties;

namespace SettingUtilImpl.ViewModel
{
    public class About3DxSUITEViewModel : ViewModelBase
    {
        // Private variables
        private string _productInfo = "";

        public About3DxSUITEViewModel()
        {
            // These four keys are printed first, in this order, under each product, and the second
            // loop excludes them so none is printed twice.
            string[] keys = new string[] { "ProductVersion", "Location", "Component", "Plugin" };
            // If the lookup fails, ProductInfo stays an empty string and DisplayName is not set.
            if (PreferenceSU.GetProductInfo(keys, out Dictionary<string, string>[] productInfos))
            {
                DisplayName = Resources.E3DsProduct;
                SortProductInfo(productInfos);
                foreach (var productInfo in productInfos)
                {
                    // The indexer needs every entry to hold the name and version keys; a missing
                    // one throws KeyNotFoundException.
                    _productInfo += productInfo[PreferenceSU.KeyAppName] + " " + productInfo[PreferenceSU.KeyAppVersion] + "\n";
                    string spaces = new string(' ', 4);
                    foreach (var key in keys)
                    {
                        if (productInfo.TryGetValue(key, out var value))
                        {
                            _productInfo += spaces + key + " : " + value + "\n";
                        }
                    }
                    // Remaining keys follow in the dictionary's enumeration order with underscores
                    // shown as spaces, so 'Install_Path' prints as 'Install Path'.
                    foreach (var pair in productInfo.Where(item => !keys.Contains(item.Key) && item.Key != PreferenceSU.KeyAppName && item.Key != PreferenceSU.KeyAppVersion))
                    {
                        _productInfo += spaces + pair.Key.Replace('_', ' ') + " : " + pair.Value + "\n";
                    }
                    _productInfo += "\n";
                }
            }
        }

        class CompareProductInfo : IComparer<Dictionary<string, string>>
        {
            public int Compare(Dictionary<string, string> item1, Dictionary<string, string> item2)
            {
                item1.TryGetValue(PreferenceSU.KeyAppName, out string appName1);
                item2.TryGetValue(PreferenceSU.KeyAppName, out string appName2);

                // The inequality check is ordinal and case-sensitive, while the setting-utility
                // match ignores case; any other pair is ordered by the current culture, where a
                // missing (null) name sorts first.
                if (appName1 != appName2)
                {
                    string settingUtilityValue = PreferenceSU.KeySettingUtility;
                    if (string.Equals(appName1, settingUtilityValue, StringComparison.OrdinalIgnoreCase))
                    {
                        return -1;
                    }
                    else if (string.Equals(appName2, settingUtilityValue, StringComparison.OrdinalIgnoreCase))
                    {
                        return 1;
                    }

                    return string.Compare(appName1, appName2);
                }

                return CompareVersion(GetVersionString(item1), GetVersionString(item2));
            }

            private int CompareVersion(string versionString1, string versionString2)
            {
                // An empty or missing version sorts before any non-empty one.
                if (string.IsNullOrEmpty(versionString1))
                {
                    if (string.IsNullOrEmpty(versionString2))
                    {
                        return 0;
                    }

                    return -1;
                }
                else
                {
                    if (string.IsNullOrEmpty(versionString2))
                    {
                        return 1;
                    }
                }

                // A segment that does not parse, such as the empty one in '1..2' or a number too
                // large for int, becomes 0.
                int[] versions1 = Array.ConvertAll(versionString1.Split('.'), item =>
                {
                    int.TryParse(item, out int result);
                    return result;
                });
                int[] versions2 = Array.ConvertAll(versionString2.Split('.'), item =>
                {
                    int.TryParse(item, out int result);
                    return result;
                });

                for (int i = 0; i < versions1.Length || i < versions2.Length; i++)
                {
                    // A missing segment counts as int.MinValue, so '1.2' against '1.2.0' compares
                    // MinValue to 0 and returns -1. Segments compare numerically, so '10.1' sorts
                    // after '9.5'.
                    int version1 = (i < versions1.Length) ? versions1[i] : int.MinValue;
                    int version2 = (i < versions2.Length) ? versions2[i] : int.MinValue;

                    if (version1 != version2)
                    {
                        return version1.CompareTo(version2);
                    }
                }

                return 0;
            }

            private string GetVersionString(Dictionary<string, string> productInfo)
            {
                // ProductVersion is preferred, with the app version key as fallback; if neither
                // exists the version is empty.
                if (!productInfo.TryGetValue("ProductVersion", out string versionString))
                {
                    if (!productInfo.TryGetValue(PreferenceSU.KeyAppVersion, out versionString))
                    {
                        return "";
                    }
                }
                // Every character other than digits and dots is dropped, so 'v2.1-rc' becomes
                // '2.1'.
                return Regex.Replace(versionString, @"[^0-9.]", "");
            }
        }

        private static void SortProductInfo(Dictionary<string, string>[] productInfoArray)
        {
            // Array.Sort is not stable, so entries that compare equal may appear in any order.
            Array.Sort(productInfoArray, new CompareProductInfo());
        }

        // Public binding members 
        public string ProductInfo { get { return _productInfo; } }
    }
}
