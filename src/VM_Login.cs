/*
 * Backs the login screen as a bindable view model. It holds the typed phone or user name, the code
 * or password, the chosen role and a status line, and raises PropertyChanged for each so bound
 * controls refresh. Setting IsPhotographer swaps the labels and, through CodeBtnVisibility, which
 * of the code button and the password box is shown. LoginImgCmd runs Login on a worker thread,
 * which builds a role-specific URL, reads the JSON reply, stores the user in APPConst, prepares
 * the database, loads the albums and then navigates the main window to the task list.
 * GetValidateCodeCmd requests an SMS code and disables its button for 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using UploadImg.Mode;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UploadImg
{
    /// <summary>
    /// 用户登录界面控制器
    /// 解决，如果界面的控件存在关联关系，需要设置数据源的类，实现一定的逻辑
    /// </summary>
    public class VM_Login : INotifyPropertyChanged
    {

        /// <summary>
        /// The null check makes every later call return the object built by the first call. The
        /// constructor is public, so instances made with new are separate from this one.
        /// </summary>
        public static VM_Login GetInstance()
        {
            if (loginObj == null)
            {
                loginObj = new VM_Login();
            }
            return loginObj;
        }
        private static VM_Login loginObj;
        #region 属性定义
        private string userNameTip = "手机号：";
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserNameTip
        {
            get { return userNameTip; }
            set
            {
                userNameTip = value;
                OnPropertyChanged("UserNameTip");
            }
        }

        private string userID = "";
        /// <summary>
        /// 账户
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set
            {
                userID = value;
                OnPropertyChanged("UserID");
            }
        }

        private string pWTip = "验证码：";
        /// <summary>
        /// 密码显示
        /// </summary>
        public string PWTip
        {
            get { return pWTip; }
            set
            {
                pWTip = value;
                OnPropertyChanged("PWTip");
            }
        }

        private string pw = "";
        /// <summary>
        /// 密码
        /// </summary>
        public string PW
        {
            get { return pw; }
            set
            {
                pw = value;
                OnPropertyChanged("PW");
            }
        }



        private string errorMessage = "";
        /// <summary>
        /// 错误消息提示
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        //角色类型 ：是否是摄影师，如果不是则是合作方。
        private bool isPhotographer = true;
        /// <summary>
        /// True shows the code button with phone and code labels, and false hides it with user-name
        /// and password labels. The field starts true without the setter running, but the defaults
        /// already match that state: codeBtnVisibility starts at the enum default Visible and the
        /// password box starts Hidden.
        /// </summary>
        public bool IsPhotographer
        {
            get { return isPhotographer; }
            set
            {
                isPhotographer = value;
                if (value)
                {
                    CodeBtnVisibility = Visibility.Visible;
                    UserNameTip = "手机号：";
                    PWTip = "验证码：";
                }
                else
                {
                    CodeBtnVisibility = Visibility.Hidden;
                    UserNameTip = "用户名：";
                    PWTip = "密 码：";
                }
                OnPropertyChanged("IsPhotographer");
            }
        }

        private bool isPartner = false;
        public bool IsPartner
        {
            get
            {
                return isPartner;
            }
            set
            {
                isPartner = value;
                OnPropertyChanged("IsPartner");
            }
        }


        private Visibility codeBtnVisibility;
        /// <summary>
        /// 获取验证码按钮
        /// </summary>
        public Visibility CodeBtnVisibility
        {
            get { return codeBtnVisibility; }
            set
            {
                codeBtnVisibility = value;
                // Only Visible hides the password box, while Hidden and Collapsed both show it.
                // This keeps the code button and the password box from being shown together.
                switch (codeBtnVisibility)
                {
                    case Visibility.Visible:
                        PWVisibility = Visibility.Hidden;
                        break;
                    default:
                        PWVisibility = Visibility.Visible;
                        break;
                }
                OnPropertyChanged("CodeBtnVisibility");
            }
        }

        /// <summary>
        /// Held as the text "True" or "False". GetValidateCodeMethod sets "False", and
        /// ThreadCodeBtnEnabled sets "True" back 30 seconds later.
        /// </summary>
        private string codeBtnIsEnabled = "True";
        public string CodeBtnIsEnabled
        {
            get { return codeBtnIsEnabled; }
            set
            {
                codeBtnIsEnabled = value;
                OnPropertyChanged("CodeBtnIsEnabled");
            }
        }
        //验证码文本框是否隐藏
        private Visibility pWVisibility = Visibility.Hidden;
        public Visibility PWVisibility
        {
            get { return pWVisibility; }
            set
            {
                pWVisibility = value;
                OnPropertyChanged("PWVisibility");
            }
        }

        //合作方选择的用户类型
        private VM_UserTypeInfo selectedUserType;
        public VM_UserTypeInfo SelectedUserType
        {
            get { return selectedUserType; }
            set
            {
                selectedUserType = value;
                OnPropertyChanged("SelectedUserType");
            }
        }
        private List<VM_UserTypeInfo> userTypeList;
        public List<VM_UserTypeInfo> UserTypeList
        {
            get { return userTypeList; }
            set
            {
                userTypeList = value;
                OnPropertyChanged("UserTypeList");
            }
        }

        #endregion

        #region 控制逻辑

        /// <summary>
        /// Fills the partner role choices with the two APPConst user types and preselects the
        /// first. This keeps SelectedUserType non-null when Login reads SelectedUserType.UserType
        /// in the partner branch.
        /// </summary>
        public VM_Login()
        {
            UserTypeList = new List<VM_UserTypeInfo>();
            VM_UserTypeInfo u1 = new VM_UserTypeInfo(APPConst.USER_TYPE_1, APPConst.USER_TYPE_NAME_1);
            VM_UserTypeInfo u2 = new VM_UserTypeInfo(APPConst.USER_TYPE_2, APPConst.USER_TYPE_NAME_2);
            UserTypeList.Add(u1);
            UserTypeList.Add(u2);
            SelectedUserType = u1;
        }

        private RelayCommand loginImgCmd;
        public ICommand LoginImgCmd
        {
            get
            {
                // Built on first read and reused after that. The command parameter is passed on to
                // LoginMethod, which does not use it.
                if (loginImgCmd == null)
                {
                    loginImgCmd = new RelayCommand(param => this.LoginMethod(param));
                }
                return loginImgCmd;
            }
        }

        public void LoginMethod(object arg)
        {
            // BeginInvoke runs Login on a thread-pool thread, so the window stays responsive
            // during the request. No callback is given, so errors are handled only by Login's own
            // try/catch.
            AsyncHandler handler = new AsyncHandler(Login);
            handler.BeginInvoke(null, null);
        }

        //编码
        public static string UrlEncode(string str)
        {
            // Percent-encodes every UTF-8 byte, letters included, as lower-case hex: "a" gives
            // "%61" and "中" gives "%e4%b8%ad".
            StringBuilder builder = new StringBuilder();
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append("%" + Convert.ToString(bytes[i], 16));//%就是%25
            }
            return builder.ToString();
        }
        /// <summary>
        /// 登陆执行行为
        /// </summary>
        private void Login()
        {
            // A JSON parse failure, a missing key outside the inner try, or a failing call falls
            // to the catch at the end, which logs it and shows the exception message.
            try
            {
                Console.WriteLine("===============");
                // Login runs off the UI thread, so status changes here are sent through the
                // application dispatcher.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ErrorMessage = "正在验证用户登录请求。";
                }));

                string request = "";
                if (IsPhotographer)
                {
                    // A photographer logs in with the SMS code, which must be exactly six
                    // characters long. Any other length stops here before a request is made.
                    if (PW.Length != 6)
                    {
                        App.Current.Dispatcher.Invoke(new Action(() => { ErrorMessage = "请输入有效的验证码"; }));
                        return;
                    }
                    // In this branch the code and phone number go into the query as typed. The
                    // partner branch percent-encodes both the user name and the password.
                    request = string.Format("{0}/cameraUser/uploadLogin?code={1}&callPhone={2}", APPConst.photoLoginServer, PW, UserID);
                    Console.WriteLine(request);
                }
                else
                {
                    string pw_code = UrlEncode(PW);
                    request = string.Format("{0}/registerInfo/uploadImageLogin?callPhone={1}&password={2}&type={3}", APPConst.evdevexServer, UrlEncode(UserID), pw_code, SelectedUserType.UserType);
                    // The console echo replaces the encoded password with asterisks, so the
                    // password does not appear in the output.
                    System.Console.WriteLine(request.Replace("password=" + pw_code, "password=******"));
                }
                var resultJson = HttpHandler.ReadURLContent(request, 20000);
                System.Console.WriteLine(resultJson);

                // A reply equal to the text "error" is treated as a failed request. Any other
                // reply is parsed as JSON.
                if ("error" == resultJson)
                {
                    App.Current.Dispatcher.Invoke(new Action(() => { ErrorMessage = "请求服务器错误，请联系管理员。"; }));
                    return;
                }
                JObject jObj = JObject.Parse(resultJson);
                // An empty, "{}" or "null" result counts as a rejected login, and the reason shown
                // is "message", or "msg" when "message" is absent. A reply with no "result" key
                // throws here and ends in the outer catch.
                if (string.IsNullOrEmpty(jObj["result"].ToString()) || "{}" == jObj["result"].ToString() || jObj["result"].ToString().Equals("null"))
                {
                    App.Current.Dispatcher.Invoke(new Action(() => { ErrorMessage = (jObj["message"] == null) ? jObj["msg"].ToString() : jObj["message"].ToString(); }));
                    return;
                }

                // The cast throws when result is not a JSON object, for example a plain string,
                // and that lands in the outer catch.
                JObject result = (JObject)jObj["result"];
                try
                {
                    // Photographers and partners come back with different field names. A missing
                    // key throws, and this inner catch shows the server's message instead of the
                    // exception text.
                    if (IsPhotographer)
                    {
                        APPConst.userId = result["cameraUserId"].ToString();
                        APPConst.userName = result["userName"].ToString();
                    }
                    else
                    {
                        // For a partner, TargetUserId becomes both userId and thirdUserId. The
                        // name is taken from "name" and falls back to "userName".
                        APPConst.userType = APPConst.UserType1;
                        APPConst.userId = result["TargetUserId"].ToString();
                        APPConst.userName = (result["name"] == null) ? result["userName"].ToString() : result["name"].ToString();

                        APPConst.thirdUserId = result["TargetUserId"].ToString();
                        APPConst.thirdUserType = result["TargetUserType"].ToString();
                    }
                }
                catch
                {
                    App.Current.Dispatcher.Invoke(new Action(() => { ErrorMessage = (jObj["message"] == null) ? jObj["msg"].ToString() : jObj["message"].ToString(); }));
                    return;
                }

                //初始化DB信息
                DBHandler.PrepareDB();
                // The database is prepared after APPConst holds the logged-in user and before the
                // album query runs.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ErrorMessage = "正在获取用户拍摄任务信息。";
                }));
                // Photographers always query with type "3", and partners query with the code of
                // their selected user type.
                string queryType = (IsPhotographer) ? "3" : SelectedUserType.UserType;
                CommonUtil.QueryAlbumByCameraUserId(queryType, 0, Int32.MaxValue);
                // The title change, page creation and navigation touch WPF objects, so they run on
                // the dispatcher, and only after the album query has returned.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    //从系统主窗口中获取位任务容器
                    if (IsPhotographer)
                    {
                        APPConst.MainVM.PageTile = "我的上传任务";
                    }
                    else
                    {
                        APPConst.MainVM.PageTile = "我的上传相册";
                    }
                    TaskListPage page = new TaskListPage();
                    MainWindow mainWindow = (MainWindow)App.Current.MainWindow;
                    mainWindow.MainFrame.Navigate(page);
                }));

            }
            catch (Exception e)
            {
                // Logs the exception and puts its message into the status text.
                LogUtil.writeExceptionLog(e);
                ErrorMessage = String.Format("登录服务器异常：{0}", e.Message);
            }
        }

        private RelayCommand getValidateCodeCmd;
        public ICommand GetValidateCodeCmd
        {
            get
            {
                if (getValidateCodeCmd == null)
                {
                    // Built lazily like LoginImgCmd, and the parameter is passed through without
                    // being used.
                    getValidateCodeCmd = new RelayCommand(param => this.GetValidateCodeMethod(param));
                }
                return getValidateCodeCmd;
            }
        }

        public void GetValidateCodeMethod(object arg)
        {
            // The button is disabled first, and a separate thread turns it back on after 30
            // seconds. This happens whether or not sending the code works.
            CodeBtnIsEnabled = "False";
            Thread t = new Thread(ThreadCodeBtnEnabled);
            t.Start();
            ErrorMessage = "正在发送验证码，请等待....";
            // The SMS request runs on a thread-pool thread, so the status text set above shows
            // while it waits.
            AsyncHandler handler = new AsyncHandler(GetValidateCode);
            handler.BeginInvoke(null, null);
        }

        private void ThreadCodeBtnEnabled()
        {
            // Sleeps on its own thread, not the UI thread, for 30000 ms. The change then goes
            // through the dispatcher because the button is bound to this property.
            Thread.Sleep(30000);
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                CodeBtnIsEnabled = "True";
            }));
        }
        /// <summary>
        /// 获取验证码
        /// </summary>
        private void GetValidateCode()
        {

            try
            {
                // type is always "2", and UserID goes into callPhone as typed, with no check
                // before sending.
                string request = string.Format("{0}/cameraUser/sendSmsCode?type={1}&callPhone={2}",
                    APPConst.photoLoginServer, "2", UserID);
                var resultJson = HttpHandler.ReadURLContent(request, 20000);

                // Any reply other than "error" shows the server's "message" as it is. A reply
                // without "message" throws and is reported by the catch.
                if (!resultJson.Equals("error"))
                {
                    JObject jObj = JObject.Parse(resultJson);
                    ErrorMessage = jObj["message"].ToString();
                }
                else
                {
                    ErrorMessage =
                        "获取验证码异常,请确认网络是否可用。";
                }
            }
            catch (Exception e)
            {
                LogUtil.writeExceptionLog(e);
                ErrorMessage = String.Format("获取验证码异常：{0}", e.Message);
            }
        }

        #endregion

        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. Every setter passes its own property name as
        /// a string literal, so renaming a property means changing that string too.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
