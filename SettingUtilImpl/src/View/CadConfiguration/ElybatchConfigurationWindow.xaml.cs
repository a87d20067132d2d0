using System.Windows;

namespace SettingUtilImpl.View.CadConfiguration
{
    public partial class ElybatchConfigurationWindow : Window
    {
        public ElybatchConfigurationWindow()
        {
            // The window's controls exist only after InitializeComponent has loaded its XAML.
            InitializeComponent();
        }
    }
}
