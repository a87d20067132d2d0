/*
 * Resolves a file named basename_lang.xml in a directory: first the requested language, then the
 * fallback language ("en" unless given). It returns the full path of the first file that exists,
 * or an empty string.
 */
using System.IO;

namespace SettingUtilImpl.Model.Asfalis
{
    class AsfalisHelper
    {
        public static string GetAvailableXmlFile(string dir, string basename, string lang, string fallbackLang = "en")
        {
            var fileName = string.Format("{0}_{1}.xml", basename, lang);
            var path = Path.GetFullPath(Path.Combine(dir, fileName));
            if (File.Exists(path))
            {
                return path;
            }

            // When the requested language already equals the fallback, the second probe would test
            // the same path and is skipped.
            if (lang != fallbackLang)
            {
                fileName = string.Format("{0}_{1}.xml", basename, fallbackLang);
                path = Path.GetFullPath(Path.Combine(dir, fileName));
                if (File.Exists(path))
                {
                    return path;
                }
            }

            return "";
        }
    }
}
