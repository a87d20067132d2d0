// Stand-in for the Windows shell object "WScript.Shell" (a COM component of Windows that can't be
// had here). Microsoft.VisualBasic.Interaction.CreateObject("WScript.Shell") finds this class by its
// ProgId when its assembly lies beside the program. This machine has no shell links, so Save writes
// a plain text file at the shortcut's path recording TargetPath and Arguments.
using IWshRuntimeLibrary;
using System.IO;
using System.Runtime.InteropServices;

namespace WScriptShell
{
    [ProgId("WScript.Shell")]
    public class WshShell : IWshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
        }

        public string Arguments { get; set; }

        public string FullName { get; }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments });
        }
    }
}
