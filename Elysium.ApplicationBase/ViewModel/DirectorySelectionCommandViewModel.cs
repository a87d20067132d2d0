using System;

namespace Elysium.ApplicationBase.ViewModel
{
    /// <summary>
    /// A button that asks the user for a directory, starting from the current path, and sets the
    /// chosen one.
    /// </summary>
    public class DirectorySelectionCommandViewModel : CommandViewModel
    {
        public DirectorySelectionCommandViewModel(string displayName, UserInteraction userInteraction, Func<string> getPath, Action<string> setPath)
            : base(displayName, new RelayCommand(param =>
            {
                var result = userInteraction.DirectorySelectionFunc?.Invoke(getPath(), displayName);
                if (result != null && result.IsOk)
                {
                    setPath(result.SelectedPath);
                }
            }))
        {
        }
    }
}
