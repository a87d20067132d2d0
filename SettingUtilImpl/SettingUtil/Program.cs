using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SettingUtilImpl;
using SettingUtilImpl.Model;

namespace SettingUtil
{
    /// <summary>
    /// Started by the launcher with the user's arguments (the settings dialog), and again by the
    /// library, elevated, for /Command:Write and /Command:Shortcut.
    /// </summary>
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // "/Name" or "/Name:value", split at the first colon.
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                int colon = arg.IndexOf(':');
                options[colon < 0 ? arg : arg.Substring(0, colon)] = colon < 0 ? "" : arg.Substring(colon + 1);
            }
            string Option(string name) => options.TryGetValue(name, out var value) ? value : null;

            PreferenceSU.SetCompanyAndSeries(Option("/Company") ?? "", Option("/Series") ?? "");
            string appName = Option("/AppName");
            string appVersion = Option("/AppVersion");
            bool individual = options.ContainsKey("/Individual");

            switch (Option("/Command"))
            {
                case null:
                    return ShowDialog(appName, appVersion, individual ? 2 : -1, Option("/CadId"));
                case "Write":
                    // This run is the elevated one: it must not ask for elevation again.
                    PreferenceSU.RunAsAdmin = options.ContainsKey("/RunAs");
                    return PreferenceSU.WriteSettingsFromJsonFile(0, appName, appVersion, Option("/TargetPath")) ? 0 : 1;
                case "Shortcut":
                    PreferenceSU.RunAsAdmin = options.ContainsKey("/ReRunAsAdmin");
                    return CreateShortcuts(new PreferenceLoader().Load(null, appName, appVersion, individual ? -1 : 0),
                        (Option("/CadId") ?? "").Split(','), (Option("/CadVersion") ?? "").Split(','),
                        options.ContainsKey("/CreateShortcutInDesktop"), options.ContainsKey("/CreateShortcutInProgramMenu"));
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Shortcuts for each CAD id and version pair; 1 when a pair is not configured.
        /// </summary>
        private static int CreateShortcuts(Preference preference, string[] cadIds, string[] cadVersions, bool inDesktop, bool inProgramMenu)
        {
            int result = 0;
            for (int i = 0; i < cadIds.Length && i < cadVersions.Length; i++)
            {
                var configuration = preference.CadConfigurationListList
                    .Where(list => list.CadId == cadIds[i])
                    .SelectMany(list => list.ConfigurationList)
                    .FirstOrDefault(configurationCad => configurationCad.CadVersion == cadVersions[i]);
                if (configuration == null)
                {
                    result = 1;
                    continue;
                }
                if (inDesktop)
                {
                    preference.PrepareCadShortcutInDesktop(configuration);
                }
                if (inProgramMenu)
                {
                    preference.PrepareCadShortcutInProgramMenu(preference.ProgramMenuDirectoryName, configuration);
                }
            }
            return result;
        }

        /// <summary>
        /// Kept out of Main: the dialog is WPF, which only Windows has.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ShowDialog(string appName, string appVersion, int user, string cadId)
        {
            return SettingUtilityDialog.Show(appName, appVersion, null, user, cadId);
        }
    }
}
