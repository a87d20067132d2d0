/*
 * A dialog view model that lets the user pick CAD versions and shortcut locations (desktop,
 * program menu), then creates the shortcuts when OK is pressed. OK saves the preferences first. If
 * the current user is an administrator, each checked version prepares its own shortcuts. Otherwise
 * the checked versions' ids and versions are passed to the settings utility executable, which is
 * started elevated with the "RunAs" verb, and the dialog waits for it to exit. IsOk is true only
 * after a successful OK, because Cancel closes the dialog without setting it.
 */
using SettingUtilImpl.Model;
using Elysium.ApplicationBase;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;

namespace SettingUtilImpl.ViewModel
{
    public sealed class CreateShortcutViewModel : WorkspaceViewModel
    {
        public sealed class CadVersionViewModel : ViewModelBase
        {
            public CadVersionPreferenceViewModel ViewModel { get; private set; }
            private bool _isChecked;

            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        OnPropertyChanged("IsChecked");
                    }
			   }
		}

		public CadVersionViewModel(CadVersionPreferenceViewModel viewModel)
		{
			this.ViewModel = viewModel;
			this.IsChecked = false;
		}
	}

	private readonly Model.Preference _preference;
	private readonly ILog _logger;
	private readonly bool _saveAllUser;
	public CreateShortcutViewModel(List<CadVersionPreferenceViewModel> cadVersionPreferenceViewModelList,
			Model.Preference preference, bool saveAllUser)
		{
			// Items are wrapped first and then filtered, so versions whose plugin is unsupported
			// are never listed and cannot be checked; the input order is kept.
			this.CadVersionViewModelList = cadVersionPreferenceViewModelList.Select(viewModel => new CadVersionViewModel(viewModel)).Where(
				cadVersion => cadVersion.ViewModel.IsCadPluginSupported).ToList();
			this._preference = preference;
			// Both locations start on, so OK becomes available as soon as one version is checked.
			CreateShortcutInDesktop = true;
			CreateShortcutInProgramMenu = true;
			_saveAllUser = saveAllUser;
			IsOk = false;
			this._logger = PreferenceSU.GetLogger(typeof(CreateShortcutViewModel));
		}
		public bool IsOk
		{
			get; set;
		}
		public override string DisplayName => _preference.ProductName;

		private bool _createShortcutInProgramMenu;
		public bool CreateShortcutInProgramMenu
		{
			get => _createShortcutInProgramMenu;
			set
			{
				if (_createShortcutInProgramMenu != value)
				{
					_createShortcutInProgramMenu = value;
					OnPropertyChanged("CreateShortcutInProgramMenu");
				}
			}
		}

		private bool _createShortcutInDesktop;
		public bool CreateShortcutInDesktop
		{
			get => _createShortcutInDesktop;
			set
			{
				if (_createShortcutInDesktop != value)
				{
					_createShortcutInDesktop = value;
					OnPropertyChanged("CreateShortcutInDesktop");
				}
			}
		}
		public List<CadVersionViewModel> CadVersionViewModelList { get; private set; }

		#region Command
		private CommandViewModel _okCommandViewModel;
		public CommandViewModel OkCommandViewModel
		{
			get
			{
				if (_okCommandViewModel == null)
				{
					_okCommandViewModel = new CommandViewModel(
						Elysium.ApplicationBase.Properties.Resources.Ok, new RelayCommand(
							param =>
							{
								// Preferences are saved before the shortcut work, so they stay
								// saved even if the elevated launch below fails.
								_preference.Save(_saveAllUser);
								var windowsIdentity = WindowsIdentity.GetCurrent();
								var windowsPrincipal = new WindowsPrincipal(windowsIdentity);

								var cadIdList = new List<string>();
								var cadVersionList = new List<string>();
								CadVersionViewModelList.ForEach(viewModel =>
								{
									if (viewModel.IsChecked)
									{
										if (windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
										{
											if(CreateShortcutInDesktop)
												viewModel.ViewModel.PrepareCadShortcutInDesktop();
											if(CreateShortcutInProgramMenu)
												viewModel.ViewModel.PrepareCadShortcutInProgramMenu();
										}
										else
										{
											// The two lists are filled together, so the i-th id
											// pairs with the i-th version when
											// CreateShortcutArguments joins them.
											cadIdList.Add(viewModel.ViewModel.ConfigurationCad.CadId);
											cadVersionList.Add(viewModel.ViewModel.CadVersion);
										}
									}
								});
								// The list is empty for an administrator or when nothing was
								// gathered, and then no process is started.
								if (cadVersionList.Count > 0)
								{
									try
									{
										var arguments = CreateShortcutArguments(cadIdList, cadVersionList);
										Process process = new Process();
										process.StartInfo.FileName = PreferenceSU.SettingUtilExePath;
										process.StartInfo.Arguments = arguments;
										// The "RunAs" verb asks Windows to start the executable
										// elevated, and WaitForExit blocks until it finishes.
										process.StartInfo.Verb = "RunAs";
										_logger.Info(process.StartInfo.FileName + " " + arguments);
										process.Start();									
										process.WaitForExit();
										process.Close();
									}
									catch (Exception e)
									{
										// Declined or not started: nothing was created, and
										// the dialog stays open.
										_logger.Error(e.Message);
										return;
									}
								}
								// Reached after the administrator path or after the child process
								// exits; the child's exit code is not checked.
								IsOk = true;
								base.OnRequestClose();
							},
							param =>
							{
								// Enabled only when at least one version is checked and at least
								// one location is selected.
								return CadVersionViewModelList.Any(viewModel => viewModel.IsChecked
									&& (CreateShortcutInDesktop || CreateShortcutInProgramMenu));
							}));
				}
				return _okCommandViewModel;
			}
		}

		/// <summary>
		/// For example, ids A,B, versions 1,2 and both locations on give "/Command:Shortcut
		/// /CadId:A,B /CadVersion:1,2 /CreateShortcutInProgramMenu /CreateShortcutInDesktop", then
		/// the app argument, then "/ReRunAsAdmin". "/Individual" is added before "/ReRunAsAdmin"
		/// when not saving for all users.
		/// </summary>
		private string CreateShortcutArguments(List<string> cadIdList, List<string> cadVersionList)
		{
			var arguments = new List<string>();
			arguments.Add("/Command:Shortcut");
			arguments.Add("/CadId:" + string.Join(",", cadIdList));
			arguments.Add("/CadVersion:" + string.Join(",", cadVersionList));
			if (CreateShortcutInProgramMenu)
				arguments.Add("/CreateShortcutInProgramMenu");
			if (CreateShortcutInDesktop)
				arguments.Add("/CreateShortcutInDesktop");
			var appName = _preference.AppName;
			var version = _preference.Version;
			// Trim strips surrounding whitespace so the space join does not produce doubled
			// separators.
			arguments.Add(PreferenceSU.CreateArgument(appName, version).Trim());
			if (!_saveAllUser)
				arguments.Add(@"/Individual");
			arguments.Add(@"/ReRunAsAdmin");
			return string.Join(" ", arguments);
		}

		private CommandViewModel _cancelCommandViewModel;
		public CommandViewModel CancelCommandViewModel
		{
			get
			{
				if (_cancelCommandViewModel == null)
				{
					_cancelCommandViewModel = new CommandViewModel(
						Elysium.ApplicationBase.Properties.Resources.Cancel, new RelayCommand(
							param =>
							{
								// Closing here leaves IsOk false, so the caller can tell a cancel
								// from a completed OK.
								base.OnRequestClose();
							}));
				}
				return _cancelCommandViewModel;
			}
		}
		#endregion
	}
}
