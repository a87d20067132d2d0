/*
 * Sets up preference data for an app and version at three user levels in turn: Machine, Admin,
 * then User. For each level the latest-settings copier either updates that version's existing data
 * or carries forward the newest older version's data, applying the options with Overwrite at
 * Machine and Clear elsewhere. Only at Machine, and only when the options hold a value, does a
 * failed copy lead to writing new data built from the options alone. InitializeArguments carries
 * the input, including its nested options class.
 */
namespace SettingUtilImpl.Model.UseCase
{
    public class InitializeArguments
    {
        public int User { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public InitializeUpdateOptions UpdateOptions { get; set; }

        public class InitializeUpdateOptions
        {
            public string LicServer { get; set; }
            public string LicPort { get; set; }
            public string LicenseFile { get; set; }
            public string ScenarioDir { get; set; }
            public bool InitCadConfig { get; set; }

            // autodesk/mechanical preference用
            public string ComponentDir { get; set; }

            // daive preference用
            public string CustomComponentDir { get; set; }
            public string WorkDir { get; set; }


            /// <summary>
            /// True when any option string is non-empty or InitCadConfig is set; Initialize checks
            /// it before building fresh Machine data when nothing can be copied.
            /// </summary>
            public bool HasValue
            {
                get
                {
                    return !string.IsNullOrEmpty(LicServer)
                            || !string.IsNullOrEmpty(LicPort)
                            || !string.IsNullOrEmpty(LicenseFile)
                            || !string.IsNullOrEmpty(ScenarioDir)
                            || !string.IsNullOrEmpty(ComponentDir)
                            || !string.IsNullOrEmpty(CustomComponentDir)
                            || !string.IsNullOrEmpty(WorkDir)
                            || InitCadConfig
                            ;
                }
            }
        }

    }


    class PreferenceSUSettingsInitializer
    {
        private IPreferenceSUSettingsWriter SettingsWriter { get; }
        private IPreferenceSULatestSettingsCopier LatestSettingsCopier { get; }

        public PreferenceSUSettingsInitializer(IPreferenceSUSettingsWriter settingsWriter, IPreferenceSULatestSettingsCopier latestSettingsCopier)
        {
            SettingsWriter = settingsWriter;
            LatestSettingsCopier = latestSettingsCopier;
        }
        public bool Initialize(InitializeArguments input)
        {
            if (input == null)
            {
                return false;
            }

            var result = true;
            var order = new int[] { (int)PreferenceSUCommon.EnvMode.Machine, (int)PreferenceSUCommon.EnvMode.Admin, (int)PreferenceSUCommon.EnvMode.User };
            foreach (int user in order)
            {
                // Machine level writes the given options; Admin and User clear the same fields so the
                // machine values show through.
                PreferenceSUCommon.UpdateMethod updateMethod = ((user == (int)PreferenceSUCommon.EnvMode.Machine) ? PreferenceSUCommon.UpdateMethod.Overwrite : PreferenceSUCommon.UpdateMethod.Clear);
                // A false return and null data both mean nothing was available for this level; for
                // Admin and User that case is skipped and leaves result unchanged.
                if (!LatestSettingsCopier.CopyLatestSettings(user, input.AppName, input.AppVersion, input.UpdateOptions, updateMethod, out PreferenceSUData copiedData, out _) || copiedData == null)
                {
                    if (user == (int)PreferenceSUCommon.EnvMode.Machine)
                    {
                        // 存在しなければ、入力情報のみ反映した情報を作成する
                        if (input.UpdateOptions?.HasValue ?? false)
                        {
                            var newData = new PreferenceSUData(true);
                            // The value UpdatePreference returns replaces newData, so that
                            // returned object is what gets written.
                            newData = PreferenceSUCommon.UpdatePreference(newData, user, input.AppName, input.AppVersion, input.UpdateOptions, updateMethod, false);

                            if (!SettingsWriter.WriteSettings(user, input.AppName, input.AppVersion, newData, out _))
                            {
                                result = false;
                            }
                        }
                    }

                }
            }

            // Example: if copying at Machine fails and no option is set, nothing is written and
            // the method still returns true; only a failed fallback write at Machine makes it
            // false.
            return result;

        }
    }
}
