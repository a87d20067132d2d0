using System.Windows;

namespace SettingUtilImpl.View
{
    public partial class CreateShortcutWindow : Window
    {
        public CreateShortcutWindow()
        {
            // Loads the window's XAML; its controls are null before this call.
            InitializeComponent();
        }
    }
}
