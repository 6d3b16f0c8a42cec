/*
 * A topmost dialog window that runs in one of two modes. In timed mode, initShowMsg hides every
 * button and starts a worker thread that sleeps for WaitTime milliseconds. That thread then posts
 * CloseWindow to the UI synchronization context captured in the constructor, and setting
 * DialogResult ends the ShowDialog call. In update mode, setLBLMessage(newversion, verurl) stores
 * the version and URL and shows the automatic-update and download-link buttons. The automatic
 * button downloads an executable into the user temp directory on a worker thread, logs the running
 * program's path, starts the download and ends the process. The link and cancel buttons also end
 * the whole process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using UploadImg.Mode;
using System.Windows.Threading;

namespace UploadImg
{
    /// <summary>
    /// MsgPage.xaml 的交互逻辑
    /// </summary>
    public partial class MsgPage : Window
    {
        /// <summary>
        /// Captured in the constructor, so the window must be built on the UI thread; ThreadShowMsg
        /// posts back through it.
        /// </summary>
        SynchronizationContext _syncContext = null;
        private string Newversion = "";
        private string Verurl = "";
        /// <summary>
        /// Delay in milliseconds before the timed message closes itself; defaults to one second.
        /// </summary>
        private int _waitTime = 1000;
        public MsgPage()
        {
            _syncContext = SynchronizationContext.Current;
            this.Topmost = true;
            InitializeComponent();
            this.LBL_TITLE.Content = APPConst.MainVM.PageTile;
        }

        public int WaitTime
        {
            set { this._waitTime = value; }
            get { return this._waitTime; }
        }

        public void initShowMsg(string msg,int waitTime)
        {
            this.LBL_Message.Text = msg;
            // Timed mode clears the title that the constructor copied from the main view model.
            this.LBL_TITLE.Content = "";
            this.BTN_AUTO.Visibility = System.Windows.Visibility.Hidden;
            this.BTN_LINK.Visibility = System.Windows.Visibility.Hidden;
            this.BTN_CANCEL.Visibility = System.Windows.Visibility.Hidden;
            this.WaitTime = waitTime;
            // Sleeping on a separate thread keeps the dialog responsive while it waits.
            Thread t = new Thread(new ThreadStart(this.ThreadShowMsg));            
            t.Start();
        }
        private void ThreadShowMsg()
        {
            Thread.Sleep(WaitTime);
            // The window can only be changed on its own thread, so the close is queued to the UI
            // thread and not run here.
            _syncContext.Post(CloseWindow, "");
        }

        private void CloseWindow(object status)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return false.
            this.DialogResult = false;
        }



        /// <summary>
        /// Private overload used while an update runs; it hides the two action buttons so the user
        /// cannot start a second download.
        /// </summary>
        private void setLBLMessage(string msg)
        {
            this.LBL_Message.Text = msg;
            this.BTN_AUTO.Visibility = System.Windows.Visibility.Hidden;
            this.BTN_LINK.Visibility = System.Windows.Visibility.Hidden;
        }

        public void setLBLMessage(string newversion,string verurl)
        {
            Newversion = newversion;
            Verurl = verurl;
            this.LBL_Message.Text = "发现最新版本["+Newversion+"]，请选择自动更新或手动下载(" + verurl + ")";
            this.BTN_AUTO.Visibility = System.Windows.Visibility.Visible;
            this.BTN_LINK.Visibility = System.Windows.Visibility.Visible;
        }

        private void BTN_AUTO_Click(object sender, RoutedEventArgs e)
        {
            // The download runs on a worker thread so the "processing" text can show while it
            // works.
            setLBLMessage("处理中，请稍后...");
            Thread t = new Thread(new ThreadStart(this.ThreadGetAutoUpload));        
            t.Start();
        }

        private void ThreadGetAutoUpload()
        {
            string filepath = APPConst.UserTempPath + "\\" + APPConst.AutoUploadImgExe;
            // A 14-digit yyyyMMddHHmmss timestamp is added as a query string, so every request has
            // a different URL.
            string httppath = APPConst.timerDownloadServer + "/" + APPConst.AutoUploadImgExe + "?" + DateTime.Now.ToString("yyyyMMddHHmmss");
            bool downflg = CommonUtil.SaveFileFromUrl(filepath, httppath);
            if (downflg)
            {
                string fileFullPath = System.Windows.Forms.Application.ExecutablePath;
                LogUtil.writePathLog(APPConst.PathExeRunLog, fileFullPath);

                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = APPConst.AutoUploadImgExe;
                proc.StartInfo.WorkingDirectory = APPConst.UserTempPath;
                proc.StartInfo.CreateNoWindow = true;
                // The process exits only if the downloaded program actually started; otherwise
                // this window stays open with its buttons hidden.
                if (proc.Start())
                {
                    Environment.Exit(0);
                }
            }
            else
            {
                MessageBox.Show("下载失败！");
            }
        }

        private void BTN_LINK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The URL is handed to the shell to open; if that throws, the error is logged and
                // the application keeps running.
                System.Diagnostics.Process.Start(Verurl);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogUtil.writeExceptionLog(ex);
            }
        }

        private void BTN_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            // Cancel ends the entire application, not just this dialog.
            Environment.Exit(0);
        }
    }
}
