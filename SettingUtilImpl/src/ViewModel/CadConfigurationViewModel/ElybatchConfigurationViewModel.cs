/*
 * Backs a dialog that lists the Elybatch settings of one CAD version as key/value entries, each
 * marked reader or writer. The list view model duplicates every entry held by the
 * CadVersionPreferenceViewModel, so all edits happen on copies. OK copies each value back onto the
 * original entry with the same key and type; Cancel just closes. Each
 * ElybatchConfigurationViewModel stores its value in a ConfigurationCad parameter dictionary under
 * ElybatchConfigPrefix + type + "_" + key. It finds its definition by key, which decides whether a
 * folder picker, a file picker or neither is shown, and supplies the help text in the current UI
 * language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.Properties;
using Elysium.ApplicationBase.ViewModel;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.Asfalis;
using SettingUtilImpl.Model.ExtensionMethod;
using static SettingUtilImpl.Model.Preference;
using static SettingUtilImpl.Model.Asfalis.AsfalisConfigSetting;

namespace SettingUtilImpl.ViewModel.CadConfigurationViewModel
{
    public class ElybatchConfigurationListViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// CAD種別情報
        /// </summary>
        private readonly CadVersionPreferenceViewModel _cadVersionPreference;

        /// <summary>
        /// 選択中の設定
        /// </summary>
        private ElybatchConfigurationViewModel _selectedElybatchConfigurationViewModel;

        /// <summary>
        /// Okコマンド用View Model
        /// </summary>
        private CommandViewModel _okCommandViewModel;

        /// <summary>
        /// Cancelコマンド用View Model
        /// </summary>
        private CommandViewModel _cancelCommandViewModel;

        /// <summary>
        /// ElybatchConfigurationViewModelList
        /// </summary>
        public List<ElybatchConfigurationViewModel> ElybatchConfigurationViewModelList { get; set; }

        public ElybatchConfigurationListViewModel(CadVersionPreferenceViewModel cadVersionPreference,
            PreferenceViewModel preferenceViewModel, string cadId)
        {
            _cadVersionPreference = cadVersionPreference;
            // ConvertAll keeps the list order and calls Duplicate on each entry, so every item
            // shown here writes to its own ConfigurationCad. Nothing reaches the preference before
            // OK.
            this.ElybatchConfigurationViewModelList = cadVersionPreference.ElybatchConfigurationViewModelList.ConvertAll(
                (elybatchConfiguration) => elybatchConfiguration.Duplicate());
        }

        public override string DisplayName
        {
            // The window title is the version name of the CAD preference being edited.
            get { return _cadVersionPreference.CadVersionDisplayName; }
        }

        public ElybatchConfigurationViewModel SelectedElybatchConfigurationViewModel
        {
            get
            {
                return _selectedElybatchConfigurationViewModel;
            }
            set
            {
                if (_selectedElybatchConfigurationViewModel != value)
                {
                    _selectedElybatchConfigurationViewModel = value;
                    OnPropertyChanged(nameof(SelectedElybatchConfigurationViewModel));
                }
            }
        }

        public CommandViewModel OkCommandViewModel
        {
            get
            {
                if (this._okCommandViewModel == null)
                {
                    this._okCommandViewModel = new CommandViewModel(
                        Resources.Ok, new RelayCommand((param) =>
                        {
                            // _cadVersionPreference.ElybatchConfigurationViewModelListを、デュプリケートコピーした設定と同等の中身にする
                            _cadVersionPreference.ElybatchConfigurationViewModelList.ForEach((config) =>
                            {
                                // Matching needs both Key and Type, because one key can exist once
                                // as reader and once as writer. An original with no matching copy
                                // keeps its value. Because the copies come from this same list, a
                                // match is found unless ElybatchConfigurationViewModelList has
                                // been replaced.
                                var copiedConfig = ElybatchConfigurationViewModelList.FirstOrDefault((c) =>
                                {
                                    return c.Key == config.Key && c.Type == config.Type;
                                });

                                if(copiedConfig != null)
                                {
                                    // Goes through the Value setter, which writes into the
                                    // original's parameter dictionary and raises a notification,
                                    // even when the value has not changed.
                                    config.Value = copiedConfig.Value;
                                }
                            });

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
                            this.OnRequestClose();
                        }));
                }

                return this._cancelCommandViewModel;
            }
        }
    }

    /// <summary>
    /// アファリスユーザー向けの設定要素ビューモデル クラス
    /// </summary>
    public class ElybatchConfigurationViewModel : ViewModelBase
    {
        #region field

        /// <summary>
        /// Holds the dictionary where Value lives. For a duplicate this is the new configuration
        /// built in Duplicate.
        /// </summary>
        private readonly ConfigurationCad _configurationCad;
        private readonly UserInteraction _userInteraction;
        /// <summary>
        /// Definition whose key matches Key, or null when there is none. With null, both picker
        /// visibilities are Collapsed and HelpMessage is null.
        /// </summary>
        private readonly Config _config;
        private readonly string _type;
        private DirectorySelectionCommandViewModel _directorySelectionCommandViewModel;
        private FileSelectionCommandViewModel _fileSelectionCommandViewModel;

        #endregion field

        #region constructor

        public ElybatchConfigurationViewModel(ConfigurationCad configurationCad, string key, string type, UserInteraction userInteraction)
        {
            this._configurationCad = configurationCad;
            this.Key = key;
            this._type = type;
            this._userInteraction = userInteraction;

            // The loop does not stop at the first match, so when several definitions share a key
            // the last one wins.
            foreach (var config in this._configurationCad.ConfigDefinitionList)
            {
                if (config.Key == this.Key)
                {
                    this._config = config;
                }
            }
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// Reader or Writer を指す文字列
        /// </summary>
        public string Type => this._type;

        public string TypeLabel
        {
            get
            {
                if (ForWriter)
                {
                    return "CAD2ENF";
                }
                else if (ForReader)
                {
                    return "ENF2CAD";
                }

                return null;
            }
        }
        /// <summary>
        /// The comparison is exact and case-sensitive. A type other than writer or reader makes
        /// both flags false, and TypeLabel then returns null.
        /// </summary>
        public bool ForWriter => this._type == "writer";

        public bool ForReader => this._type == "reader";


        public string Key { get; private set; }

        public override string DisplayName
        {
            get
            {
                // Doubles each underscore, so LOG_DIR becomes LOG__DIR. In WPF access-key text a
                // single underscore marks the access key and is hidden, while a doubled one shows
                // as one literal underscore.
                return this.Key.Replace("_", "__");
            }
        }

        public string Value
        {
            get
            {
                // Linear search for the composed name; for type reader and key LOG_DIR that is
                // ElybatchConfigPrefix + "reader_LOG_DIR". A missing entry returns null instead of
                // throwing as the indexer would.
                foreach (var parameter in this._configurationCad.ConfigurationParameterDictionary)
                {
                    if (parameter.Key == ConfigurationCad.ElybatchConfigPrefix + this.Type + "_" + this.Key)
                    {
                        return parameter.Value;
                    }
                }

                return null;
            }

            set
            {
                // The indexer adds the key when it is missing. The notification is raised on every
                // assignment, even when the value is the same.
                var keyName = ConfigurationCad.ElybatchConfigPrefix + this.Type + "_" + this.Key;
                this._configurationCad.ConfigurationParameterDictionary[keyName] = value;
                this.OnPropertyChanged("Value");
            }
        }

        public DirectorySelectionCommandViewModel DirectorySelectionCommandViewModel
        {
            get
            {
                if (this._directorySelectionCommandViewModel == null)
                {
                    // Created once. A picked folder goes through Value, so it is stored under the
                    // composed key and notified.
                    this._directorySelectionCommandViewModel = new DirectorySelectionCommandViewModel(
                        "...", this._userInteraction, () => this.Value, (path) => { this.Value = path; });
                }

                return this._directorySelectionCommandViewModel;
            }
        }

        public Visibility DirectorySelectionVisibility
        {
            get
            {
                if (this._config == null)
                {
                    return Visibility.Collapsed;
                }

                // Only the definition type "directory" shows the folder picker, and only "file"
                // (checked below) shows the file picker. Any other type shows neither.
                if (this._config.Type != "directory")
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public FileSelectionCommandViewModel FileSelectionCommandViewModel
        {
            get
            {
                if (this._fileSelectionCommandViewModel == null)
                {
                    // Built the same way as the folder picker. The callback ignores its index
                    // argument.
                    this._fileSelectionCommandViewModel = new FileSelectionCommandViewModel(
                        "...", this._userInteraction, () => this.Value, (path, index) => { this.Value = path; },false);
                }

                return this._fileSelectionCommandViewModel;
            }
        }

        public Visibility FileSelectionVisibility
        {
            get
            {
                if (this._config == null)
                {
                    return Visibility.Collapsed;
                }

                if (this._config.Type != "file")
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public string HelpMessage
        {
            get
            {
                if (this._config != null)
                {
                    // Uses the two-letter language code of the current UI culture, such as ja or
                    // en, to choose the description.
                    string locale = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    return this._config.GetDescription(locale);

                }
                else
                {
                    return null;
                }
            }
        }

        #endregion properties

        #region public method

        /// <summary>
        /// 当インスタンスと同値判定可能なインスタンスを複製する
        /// </summary>
        /// <returns>当インスタンスと同値判定可能なインスタンス</returns>
        public ElybatchConfigurationViewModel Duplicate()
        {
            // Builds a new ConfigurationCad with the same id, version, display name, definitions
            // and CAD flag. The parameter entries are copied one by one below, so Value on the
            // duplicate starts out equal to the source.
            var configurationCad = new ConfigurationCad(
                this._configurationCad.CadId,
                this._configurationCad.CadVersion,
                this._configurationCad.CadVersionDisplayName,
                this._configurationCad.ConfigDefinitionList,
                null,
                this._configurationCad.IsCadConfig
                );

            foreach (var parameter in this._configurationCad.ConfigurationParameterDictionary)
            {
                configurationCad.ConfigurationParameterDictionary[parameter.Key] = parameter.Value;
            }

            // The duplicate keeps the same Key and Type, which is what the OK handler of the list
            // uses to pair copies with originals.
            return new ElybatchConfigurationViewModel(configurationCad, this.Key, this.Type, this._userInteraction);
        }

        #endregion public method
    }
}
