/*
 * Holds a version string alongside file and registry strings, each defaulting to empty.
 */
namespace SettingUtilImpl.Model
{
    public class AppVersion
    {
        public string Version { get; set; } = string.Empty;
        public string File { get; set; } = string.Empty;
        public string Registry { get; set; } = string.Empty;
    }
}
