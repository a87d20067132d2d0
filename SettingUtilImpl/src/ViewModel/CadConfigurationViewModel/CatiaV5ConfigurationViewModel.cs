/*
 * Edits a CATIA configuration whose extra setting is an environment file path, stored in the
 * working copy under the V6 original-env-file-path key. The constructor chooses V6 or V5 mode from
 * the CAD id. That mode sets the description text and decides how the file picker picks its
 * starting folder. Changing the install directory also raises a notification for the picker view
 * model, so bound views fetch it again; in V6 mode they then get a start folder recomputed from
 * the new directory.
 */
using System;
using System.IO;
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.ViewModel;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.Asfalis;
using static SettingUtilImpl.Model.Preference;
using SettingUtilImpl.Properties;

namespace SettingUtilImpl.ViewModel.CadConfigurationViewModel
{
    /// <summary>
    /// CATIA V6/V5用プロパティ管理クラス
    /// </summary>
    public sealed class CatiaV5ConfigurationViewModel : BaseConfigurationViewModel
    {
        #region field

        /// <summary>
        /// V6モードか否か
        /// </summary>
        private readonly bool isV6Mode;

        /// <summary>
        /// 環境設定ファイルパス設定コマンド用View Model
        /// </summary>
        private FileSelectionCommandViewModel _originalEnvFilePathSelectionCommandViewModel;

        #endregion field

        #region constructor

        public CatiaV5ConfigurationViewModel(ConfigurationCad configurationCad, UserInteraction userInteraction)
            : base(configurationCad, userInteraction)
        {
            // Only CatiaV6_Xcad selects V6 mode. Every other id gets the V5 description and the
            // fixed V5 start folder.
            if (CadId.CatiaV6_Xcad == configurationCad.CadId)
            {
                this.EnvFileDescription = Resources.CatiaV6EnvFilePath;
                this.isV6Mode = true;
            }
            else
            {
                this.EnvFileDescription = Resources.CatiaV5EnvFilePath;
                this.isV6Mode = false;
            }
        }

        #endregion constructor

        #region properties

        // 環境設定ファイルパス
        public string OriginalEnvFilePath
        {
            set
            {
                // The dictionary indexer is read before any write, so the OriginalEnvFilePath key must
                // already be in the parameter dictionary, or this throws KeyNotFoundException.
                if (this._workingConfigurationCad.ConfigurationParameterDictionary[InstallerHelper.V6.KeyOriginalEnvFilePath] != value)
                {
                    this._workingConfigurationCad.ConfigurationParameterDictionary[InstallerHelper.V6.KeyOriginalEnvFilePath] = value;
                    this.OnPropertyChanged(nameof(OriginalEnvFilePath));
                }
            }

            get
            {
                // The getter also indexes the dictionary directly, so the key must already be
                // present when a view first reads the property.
                return this._workingConfigurationCad.ConfigurationParameterDictionary[InstallerHelper.V6.KeyOriginalEnvFilePath];
            }
        }

        // CADインストールディレクトリ
        public override string CadInstallDir
        {
            set
            {
                if (this._workingConfigurationCad.CadInstallDir != value)
                {
                    this._workingConfigurationCad.CadInstallDir = value;
                    this.OnPropertyChanged(nameof(CadInstallDir));
                    // This notification makes bindings read the picker property again. In V6 mode
                    // that read resets InitialDirectory from the new install directory.
                    this.OnPropertyChanged(nameof(OriginalEnvFilePathSelectionCommandViewModel));
                }
            }

            get
            {
                return this._workingConfigurationCad.CadInstallDir;
            }
        }

        /// <summary>
        /// 環境設定ファイルパスの説明
        /// </summary>
        public string EnvFileDescription { get; } = null;

        /// <summary>
        /// 環境設定ファイルパス設定コマンド用View Model
        /// </summary>
        public FileSelectionCommandViewModel OriginalEnvFilePathSelectionCommandViewModel
        {
            get
            {
                if (this._originalEnvFilePathSelectionCommandViewModel == null)
                {
                    // Built once. A chosen path goes through OriginalEnvFilePath, so it lands in
                    // the working copy and raises a notification. The callback ignores its index
                    // argument.
                    this._originalEnvFilePathSelectionCommandViewModel = new FileSelectionCommandViewModel(
                        "...", this._userInteraction, () => this.OriginalEnvFilePath, (path, index) => { this.OriginalEnvFilePath = path; }, false);
                    if (!isV6Mode)
                    {
                        // The V5 start folder is set only once, at creation:
                        // DassaultSystemes\CATEnv under the common application data folder, for
                        // example C:\ProgramData\DassaultSystemes\CATEnv on a usual Windows setup.
                        this._originalEnvFilePathSelectionCommandViewModel.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DassaultSystemes\\CATEnv");
                    }
                }

                if (isV6Mode)
                {
                    // The V6 start folder is recomputed on every access as a CATEnv folder next to
                    // the install directory. For example, D:\CAD\win_b64 gives
                    // D:\CAD\win_b64\..\CATEnv, which is passed to NormalizePath. If CadInstallDir
                    // is null, Path.Combine throws.
                    var dir = PreferenceSUCommon.NormalizePath(Path.Combine(this.CadInstallDir, @"..\CATEnv"));
                    this._originalEnvFilePathSelectionCommandViewModel.InitialDirectory = dir;
                }

                return this._originalEnvFilePathSelectionCommandViewModel;
            }
        }
        #endregion properties
    }
}
