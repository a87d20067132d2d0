/*
 * Adapts one CadConfigurationList for binding in the settings UI. The constructor builds one
 * CadVersionPreferenceViewModel per configuration entry and selects the one whose CadVersion
 * equals the list's PrimaryCadVersion as the primary. Editable properties write straight through
 * to the shared list and raise change notifications only when the value actually differs.
 * Visibility properties are derived from flags on the list, the parent PreferenceViewModel's
 * UseAsfalisFeature, and the standalone-support flag fixed at construction.
 */
using Elysium.ApplicationBase;
using static SettingUtilImpl.Model.Preference;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SettingUtilImpl.ViewModel
{
	public class CadPreferenceViewModel : ViewModelBase
	{
		private readonly CadConfigurationList _cadConfigurationList;
		private readonly PreferenceViewModel _preferenceViewModel;
		private string _standaloneSettingsLabel;
		private CadVersionPreferenceViewModel _primaryCadVersionPreferenceViewModel;
		/// <summary>
		/// Set only by the constructor, so standalone support cannot change for the life of this
		/// view model.
		/// </summary>
		private readonly bool _isStandaloneModeSupported;

		internal CadConfigurationList CadConfigurationList
		{
			get { return _cadConfigurationList; }
		}

		public CadPreferenceViewModel(CadConfigurationList cadConfigurationList, PreferenceViewModel preferenceViewModel, bool enableShortcutButton, UserInteraction userInteraction, bool isStandaloneModeSupported = false, Window ownerWindow = null)
		{
			_cadConfigurationList = cadConfigurationList;
			_isStandaloneModeSupported = isStandaloneModeSupported;
			_preferenceViewModel = preferenceViewModel;
			// Each entry gets its own child view model, in the same order as ConfigurationList,
			// and all of them share the parent view model, user interaction and owner window.
			CadVersionPreferenceViewModelList = cadConfigurationList.ConfigurationList.ToList().ConvertAll(configuration => new CadVersionPreferenceViewModel(configuration, preferenceViewModel, enableShortcutButton, userInteraction, ownerWindow));
			// The primary is assigned through the property setter, so PrimaryCadVersion is written
			// back and PropertyChanged is raised. If several entries match, the last one wins; if
			// none match, the primary stays null.
			CadVersionPreferenceViewModelList.ForEach(version =>
			{
				if (version.CadVersion == cadConfigurationList.PrimaryCadVersion)
				{
					PrimaryCadVersionPreferenceViewModel = version;
				}
			});
		}

		public Visibility DefaultCadVersionSettingVisibility
		{
			get
			{
				// The setting is collapsed if the feature is off, if the list is not a CAD
				// configuration list, or if there is only one entry and its version is "any"; for
				// example, two entries with the feature on give Visible.
				if (!_preferenceViewModel.UseAsfalisFeature)
				{
					return Visibility.Collapsed;
				}
				if (!_cadConfigurationList.IsCadConfigurationList)
				{
					return Visibility.Collapsed;
				}
				// A single wildcard entry leaves nothing to choose as the default version.
				if (_cadConfigurationList.ConfigurationList.Count == 1 &&
				    _cadConfigurationList.ConfigurationList[0].CadVersion == "any")
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

        public string Label
        {
            get { return _cadConfigurationList.Label; }
        }

        /// <summary>
        /// With standalone support, the label is cut before its first "(" and trailing spaces are
        /// trimmed, so "Foo (x)" becomes "Foo". Without support, Label is returned as is and
        /// nothing is cached.
        /// </summary>
        public string StandaloneSettingsLabel
        {
	        get
	        {
		        if (_isStandaloneModeSupported)
		        {
					// The result is cached on first read; a label with no "(" is taken whole.
					if (_standaloneSettingsLabel == null)
					{
						var parenthesisIndex = Label.IndexOf("(");
						if (parenthesisIndex >= 0)
						{
							_standaloneSettingsLabel = Label.Substring(0, parenthesisIndex).TrimEnd();
						}
						else
						{
							_standaloneSettingsLabel = Label;
						}
					}
					return _standaloneSettingsLabel;
				}
		        else
		        {
					return Label;
		        }
			}
        }

        /// <summary>
        /// Changing the primary copies its CadVersion into the shared list, so a non-null value is
        /// required whenever it differs from the current one.
        /// </summary>
        public CadVersionPreferenceViewModel PrimaryCadVersionPreferenceViewModel
        {
            get { return _primaryCadVersionPreferenceViewModel; }
            set
            {
                if (_primaryCadVersionPreferenceViewModel != value)
                {
                    _primaryCadVersionPreferenceViewModel = value;
                    _cadConfigurationList.PrimaryCadVersion = _primaryCadVersionPreferenceViewModel.CadVersion;
                    OnPropertyChanged("PrimaryCadVersionPreferenceViewModel");
                }
            }
        }

        /// <summary>
        /// Reads and writes go directly to the list, so every view of the same list sees the
        /// change.
        /// </summary>
        public bool IsOnMemoryMode
        {
            get { return _cadConfigurationList.IsOnMemoryMode; }
            set
            {
                if (_cadConfigurationList.IsOnMemoryMode != value)
                {
                    _cadConfigurationList.IsOnMemoryMode = value;
                    OnPropertyChanged("IsOnMemoryMode");
                }
            }
        }

        public bool IsOnMemoryModeSupported
        {
            get { return _cadConfigurationList.IsOnMemoryModeSupported; }
        }

        public bool IsWriterOnMemoryMode
        {
            get { return _cadConfigurationList.IsWriterOnMemoryMode; }
            set
            {
                if (_cadConfigurationList.IsWriterOnMemoryMode != value)
                {
                    _cadConfigurationList.IsWriterOnMemoryMode = value;
                    OnPropertyChanged("IsWriterOnMemoryMode");
                }
            }
        }

        /// <summary>
        /// Follows the list's support flag; it raises no notification of its own because the flag
        /// is read-only here.
        /// </summary>
        public Visibility WriterOnMemoryModeSettingVisibility
        {
            get
            {
                if (!IsWriterOnMemoryModeSupported)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public bool IsWriterOnMemoryModeSupported
        {
            get { return _cadConfigurationList.IsWriterOnMemoryModeSupported; }
        }

		public Visibility StandaloneModeSettingVisibility
		{
			get
			{
				if (!IsStandaloneModeSupported)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

        public bool IsStandaloneMode
        {
            get { return _cadConfigurationList.UseStandaloneAdapter; }
            set
            {
                if (_cadConfigurationList.UseStandaloneAdapter != value)
                {
                    _cadConfigurationList.UseStandaloneAdapter = value;
                    OnPropertyChanged("IsStandaloneMode");
                }
            }
        }

		public bool IsStandaloneModeSupported
		{
			get { return _isStandaloneModeSupported; }
		}

		/// <summary>
		/// The advanced section is shown if at least one of its two sub-settings is visible and is
		/// collapsed only when both are hidden.
		/// </summary>
		public Visibility AdvancedOptionVisibility
		{
			get
			{
				var visibilities = new[]
				{
					WriterOnMemoryModeSettingVisibility,
					StandaloneModeSettingVisibility
				};

				if (!visibilities.Any(v => v == Visibility.Visible))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		/// <summary>
		/// This property is constant and never collapses.
		/// </summary>
		public Visibility ConfigurationVisibility
		{
			get { return Visibility.Visible; }
		}

		/// <summary>
		/// Filled by the constructor. The shortcut command in CadVersionPreferenceViewModel walks
		/// this list on every CadPreferenceViewModel to find configured versions.
		/// </summary>
		public List<CadVersionPreferenceViewModel> CadVersionPreferenceViewModelList { get; set; }
	}
}
