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
            var dialog = new OpenFileDialog { Multiselect = multiselect, InitialDirectory = InitialDirectory };
            if (!string.IsNullOrEmpty(currentPath))
            {
                dialog.FileName = System.IO.Path.GetFileName(currentPath);
                dialog.InitialDirectory = InitialDirectory ?? System.IO.Path.GetDirectoryName(currentPath);
            }
            if (dialog.ShowDialog() == true)
            {
                setPath(dialog.FileName, dialog.FilterIndex);
            }
        }
    }
}
