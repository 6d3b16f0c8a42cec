using System.Windows;
using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口加载后检查新版本，有新版本时提示更新
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string newversion, verurl;
            CommonUtil.GetVersionUrl(APPConst.MainVM.Version, out newversion, out verurl);
            if (!string.IsNullOrEmpty(newversion))
            {
                MsgPage msgPage = new MsgPage();
                msgPage.setLBLMessage(newversion, verurl);
                msgPage.ShowDialog();
            }
        }
    }
}
