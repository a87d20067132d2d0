using System;
using Microsoft.Win32;

namespace Elysium.ApplicationBase.ViewModel
{
    /// <summary>
    /// A button that opens a file dialog at InitialDirectory and sets the chosen file with the
    /// index of the filter it was chosen under.
    /// </summary>
    public class FileSelectionCommandViewModel : CommandViewModel
    {
        public FileSelectionCommandViewModel(string displayName, UserInteraction userInteraction, Func<string> getPath, Action<string, int> setPath, bool multiselect)
            : base(displayName, null)
        {
            Command = new RelayCommand(param => SelectFile(setPath, multiselect));
        }

        public string InitialDirectory { get; set; }

        private void SelectFile(Action<string, int> setPath, bool multiselect)
        {
            var dialog = new OpenFileDialog { Multiselect = multiselect, InitialDirectory = InitialDirectory };
            if (dialog.ShowDialog() == true)
            {
                setPath(dialog.FileName, dialog.FilterIndex);
            }
        }
    }
}
