using System.Windows;
using System.Windows.Controls;

namespace UploadImg
{
    /// <summary>
    /// LoginPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
            this.DataContext = VM_Login.GetInstance();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            VM_Login.GetInstance().PW = ((PasswordBox)sender).Password;
        }
    }
}
