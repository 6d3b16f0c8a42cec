/*
 * A navigation page that shows the task list from APPConst.TaskInfoList through a new VM_TaskPage
 * each time it loads. When the list is empty, a worker thread waits one second and then shows a
 * MsgPage on the UI thread that closes itself after three seconds. The scroll offset is kept in a
 * static field on every scroll and restored on load, by searching the list box's visual tree for
 * its ScrollViewer. Selecting an item stores it as APPConst.CurTaskinfo and navigates to
 * UploadImgPage, which reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// TaskListPage.xaml 的交互逻辑
    /// </summary>
    public partial class TaskListPage : Page
    {
        public TaskListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static so the offset survives when the page is rebuilt, for example after going back
        /// from the upload page.
        /// </summary>
        private static double svHeight;
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            VM_TaskPage vmObj = new VM_TaskPage();
            if (APPConst.TaskInfoList != null)
            {
                vmObj.TaskList = APPConst.TaskInfoList;
            }
            // Checked after any global list has been assigned, so the empty-list notice reflects
            // the list that is actually shown.
            if(vmObj.TaskList.Count==0){
                Thread ti = new Thread(new ThreadStart(this.ThreadShowMsg));         
                ti.Start();
            }
            this.DataContext = vmObj;
            // Zero means the list is at the top, so nothing needs restoring.
            if (svHeight > 0)
            {
                try
                {
                    ScrollViewer findSV = GetVisualChild<ScrollViewer>(listbox1);
                    if (findSV != null)
                    {
                        findSV.ScrollToVerticalOffset(svHeight);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private void ThreadShowMsg()
        {
            Thread.Sleep(1000);
            // Invoke runs the dialog on the UI thread and keeps this worker blocked until the
            // dialog closes.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                MsgPage msgPage = new MsgPage();
                msgPage.initShowMsg("没有可用的相册列表，请联系管理员创建！",3000);
                msgPage.ShowDialog();
            }));
        }

        private void listbox1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only ScrollViewer sources are recorded; other elements raising this routed event are
            // ignored.
            ScrollViewer sv = e.OriginalSource as ScrollViewer;
            if (sv != null)
            {
                svHeight = sv.VerticalOffset;
            }
        }

        /// <summary>
        /// 选择相册后打开其上传界面；重新设置数据源时（未选中）不处理
        /// </summary>
        private void listbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VM_TaskInfo task = listbox1.SelectedItem as VM_TaskInfo;
            if (task == null)
            {
                return;
            }
            // Must be set before the UploadImgPage constructor runs, because that constructor
            // reads the album name from it.
            APPConst.CurTaskinfo = task;
            this.NavigationService.Navigate(new UploadImgPage());
        }

        /// <summary>
        /// 获取指定类型的子级元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        private T GetVisualChild<T>(System.Windows.DependencyObject parent) where T : System.Windows.Media.Visual
        {
            // Stays null when no descendant of type T exists.
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            // A depth-first search: each child is tested before its descendants, and the first
            // match wins. For example, with children A (no match, but A contains a matching D) and
            // then B (a match), D is returned.
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }
    }
}
