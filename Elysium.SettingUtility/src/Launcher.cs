/*
 * Joins the executable file name onto the directory PathResolver resolves.
 */
using System.IO;

namespace Elysium.SettingUtility;

public static class Launcher
{
    private static string ExeFileName = "SettingUtil.exe";
    public static string ExePath => Path.Combine(PathResolver.Directory, ExeFileName);
}
