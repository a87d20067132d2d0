/*
 * Wraps one ScenarioDirectory for editing its label and path. Label reads and writes the directory
 * directly. Path is kept in a local copy that starts from the directory and writes through on each
 * change. The delete command asks the shared PreferenceViewModel to remove this view model, and
 * the lazily created directory picker reads and writes through Path.
 */
using Elysium.ApplicationBase;
using Elysium.ApplicationBase.ViewModel;
using static SettingUtilImpl.Model.Preference;
using System.Windows;
using Resources = Elysium.ApplicationBase.Properties.Resources;

namespace SettingUtilImpl.ViewModel
{
	public class ScenarioDirectoryViewModel : ViewModelBase
	{
		private readonly PreferenceViewModel _preferenceViewModel;
		private readonly ScenarioDirectory _scenarioDirectory;
		private readonly Window _ownerWindow;
		private readonly UserInteraction _userInteraction;
		/// <summary>
		/// Copied once in the constructor, so a change made directly to ScenarioDirectory.Path
		/// elsewhere is not seen here.
		/// </summary>
		private string _path;
		private CommandViewModel _deleteScenarioCommandViewModel;
		/// <summary>
		/// Fixed at construction; this flag has no setter.
		/// </summary>
		private bool _isDeleteButtonVisible;
		private DirectorySelectionCommandViewModel _scenarioDirectorySelectionCommandViewModel;

		public ScenarioDirectory ScenarioDirectory
		{
			get { return _scenarioDirectory; }
		}

		public string Label
		{
			get { return _scenarioDirectory.Label; }
			set
			{
				if (_scenarioDirectory.Label != value)
				{
					_scenarioDirectory.Label = value;
					OnPropertyChanged("Label");
				}
			}
		}

		public string Path
		{
			get { return _path; }
			set
			{
				if (_path != value)
				{
					_path = value;
					// Both the local copy and the wrapped directory get the new value, and a
					// notification is raised only when the value differs.
					_scenarioDirectory.Path = value;
					OnPropertyChanged("Path");
				}
			}
		}

		public CommandViewModel DeleteScenarioCommandViewModel
		{
			get
			{
				if (_deleteScenarioCommandViewModel == null)
				{
					_deleteScenarioCommandViewModel = new CommandViewModel("...", new RelayCommand(param =>
					{
						// This view model passes itself so the parent can find and remove this
						// entry.
						_preferenceViewModel.DeleteScenarioDirectory(this);
					}));
				}
				return _deleteScenarioCommandViewModel;
			}
		}

		public Visibility DeleteScenarioButtonVisibility
		{
			get
			{
				if (!_isDeleteButtonVisible)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public DirectorySelectionCommandViewModel ScenarioDirectorySelectionCommandViewModel
		{
			get
			{
				if (_scenarioDirectorySelectionCommandViewModel == null)
				{
					// A picked path is assigned through the Path setter, so the wrapped directory
					// is updated and a notification is raised.
					_scenarioDirectorySelectionCommandViewModel = new DirectorySelectionCommandViewModel("...", _userInteraction, () => Path, path => Path = path);
					// The Path notification is raised only on first creation of the picker, not on
					// later reads.
					OnPropertyChanged("Path");
				}
				return _scenarioDirectorySelectionCommandViewModel;
			}
		}

		public ScenarioDirectoryViewModel(ScenarioDirectory scenarioDirectory, bool isDeleteButtonVisible, PreferenceViewModel preferenceViewModel, UserInteraction userInteraction, Window ownerWindow = null)
		{
			_scenarioDirectory = scenarioDirectory;
			_path = scenarioDirectory.Path;
			_isDeleteButtonVisible = isDeleteButtonVisible;
			_preferenceViewModel = preferenceViewModel;
			_userInteraction = userInteraction;
			_ownerWindow = ownerWindow;
		}
	}
}
