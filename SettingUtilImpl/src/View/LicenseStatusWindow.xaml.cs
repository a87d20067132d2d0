using System.Windows;

namespace SettingUtilImpl.View
{
    public partial class LicenseStatusWindow : Window
    {
        public LicenseStatusWindow()
        {
            // InitializeComponent must come first; it creates the controls from the XAML.
            InitializeComponent();
        }
    }
}
