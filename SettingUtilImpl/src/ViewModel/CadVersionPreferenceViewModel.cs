/*
 * Exposes one ConfigurationCad entry to the settings UI. The constructor fixes the display name,
 * decides plugin support by checking whether a plugin directory exists for this CAD and version,
 * and builds the Elybatch edit list from the entry's configuration definitions. Commands are
 * created lazily on first read, and each one opens a modal dialog: Elybatch settings, CATIA or NX
 * detailed settings, or shortcut creation. The shortcut dialog collects configured versions from
 * every CadPreferenceViewModel of the shared PreferenceViewModel. CadInstallDir keeps IsConfigured
 * and IsEnabled in step with whether a path is set.
 */
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.ViewModel;
using InstallerHelper;
using SettingUtilImpl.Model;
using SettingUtilImpl.Model.Asfalis;
using static SettingUtilImpl.Model.Preference;
using SettingUtilImpl.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows;
using SettingUtilImpl.Properties;
using SettingUtilImpl.View.CadConfiguration;
using Resources = Elysium.ApplicationBase.Properties.Resources;

namespace SettingUtilImpl.ViewModel
{
	public class CadVersionPreferenceViewModel : ViewModelBase
	{
		private readonly ConfigurationCad _configuration;
		private readonly PreferenceViewModel _preferenceViewModel;
		private readonly string _cadVersionDisplayName;
		private readonly Window _ownerWindow;
		/// <summary>
		/// Stays false unless the constructor finds the plugin directory.
		/// </summary>
		private readonly bool _isCadPluginSupported;
		private readonly UserInteraction _userInteraction;
		private DirectorySelectionCommandViewModel _cadInstallDirSelectionCommandViewModel;
		private FileSelectionCommandViewModel _cadInstallDirFileSelectionCommandViewModel;
		private CommandViewModel _openElybatchConfigurationCommandViewModel;
		private CommandViewModel _showDetailedConfigurationCommandViewModel;
		private CommandViewModel _prepareCadStartupCommandViewModel;

		/// <summary>
		/// Elybatch設定edit画面用list。
		/// </summary>
		public List<CadConfigurationViewModel.ElybatchConfigurationViewModel> ElybatchConfigurationViewModelList { get; set; }

		public PreferenceViewModel PreferenceViewModel
		{
			get { return _preferenceViewModel; }
		}

		/// <summary>
		/// This property is a pass-through with no change notification, so bound views do not
		/// refresh when it is set here.
		/// </summary>
		public int WriterAdapterType
		{
			get { return _configuration.WriterAdapterType; }
			set { _configuration.WriterAdapterType = value; }
		}

		public int ReaderAdapterType
		{
			get { return _configuration.ReaderAdapterType; }
			set { _configuration.ReaderAdapterType = value; }
		}
		
