/*
 * The upload page for APPConst.CurTaskinfo, backed by the shared VM_ImgPage singleton. Its
 * constructor resets that view model, loads watermark information, clears the watermark list for
 * non-photographers and sets the page title to the album name. The return button asks for
 * confirmation while an upload is unfinished, stops the upload flag, re-queries albums for the
 * user's type and navigates the main frame back.
 */
using System.Collections.Generic;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;

using UploadImg.Mode;


namespace UploadImg
{
    /// <summary>
    /// UploadImgPage.xaml 的交互逻辑
    /// </summary>
    public partial class UploadImgPage : System.Windows.Controls.Page
    {
        public UploadImgPage()
        {
            InitializeComponent();

            VM_ImgPage vmImg = VM_ImgPage.GetInstance();
            // The singleton outlives page instances, so its state is reset each time the page is
            // built.
            vmImg.resetVal(true);
            vmImg.GetWaterMarkInfoFromEvdevexSer();
            if (!VM_Login.GetInstance().IsPhotographer)
            {
                // Non-photographers get an empty watermark list, which replaces whatever the
                // previous call loaded.
                APPConst.WaterMarkInfoList = new List<WaterMarkImgInfo>();
                vmImg.ButtonReturn = "返回相册";
            }
            this.DataContext = vmImg;
            APPConst.MainVM.PageTile = APPConst.CurTaskinfo.albumName;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VM_ImgPage vmImg = VM_ImgPage.GetInstance();
            
            //上传中的情况下，是否强制取消
            if (APPConst.IS_UPLOADIMG_FLG && vmImg.MaxValue != vmImg.Percent)
            {
                APPConst.IS_UPLOADIMG_FLG = false;
                MessageBoxResult msgResult = MessageBox.Show("还未上传完成，确定要强制取消上传返回吗？", "消息提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (msgResult != MessageBoxResult.OK)
                {
                    // The flag is restored when the user declines, so the upload carries on.
                    APPConst.IS_UPLOADIMG_FLG = true;
                    return;
                }
            
            }
            //暂停状态 直接退回
            APPConst.IS_UPLOADIMG_FLG = false;
            vmImg.ButtonContent = "开始上传";
            VM_Login USERINFO = VM_Login.GetInstance();
            string userType = "";
            if(USERINFO.IsPhotographer){
                // Photographers always query with type "3"; other users query with the type they
                // selected.
                userType = "3";
                APPConst.MainVM.PageTile = "我的上传任务";
            }else{
                userType = USERINFO.SelectedUserType.UserType;
                APPConst.MainVM.PageTile = "我的上传相册";
            }                
            CommonUtil.QueryAlbumByCameraUserId(userType, 0, int.MaxValue);
             MainWindow mWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
             // Goes back through the main window's frame, not through this page's own
             // NavigationService.
             mWindow.MainFrame.NavigationService.GoBack();         
        }
    }

}
