using System.Collections.Generic;
using System.IO;
using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// 全局常量、配置及登录后的用户状态
    /// </summary>
    public static class APPConst
    {
        #region 常量
        public const string EXE_MAIN_TITLE = "照片上传工具";
        //{0}:版本服务器 {1}:当前运行的版本
        public const string URL_VERSION = "{0}/uploadImgVersion/checkVersion?version={1}";
        public const string AutoUploadImgExe = "AutoUploadImg.exe";
        //第三方合作方用户类型：微信用户、QQ用户
        public const string USER_TYPE_1 = "1";
        public const string USER_TYPE_NAME_1 = "微信用户";
        public const string USER_TYPE_2 = "2";
        public const string USER_TYPE_NAME_2 = "QQ用户";
        //合作方登录后的用户类别
        public const string UserType1 = "1";
        #endregion

        #region 服务器地址（App.config）
        public static string photoLoginServer = CommonUtil.ReadAppConfig("photoLoginServer");
        public static string evdevexServer = CommonUtil.ReadAppConfig("evdevexServer");
        public static string timerbackendServer = CommonUtil.ReadAppConfig("timerbackendServer");
        public static string timerDownloadServer = CommonUtil.ReadAppConfig("timerDownloadServer");
        #endregion

        #region 本地路径
        public static readonly string UserTempPath = Path.Combine(Path.GetTempPath(), "UploadImg");
        public static readonly string PathNewExeLog = Path.Combine(UserTempPath, "NewExeUrl.log");
        public static readonly string PathExeRunLog = Path.Combine(UserTempPath, "ExeRunPath.log");
        public static readonly string DBConnectionStr = "Data Source=" + Path.Combine(UserTempPath, "UploadImg.db");
        #endregion

        #region 用户状态
        public static string userId = "";
        public static string userName = "";
        public static string userType = "";
        public static string thirdUserId = "";
        public static string thirdUserType = "";
        public static List<VM_TaskInfo> TaskInfoList;
        public static VM_TaskInfo CurTaskinfo;
        public static List<WaterMarkImgInfo> WaterMarkInfoList = new List<WaterMarkImgInfo>();
        public static bool IS_UPLOADIMG_FLG = false;
        public static VM_Main MainVM = new VM_Main();
        #endregion

        static APPConst()
        {
            Directory.CreateDirectory(UserTempPath);
        }
    }
}
