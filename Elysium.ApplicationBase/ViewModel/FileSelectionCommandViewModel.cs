using System;
using Microsoft.Win32;

namespace Elysium.ApplicationBase.ViewModel
{
    /// <summary>
    /// A button that opens a file dialog at the current path (or InitialDirectory) and sets the
    /// chosen file with the index of the filter it was chosen under.
    /// </summary>
    public class FileSelectionCommandViewModel : CommandViewModel
    {
        public FileSelectionCommandViewModel(string displayName, UserInteraction userInteraction, Func<string> getPath, Action<string, int> setPath, bool multiselect)
            : base(displayName, null)
        {
            Command = new RelayCommand(param => SelectFile(getPath(), setPath, multiselect));
        }

        public string InitialDirectory { get; set; }

        private void SelectFile(string currentPath, Action<string, int> setPath, bool multiselect)
        {
            bool hasPath = !string.IsNullOrEmpty(currentPath);
            var dialog = new OpenFileDialog
            {
                Multiselect = multiselect,
                FileName = hasPath ? System.IO.Path.GetFileName(currentPath) : "",
                InitialDirectory = InitialDirectory ?? (hasPath ? System.IO.Path.GetDirectoryName(currentPath) : null),
            };
            if (dialog.ShowDialog() == true)
            {
                setPath(dialog.FileName, dialog.FilterIndex);
            }
        }
    }
}