		public Visibility PrepareCadStartupVisibility
		{
			get
			{
				if (!_isCadPluginSupported)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility InstallDirectorySettingVisibility
		{
			get
			{
				// Whether the field is needed is decided by AsfalisConfiguration from the CadId
				// alone.
				if (!_preferenceViewModel.Preference.AsfalisConfiguration.IsInstallDirectorySettingRequired(_configuration.CadId))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility InstallDirectorySettingVisibilityInvert
		{
			get
			{
				// This is Visible exactly when InstallDirectorySettingVisibility is collapsed, so
				// a view can show alternative content in that place.
				if (InstallDirectorySettingVisibility != Visibility.Collapsed)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public bool IsCadPluginSupported
		{
			get { return _isCadPluginSupported; }
		}

		public string CadVersionDisplayName
		{
			get { return _cadVersionDisplayName; }
		}

		public bool IsConfigured
		{
			get { return _configuration.IsConfigured; }
		}
		
		public bool IsEnabled
		{
			get { return _configuration.IsEnabled; }
			set
			{
				if (_configuration.IsEnabled != value)
				{
					_configuration.IsEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
        }

		public Visibility IsEnabledVisibility
		{
			get
			{
				// Only the single dummy version hides its enable switch.
				if (!_configuration.IsSingleDummyCadVersion)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		public string CadVersion
		{
			get { return _configuration.CadVersion; }
		}

		public ConfigurationCad ConfigurationCad
		{
			get { return _configuration; }
		}

		public string CadInstallDir
		{
			get { return _configuration.CadInstallDir; }
			set
			{
				if (_configuration.CadInstallDir != value)
				{
					_configuration.CadInstallDir = value;
					// A non-empty path marks the entry configured and also enables it through the
					// IsEnabled setter, which raises its own notification. An empty or null path
					// only clears IsConfigured and leaves IsEnabled unchanged.
					if (!String.IsNullOrEmpty(_configuration.CadInstallDir))
					{
						_configuration.IsConfigured = true;
						IsEnabled = true;
					}
					else
					{
						_configuration.IsConfigured = false;
					}
					OnPropertyChanged("CadInstallDir");
					OnPropertyChanged("IsConfigured");
				}
			}
		}

		public ViewModelBase CadInstallationSelectionCommandViewModel
		{
			get
			{
				// Creo is selected with a file picker and every other CAD with a directory picker;
				// both feed the same CadInstallDir.
				if (_configuration.CadId == CadId.Creo) {
					return CadInstallDirFileSelectionCommandViewModel;
				}

				return CadInstallDirSelectionCommandViewModel;
			}
			
		}
		
		public DirectorySelectionCommandViewModel CadInstallDirSelectionCommandViewModel
		{
			get
			{
				if (_cadInstallDirSelectionCommandViewModel == null)
				{
					// The getter and setter lambdas go through CadInstallDir, so a picked path
					// also runs the IsConfigured and IsEnabled update.
					_cadInstallDirSelectionCommandViewModel = new DirectorySelectionCommandViewModel("...", _userInteraction, () => CadInstallDir, path => CadInstallDir = path);
				}
				return _cadInstallDirSelectionCommandViewModel;
			}
		}

		public FileSelectionCommandViewModel CadInstallDirFileSelectionCommandViewModel
		{
			get
			{
				if (_cadInstallDirFileSelectionCommandViewModel == null)
				{
					// The selection index passed by the file picker is ignored, and only the path
					// is stored.
					_cadInstallDirFileSelectionCommandViewModel = new FileSelectionCommandViewModel("...", _userInteraction, () => CadInstallDir, 
						(path, index) => CadInstallDir = path, false);
				}
				return _cadInstallDirFileSelectionCommandViewModel;
			}
		}

		public bool IsDetailedConfigurationSupported
		{
			get
			{
				bool isSupported = false;
				// The switch needs both a CadId among CatiaV5, Nx and CatiaV6_Xcad and a plugin
				// directory found at construction.
				if (_configuration.CadId == CadId.CatiaV5
				    || _configuration.CadId == CadId.Nx
				    || _configuration.CadId == CadId.CatiaV6_Xcad)
				{
					isSupported = true;
				}
				return isSupported && IsCadPluginSupported;
			}
		}

		public Visibility DetailedConfigurationVisibility
		{
			get
			{
				if (!IsDetailedConfigurationSupported)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public CommandViewModel OpenElybatchConfigurationCommandViewModel
		{
			get
			{
				if (_openElybatchConfigurationCommandViewModel == null)
				{
					_openElybatchConfigurationCommandViewModel = new CommandViewModel("...", new RelayCommand(param =>
					{
						var window = new ElybatchConfigurationWindow();
						// The list view model receives this view model, the shared preference and
						// the CadId. Its RequestClose event closes the window, and ShowDialog
						// blocks until that happens.
						var elybatchConfigurationListViewModel = new CadConfigurationViewModel.ElybatchConfigurationListViewModel(this, _preferenceViewModel, _configuration.CadId);
						window.DataContext = elybatchConfigurationListViewModel;
						elybatchConfigurationListViewModel.RequestClose += delegate(object a, EventArgs b)
						{
							window.Close();
						};
						window.ShowDialog();
					}));
				}
				return _openElybatchConfigurationCommandViewModel;
			}
		}

		public CommandViewModel ShowDetailedConfigurationCommandViewModel
		{
			get
			{
				if (_showDetailedConfigurationCommandViewModel == null)
				{
					_showDetailedConfigurationCommandViewModel = new CommandViewModel(Resources.MoreOptions, new RelayCommand(param =>
					{
						Window window = null;
						WorkspaceViewModel viewModel = null;

						// CatiaV5, CatiaV6_Xcad and CatiaV5Cf share the CATIA dialog, while Nx and
						// NxCf share the NX dialog. Any other CadId leaves both null and the
						// command does nothing.
						if (_configuration.CadId == CadId.CatiaV5 ||
						    _configuration.CadId == CadId.CatiaV6_Xcad ||
						    _configuration.CadId == CadId.CatiaV5Cf)
						{
							viewModel = new CadConfigurationViewModel.CatiaV5ConfigurationViewModel(_configuration, _userInteraction);
							window = new CatiaV5ConfigurationWindow();
						}
						else if (_configuration.CadId == CadId.Nx || _configuration.CadId == CadId.NxCf)
						{
							viewModel = new CadConfigurationViewModel.NxConfigurationViewModel(_configuration, _userInteraction);
							window = new NxConfigurationWindow();
						}

                        if (window != null && viewModel != null)
						{
							window.DataContext = viewModel;
							window.Owner = _ownerWindow;
							viewModel.RequestClose += delegate(object a, EventArgs b)
							{
								window.Close();
							};
							window.ShowDialog();
							// The dialog was given the same _configuration, so bindings re-read
							// CadInstallDir after it closes.
							OnPropertyChanged("CadInstallDir");
						}
					}));
				}
				return _showDetailedConfigurationCommandViewModel;
			}
		}

		public CommandViewModel PrepareCadStartupCommandViewModel
		{
			get
			{
				if (_prepareCadStartupCommandViewModel == null)
				{
					_prepareCadStartupCommandViewModel = new CommandViewModel(SettingUtilImpl.Properties.Resources.PrepareCadStartup, new RelayCommand(param =>
					{
						// Only versions with IsConfigured set, taken from every CAD list of the
						// parent preference, are offered in the shortcut dialog.
						var configuredList = new List<CadVersionPreferenceViewModel>();
						_preferenceViewModel.CadPreferenceViewModelList.ForEach(cadPreferenceViewModel =>
						{
							cadPreferenceViewModel.CadVersionPreferenceViewModelList.ForEach(cadVersionPreferenceViewModel =>
							{
								if (cadVersionPreferenceViewModel.IsConfigured)
								{
									configuredList.Add(cadVersionPreferenceViewModel);
								}
							});
						});
						var viewModel = new CreateShortcutViewModel(configuredList, _preferenceViewModel.Preference, _preferenceViewModel.SaveToAllUser);
						// The entry for this version is pre-checked, matched by reference.
						viewModel.CadVersionViewModelList.ForEach(cadVersionViewModel =>
						{
							if (cadVersionViewModel.ViewModel == this)
							{
								cadVersionViewModel.IsChecked = true;
							}
						});

						var window = new CreateShortcutWindow
						{
							DataContext = viewModel,
							Owner = _ownerWindow
						};
						viewModel.RequestClose += delegate(object a, EventArgs b)
						{
							window.Close();
						};
						window.ShowDialog();
					},
					param => IsCadPluginSupported	));
				}
				return _prepareCadStartupCommandViewModel;
			}
		}

		public void PrepareCadShortcutInDesktop()
		{
			_preferenceViewModel.Preference.PrepareCadShortcutInDesktop(_configuration);
		}

		public void PrepareCadShortcutInProgramMenu()
		{
			// The program menu folder name comes from Preference and is passed back to it with
			// this configuration.
			var programMenuDirectoryName = _preferenceViewModel.Preference.ProgramMenuDirectoryName;
			_preferenceViewModel.Preference.PrepareCadShortcutInProgramMenu(programMenuDirectoryName, _configuration);
		}

		public CadVersionPreferenceViewModel(ConfigurationCad configuration, PreferenceViewModel preferenceViewModel, bool enableShortcutButton, UserInteraction userInteraction, Window ownerWindow)
		{
			_configuration = configuration;
			_preferenceViewModel = preferenceViewModel;
			_userInteraction = userInteraction;
			_ownerWindow = ownerWindow;
			_cadVersionDisplayName = Common.CreateCadWithVersionDisplayName(configuration.CadId, _configuration.CadVersionDisplayName);
			// Plugin support is checked only for CAD configurations when shortcut buttons are
			// enabled; otherwise it keeps its default of false.
			if (configuration.IsCadConfig &&
			    enableShortcutButton)
			{
				// The directory name is computed before the CadId null check, which makes a null
				// CadId reach Common.
				var cadDirectoryName = Common.ConvertElVersionToFwDirectoryName(configuration.CadId, configuration.CadVersion);
				if (configuration.CadId == null)
				{
					_isCadPluginSupported = false;
				}
				else
				{
					// With no plugin root configured, support stays false.
					if (_preferenceViewModel.Preference.CadPluginDir != null)
					{
						// The expected layout is CadPluginDir/CadId/converted version directory,
						// and support is true only if that directory exists.
						var cadPluginDirectory = Path.Combine(_preferenceViewModel.Preference.CadPluginDir, configuration.CadId, cadDirectoryName);
						_isCadPluginSupported = Directory.Exists(cadPluginDirectory);
					}
				}
			}

			// Readers are shown when the app's visible-item settings define no reader-enabled CAD
			// id list, or when that list contains this CadId.
			var isReaderVisible = !PreferenceSU.ContainsKeyInVisibleItem(_preferenceViewModel.Preference.AppName, VisibleItems.keyReaderEnabledCadIdList) ||
			                      PreferenceSU.ContainsCadIdInVisibleItem(_preferenceViewModel.Preference.AppName, VisibleItems.keyReaderEnabledCadIdList, configuration.CadId);
			
			ElybatchConfigurationViewModelList = new List<CadConfigurationViewModel.ElybatchConfigurationViewModel>();
			foreach (var config in configuration.ConfigDefinitionList)
			{
				// Basic and parameter definitions are skipped.
				if (!config.IsBasic && !config.IsParameter)
				{
					// A definition with no Target expands by service. For a CAD configuration, it
					// gets a "writer" entry if a writer service exists and a "reader" entry if a
					// reader service exists and readers are visible, so one key can yield two
					// entries. A non-CAD configuration gets one "optimizer" entry.
					if (config.Target == null)
					{
						if (configuration.IsCadConfig)
						{
							if (_preferenceViewModel.Preference.HasWriterService(configuration.CadId))
							{
								ElybatchConfigurationViewModelList.Add(new CadConfigurationViewModel.ElybatchConfigurationViewModel(configuration, config.Key, "writer", _userInteraction));
							}
							if (isReaderVisible && _preferenceViewModel.Preference.HasReaderService(configuration.CadId))
							{
								ElybatchConfigurationViewModelList.Add(new CadConfigurationViewModel.ElybatchConfigurationViewModel(configuration, config.Key, "reader", _userInteraction));
							}
						}
						else
						{
							ElybatchConfigurationViewModelList.Add(new CadConfigurationViewModel.ElybatchConfigurationViewModel(configuration, config.Key, "optimizer", _userInteraction));
						}
					}
					else if (config.Target != "reader" || isReaderVisible)
					{
						ElybatchConfigurationViewModelList.Add(new CadConfigurationViewModel.ElybatchConfigurationViewModel(configuration, config.Key, config.Target, _userInteraction));
					}
				}
			}

		}
	}
}
