using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SettingUtilImpl.ViewModel;

namespace SettingUtilImpl.View
{
    /// <summary>
    /// The settings dialog; its DataContext is a PreferenceViewModel.
    /// </summary>
    public partial class PreferenceWindow : Window
    {
        public PreferenceWindow()
        {
            InitializeComponent();
        }

        /// <summary>The window handle, for activating the dialog from outside.</summary>
        public IntPtr Handle => new WindowInteropHelper(this).Handle;

        private void VersionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as PreferenceViewModel)?.SelectedVersionChanged();
        }
    }
}
