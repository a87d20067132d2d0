using System.Windows;

namespace SettingUtilImpl.View.CadConfiguration
{
    public partial class CatiaV5ConfigurationWindow : Window
    {
        public CatiaV5ConfigurationWindow()
        {
            // InitializeComponent builds the XAML-declared controls; it must run before any use.
            InitializeComponent();
        }
    }
}
