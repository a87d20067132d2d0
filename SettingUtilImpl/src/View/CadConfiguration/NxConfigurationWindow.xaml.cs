using System.Windows;

namespace SettingUtilImpl.View.CadConfiguration
{
    public partial class NxConfigurationWindow : Window
    {
        public NxConfigurationWindow()
        {
            // InitializeComponent must run first to create the controls declared in XAML.
            InitializeComponent();
        }
    }
}
