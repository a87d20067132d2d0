/*
 * Edits a CAD configuration through a private working copy, so the changes can be thrown away. The
 * constructor builds that copy from the caller's ConfigurationCad, carrying over the install
 * directory and every parameter entry. The properties and the lazily created directory picker read
 * and write only the copy. The OK command writes the install directory and parameter dictionary
 * back to the original and then asks to close; Cancel only asks to close. Subclasses add
 * CAD-specific parameter properties on top of _workingConfigurationCad, so their edits follow the
 * same OK/Cancel rule.
 */
using System.Windows.Input;
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.Properties;
using Elysium.ApplicationBase.ViewModel;
using SettingUtilImpl.Model;
using static SettingUtilImpl.Model.Preference;

namespace SettingUtilImpl.ViewModel.CadConfigurationViewModel
{
    public class BaseConfigurationViewModel : WorkspaceViewModel
    {
        #region field

        /// <summary>
        /// Working copy that the dialog edits. It is shared with subclasses so their own properties
        /// stay inside the edit that Cancel can discard.
        /// </summary>
        protected readonly ConfigurationCad _workingConfigurationCad;

        /// <summary>
        /// Configuration passed in by the caller. It is written only when the OK command runs.
        /// </summary>
        private readonly ConfigurationCad _configurationCad;

        protected readonly UserInteraction _userInteraction;
        private DirectorySelectionCommandViewModel _cadInstallDirSelectionCommandViewModel;
        private CommandViewModel _okCommandViewModel;
        private CommandViewModel _cancelCommandViewModel;

        #endregion field

        #region constructor

        public BaseConfigurationViewModel(ConfigurationCad configurationCad, UserInteraction userInteraction)
        {
            this._configurationCad = configurationCad;
            this._userInteraction = userInteraction;

            this._workingConfigurationCad = new ConfigurationCad(
                configurationCad.CadId,
                configurationCad.CadVersion,
                configurationCad.CadVersionDisplayName,
                configurationCad.ConfigDefinitionList,
                null,
                configurationCad.IsCadConfig
                );
            this._workingConfigurationCad.CadInstallDir = configurationCad.CadInstallDir;
            // Copies each key and value through the indexer, so a key that is already present in
            // the copy is overwritten rather than added twice.
            foreach (var parameter in configurationCad.ConfigurationParameterDictionary)
            {
                this._workingConfigurationCad.ConfigurationParameterDictionary[parameter.Key] = parameter.Value;
            }
        }

        #endregion constructor

        #region properties

        public override string DisplayName
        {
            get
            {
                // The title combines the CAD id with the display name of the version, both taken
                // from the working copy.
                return InstallerHelper.Common.CreateCadWithVersionDisplayName(this._workingConfigurationCad.CadId, this._workingConfigurationCad.CadVersionDisplayName);
            }
        }

        // CAD インストールディレクトリ
        public virtual string CadInstallDir
        {
            set
            {
                // Notifies only on a real change, so assigning the same path again raises no
                // event.
                if (this._workingConfigurationCad.CadInstallDir != value)
                {
                    this._workingConfigurationCad.CadInstallDir = value;
                    this.OnPropertyChanged(nameof(CadInstallDir));
                }
            }

            get
            {
                return this._workingConfigurationCad.CadInstallDir;
            }
        }

        /// <summary>
        /// CAD インストールディレクトリ設定コマンド用View Model
        /// </summary>
        public DirectorySelectionCommandViewModel CadInstallDirSelectionCommandViewModel
        {
            get
            {
                if (this._cadInstallDirSelectionCommandViewModel == null)
                {
                    // Created on first access and reused after that. The setter lambda sends a
                    // picked folder through CadInstallDir, so it triggers the same change
                    // notification as typed input, including a subclass override.
                    this._cadInstallDirSelectionCommandViewModel = new DirectorySelectionCommandViewModel(
                        "...", this._userInteraction, () => this.CadInstallDir, (path) => { this.CadInstallDir = path; });
                }

                return this._cadInstallDirSelectionCommandViewModel;
            }
        }

        /// <summary>
        /// Okコマンド用View Model
        /// </summary>
        public CommandViewModel OkCommandViewModel
        {
            get
            {
                if (this._okCommandViewModel == null)
                {
                    this._okCommandViewModel = new CommandViewModel(
                        Resources.Ok, new RelayCommand((param) =>
                        {
                            // Writes back only the install directory and the parameter dictionary.
                            // No other member of the original is touched here.
                            this._configurationCad.CadInstallDir = this._workingConfigurationCad.CadInstallDir;
                            this._configurationCad.ConfigurationParameterDictionary = this._workingConfigurationCad.ConfigurationParameterDictionary;
                            this.OnRequestClose();
                        }));
                }

                return this._okCommandViewModel;
            }
        }

        /// <summary>
        /// Cancelコマンド用View Model
        /// </summary>
        public CommandViewModel CancelCommandViewModel
        {
            get
            {
                if (this._cancelCommandViewModel == null)
                {
                    this._cancelCommandViewModel = new CommandViewModel(
                        Resources.Cancel, new RelayCommand((param) =>
                        {
                            // Cancel discards the edits simply by writing nothing back before
                            // closing.
                            this.OnRequestClose();
                        }));
                }

                return this._cancelCommandViewModel;
            }
        }

        #endregion properties
    }
}
