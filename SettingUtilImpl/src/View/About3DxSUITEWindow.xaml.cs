using System.Windows;

namespace SettingUtilImpl.View
{
    public partial class About3DxSUITEWindow : Window
    {
        public About3DxSUITEWindow()
        {
            // InitializeComponent must run first; it builds the controls the XAML declares.
            InitializeComponent();
        }
    }
}
