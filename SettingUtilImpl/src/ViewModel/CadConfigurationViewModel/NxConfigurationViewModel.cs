/*
 * Edits an NX configuration. On top of the base dialog it adds the custom dat file path, kept in
 * the working copy under the common original-custom-dat-path key. The path can be typed directly
 * or chosen through a lazily created file picker. The picker starts in the install directory as it
 * was when the picker was first requested.
 */
using System.Windows;
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.ViewModel;
using SettingUtilImpl.Model;
using static SettingUtilImpl.Model.Preference;
using SettingUtilImpl.Properties;

namespace SettingUtilImpl.ViewModel.CadConfigurationViewModel
{
    /// <summary>
    /// NX用プロパティ管理クラス
    /// </summary>
    public sealed class NxConfigurationViewModel : BaseConfigurationViewModel
    {
        #region field
        /// <summary>
        /// カスタムdatファイルパス設定コマンド用View Model
        /// </summary>
        private FileSelectionCommandViewModel _originalCustomDatPathSelectionCommandViewModel;

        #endregion field

        #region constructor
        public NxConfigurationViewModel(ConfigurationCad configurationCad, UserInteraction userInteraction)
            : base(configurationCad, userInteraction)
        {
        }
        #endregion constructor

        #region properties

        // カスタムdatファイルパス
        public string OriginalCustomDatPath
        {
            set
            {
                // The OriginalCustomDatPath key must already be in the parameter dictionary, or this
                // throws KeyNotFoundException.
                if (this._workingConfigurationCad.ConfigurationParameterDictionary[InstallerHelper.Common.KeyOriginalCustomDatPath] != value)
                {
                    // 入力文字列値はそのまま設定して良い
                    this._workingConfigurationCad.ConfigurationParameterDictionary[InstallerHelper.Common.KeyOriginalCustomDatPath] = value;
                    this.OnPropertyChanged(nameof(OriginalCustomDatPath));
                }
            }

            get
            {
                // The getter also indexes the dictionary directly, so the key must be present
                // before a view first binds to this property.
                return this._workingConfigurationCad.ConfigurationParameterDictionary[InstallerHelper.Common.KeyOriginalCustomDatPath];
            }
        }

        /// <summary>
        /// カスタムdatファイルパス設定コマンド用View Model
        /// </summary>
        public FileSelectionCommandViewModel OriginalCustomDatPathSelectionCommandViewModel
        {
            get
            {
                if (this._originalCustomDatPathSelectionCommandViewModel == null)
                {
                    // A chosen path goes through OriginalCustomDatPath, so it is stored in the
                    // working copy and notified. The callback ignores its index argument.
                    this._originalCustomDatPathSelectionCommandViewModel = new FileSelectionCommandViewModel(
                        "...", this._userInteraction, () => this.OriginalCustomDatPath, (path, index) => { this.OriginalCustomDatPath = path; }, false);
                    // Set only when the picker is created. The base CadInstallDir setter does not
                    // notify this property, so a later change of install directory leaves the
                    // earlier starting folder.
                    this._originalCustomDatPathSelectionCommandViewModel.InitialDirectory = this._workingConfigurationCad.CadInstallDir;
                }

                return this._originalCustomDatPathSelectionCommandViewModel;
            }
        }
        #endregion properties


    }
}
