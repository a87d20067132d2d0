using System;
using System.Windows;

namespace Elysium.ApplicationBase
{
    /// <summary>
    /// The questions a view model asks the user; the application supplies the directory selection.
    /// </summary>
    public class UserInteraction
    {
        public class DirectorySelectionResult
        {
            public bool IsOk { get; set; }
            public string SelectedPath { get; set; }
        }

        /// <summary>
        /// Arguments: the current selection and a message for the user.
        /// </summary>
        public Func<string, string, DirectorySelectionResult> DirectorySelectionFunc { get; set; }

        public bool Confirm(string text, string caption, Window owner)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
