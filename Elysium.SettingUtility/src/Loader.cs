/*
 * Joins the public, reassignable DLL file name onto PathResolver's directory.
 */
namespace Elysium.SettingUtility;

using System.IO;

public static class Loader
{
    public static string DllFileName = "SettingUtilCil.dll";
    public static string DllPath => Path.Combine(PathResolver.Directory, DllFileName);
}
