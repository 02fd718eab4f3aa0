/*
 * Runs the sign-in window: it restores saved credentials, checks the attached tax-control device,
 * and runs the server login on a BackgroundWorker so the UI stays responsive. A click, the Enter
 * key, a restart argument or an automatic start after the update check all lead to OnLoginCommand,
 * which loads the network address map and then calls BeginLoginWork. LoginWorker_DoWork validates
 * input, saves the user config, hashes and RSA-encrypts the password with a server-supplied public
 * key, and tries several login variants through LoginTaskSchedule. On success it stores the token,
 * may ask the user to pick a company, and raises the logon event that triggers onLogon. Failures
 * come back as exceptions in LoginWorker_RunWorkerCompleted, which shows their message.
 */
using GalaSoft.MvvmLight.Messaging;
using Hxzt;
using NLog;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.peldavik.fp.BreakLib.Client;
using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Logs;
using peldavik.windows.dzfp.Common.Text;
using peldavik.windows.dzfp.Contract.Event;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.Rest;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    public partial class Login : Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set to true only after a login with a non-empty token succeeds; once it is true,
        /// OnLoginCommand returns early and starts no further login.
        /// </summary>
        private bool bLogin = false;
        /// <summary>
        /// Runs LoginWorker_DoWork on a background thread, so any exception thrown there reaches
        /// LoginWorker_RunWorkerCompleted through e.Error instead of reaching the caller.
        /// </summary>
        private readonly BackgroundWorker loginWorker = new BackgroundWorker();
        /// <summary>
        /// Backs UserName, which the window binds to because DataContext is the window itself; the
        /// default value is an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty =
            DependencyProperty.Register("UserName", typeof(string), typeof(Login), new PropertyMetadata(""));

        /// <summary>
        /// Backs PasswordVal, the password text used to build the login request; it also defaults
        /// to an empty string.
        /// </summary>
        public static readonly DependencyProperty PasswordValProperty =
            DependencyProperty.Register("PasswordVal", typeof(string), typeof(Login), new PropertyMetadata(""));
        UserInfo userInfoInConfig;
        /// <summary>
        /// Accounts loaded from AccountInfo.json and shown in AccountCombox; never null after the
        /// constructor, because a missing file gives an empty list.
        /// </summary>
        List<AccountInfo> UserAccounts = null;
        /// <summary>
        /// True when the password restored from userinfo.json could not be decrypted and so is
        /// taken to be already hashed; LoginWorker_DoWork then skips the SHA-1 step. Editing the
        /// password box resets it to false.
        /// </summary>
        public bool isHashedPassword = false;
        static bool isyyuap = false;
        static bool isdiwork = false;
        static bool isNewyy = false;
        /// <summary>
        /// Filled by PrivateApi.RequestUpdate during the update check, then passed to UpdateDialog
        /// when an update is found.
        /// </summary>
        UpdateResponseInfo updateResponse = new UpdateResponseInfo();
        public Login()
        {

            // Config initialisation comes first because the reads below depend on it.
            ConfigFileHelper.InitConfig();

            //注册互动系统登录的回调
            EventMgr.GetInstance().loginEvent.OnLogonEvent += onLogon;

            InitializeComponent();
            DataContext = this;
            // ReadConfig may return null when the file is absent, so the result is replaced with
            // an empty list.
            UserAccounts = ConfigFileHelper.ReadConfig<List<AccountInfo>>("AccountInfo.json");
            if (UserAccounts == null)
            {
                UserAccounts = new List<AccountInfo>();
            }
            AccountCombox.Source = UserAccounts;
            var userinfo = ConfigFileHelper.ReadConfig<UserInfo>("userinfo.json");
            // The remember-user-name box always starts checked, whether or not a saved profile
            // exists.
            Rememberusername.IsChecked = true;
            if (userinfo != null)
            {
                userInfoInConfig = userinfo;
                UserName = userinfo.Usercode;
                RememberPassword.IsChecked = userinfo.RememberPassword;
                if (userinfo.RememberPassword)
                {
                    // TryDecrypt returns its input unchanged when it cannot decrypt it. For
                    // example, a stored value that is already a reversed SHA-1 hex string comes
                    // back as itself, and that equality is what marks the password as hashed.
                    string pwd = TextUtil.TryDecrypt(userinfo.Password);
                    PasswordVal = pwd;
                    if (pwd == userinfo.Password)
                        isHashedPassword = true;
                }
            }
            Version.Text = ProgramHelper.GetPublishedVersion().ToString();

            // The published version is shown in the window and also recorded in both shared
            // contexts, which other code reads.
            string vstring = ProgramHelper.GetPublishedVersion().ToString();
            SharedContext.Instance.ClientVersion = vstring;
            LogContext.Instance.Holder.ClientVersion = vstring;
            //注册登录按钮的回车事件

            this.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {

                    // Enter does the same device checks as the login button: it refuses to log in
                    // when more than one device is plugged in or when the device type is not
                    // recognised.
                    if (!CheckDeveiceHelper.CheckDeveiceNumer())
                    {
                        Asset.Controls.DialogHelper.ShowOK("检测到插入税盘数量大于1个，请拔出税控盘后再次登录","错误");

                        return;
                    }
                    if (isUnknownDevice())
                    {
                        var result = Asset.Controls.DialogHelper.ShowOK("无法检测到税控盘，请插入税控盘后再次登录!", "错误");
                        return;
                    }
                    else
                        OnLoginCommand();
                }
            };

            // The startup setting decides whether the program adds or removes its own Run entry
            // for the current user.
            var setting = AppConfigHelper.GetInstance().GetSettings();
            //设置开机自动启动
            try
            {
                //修改注册表中的值，将这个程序设置到开机启动项
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true)?.DeleteValue("YYEinvoiceClient", false);
                // The Run key is opened again for writing; it may be null, so the null-conditional
                // calls quietly skip the registry change. Any other failure is only logged, so the
                // window still opens.
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                string fullpath = Assembly.GetEntryAssembly().Location;
                string registryName = Assembly.GetExecutingAssembly().GetName().Name;
                // The value name is the executing assembly's name and the data is the executable
                // path, stored as ExpandString. When the setting is off, the same value is
                // removed, and deleting a missing value does not throw.
                if (setting.StartUpOnAppSystemStart && fullpath != null)
                {
                    string exePath = System.Windows.Forms.Application.ExecutablePath;
                    rk?.SetValue(registryName, exePath, Microsoft.Win32.RegistryValueKind.ExpandString);
                }
                else
                {
                    rk?.DeleteValue(registryName, false);
                }
            }
            catch (Exception e)
            {
                logger.Error($"Message: {e.Message}{Environment.NewLine}" +
                $"StackTrace: {e.StackTrace}{Environment.NewLine}" +
                $"InnerException: {e.InnerException?.ToString()}");
            }
            // Both handlers are attached before any login can begin, including the immediate login
            // on a restart just below.
            loginWorker.DoWork += LoginWorker_DoWork;
            loginWorker.RunWorkerCompleted += LoginWorker_RunWorkerCompleted;
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                // args[1] is read as JSON for ProgramHelper.Args. A restart hides the window and
                // logs in at once, passing the stored password (decrypted if possible) as the
                // fallback password that DoWork uses when the box is empty.
                if (Newtonsoft.Json.JsonConvert.DeserializeObject<ProgramHelper.Args>(args[1]).Restart)
                {
                    Hide();
                    OnLoginCommand(TextUtil.TryDecrypt(userinfo.Password));
                }
            }

        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends. It always hides the busy indicator and
        /// re-enables the login button, whether the login succeeded or failed.
        /// </summary>
        private void LoginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressBusy.Visibility = Visibility.Hidden;
            EnableLoginBtn();
            if (e.Error != null)
            {
                // Only the two login exception types put text in ErrorMessage; any other exception
                // type leaves the message area unchanged.
                if (e.Error is LoginInfoValidationException)
                {
                    var emsg = (LoginInfoValidationException)e.Error;
                    ErrorMessage.Text = emsg.ExceptionMsg;
                }
                if (e.Error is LoginFailedException)
                {
                    var emsg = (LoginFailedException)e.Error;
                    ErrorMessage.Text = emsg.ExceptionMsg;
                }
            }
            else
            {
                // The success path needs no UI work here, because DoWork has already raised the
                // logon event.
                var res = (bool)e.Result;
            }
        }

        /// <summary>
        /// Copies the user code and encrypted password from userinfo.json into the saved account
        /// list, then writes the list back to AccountInfo.json.
        /// </summary>
        public void SaveUserAccount()
        {
            AccountInfo accountInfo = new AccountInfo(); ;
            var userinfo = ConfigFileHelper.ReadConfig<UserInfo>("userinfo.json");
            accountInfo.UserName = userinfo.Usercode;
            accountInfo.Password = userinfo.Password;
            // Entries are matched by user name only. When the name is already in the list, the
            // existing entry is left as it is and its password is not updated, but the file is
            // still saved.
            if (!UserAccounts.Any(x => x.UserName == accountInfo.UserName))
            {
                UserAccounts.Add(accountInfo);                
            }
            ConfigFileHelper.SaveConfig("AccountInfo.json", UserAccounts);
        }

        /// <summary>
        /// 窗体完成自动升级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Login_ContentRendered(object sender, EventArgs e)
        {
            // Runs once the window has rendered, so the busy indicator is visible while the update
            // check runs.
            Settings setting = AppConfigHelper.GetInstance().GetSettings();
            //自动更新,检测是否有需要升级的客户端程序
            string iniFile = @"./Update/Setting.ini";
            // The check happens only when the Update/Setting.ini file exists; otherwise no
            // auto-login from this path takes place either.
            if (File.Exists(iniFile))
            {               
                var ver = TextUtil.getIniString("Setting", "Version", "", iniFile);
                var host = TextUtil.getIniString("Setting", "UpdateHost", "", iniFile);
                logger.Info("获取到版本为" + ver);
                logger.Info("获取到下载链接为" + host);
                ProgressBusy.Visibility = Visibility.Visible;
                // RequestUpdate fills updateResponse and returns true when an update should be
                // offered.
                bool result = PrivateApi.RequestUpdate(ver, host, updateResponse);
                // Auto-login starts only when no update is pending. login_Click is called with
                // null arguments, so it still runs the device checks.
                if (setting.LoginOnAppStart && !result)
                {
                    login_Click(null, null);
                }
                // The update dialog is shown through the dispatcher inside the host element named
                // "Continer".
                if (result)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var updateDialog = new UpdateDialog(updateResponse);

                        Asset.DialogHost.ShowHost(updateDialog, "Continer");
                    }));

                }
                ProgressBusy.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Receives a LoginInfoParameters object from BeginLoginWork; any other argument ends the
        /// work with no result.
        /// </summary>
        private void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!(e.Argument is LoginInfoParameters))
                return;
            e.Result = bLogin;
            var loginParam = (LoginInfoParameters)e.Argument;
            String usercode = loginParam.UserCode;
            string pwd = loginParam.Password;
            string plainPwd = loginParam.Password;
            string pwdDefault = loginParam.DefaultPassword;
            bool rememberUserCode = loginParam.rememberUserCode;
            bool rememberPassword = loginParam.rememberPassword;
            var commandLineArgs = Environment.GetCommandLineArgs();//命令行参数
            // On a restart launch with an empty password box, the password falls back to the value
            // from the constructor. For example, "" becomes the stored password decrypted by
            // TryDecrypt.
            if (commandLineArgs.Length > 1)
            {
                var restartArgs = Newtonsoft.Json.JsonConvert.DeserializeObject<ProgramHelper.Args>(commandLineArgs[1]);
                if (restartArgs.Restart && pwd.Length == 0)
                {
                    logger.Info("重启未记住密码，使用默认记录密码");
                    pwd = pwdDefault;
                }
            }

            // Validation happens before anything is saved or sent; the exception text appears in
            // ErrorMessage.
            if (string.IsNullOrEmpty(usercode))
                throw new LoginInfoValidationException("提示", "请输入用户名");
            if (string.IsNullOrEmpty(pwd))
                throw new LoginInfoValidationException("提示", "密码不能为空");


            // The profile is saved before the server is contacted, so it is updated even if the
            // login then fails. The user code is stored only when remembering it is chosen, while
            // the encrypted password is always written.
            var userinfo = new UserInfo();
            userinfo.RememberUserCode = rememberUserCode;
            if (rememberUserCode)
            {
                userinfo.Usercode = usercode;
            }
            userinfo.RememberPassword = rememberPassword;
            userinfo.Password = TextUtil.EncryptText(pwd);
            ConfigFileHelper.SaveConfig("userinfo.json", userinfo);

            //登录与获取公司
            //检查并获取公司参数

            if (!isHashedPassword)
            {
                // Unless the password is already hashed, it becomes the lowercase hex SHA-1 of its
                // UTF-8 bytes (40 characters) with the character order reversed. For "abc", the
                // digest a9993e…d0d89d becomes d98d0d…e3999a.
                using (var sha1 = new SHA1Managed())
                {
                    pwd = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(pwd))).Replace("-", "").ToLower();
                }
                char[] chars = pwd.ToCharArray();
                Array.Reverse(chars);
                pwd = new string(chars);
            }


            // The user id and base URL are recorded in the shared contexts before any request is
            // made, so later code and log records can use them.
            SharedContext.Instance.UserId = usercode;
            LogContext.Instance.Holder.UserId = usercode;
            SharedContext.Instance.ApiBaseUrl = AppConfigHelper.GetInstance().GetBaseUrl();
            LogContext.Instance.Holder.FapiaoURL = AppConfigHelper.GetInstance().GetBaseUrl();
            //SSL 证书验证  
            ServicePointManager.ServerCertificateValidationCallback =
               (se, cert, chain, sslerror) =>
               {
                   // Server certificates are accepted only when there are no SSL policy errors.
                   // This callback is process-wide and affects every later HTTPS request.
                   return sslerror == SslPolicyErrors.None;
               };

            // Fetches the RSA public key as hex modulus and exponent from the path mapped under
            // "loginPubkey". A null reply or any code other than "0000" stops the login with the
            // server's message.
            var pubkey = NetHelper.HttpWebRequestByGet<PubKeyParam>(AppConfigHelper.GetInstance().GetBaseUrl() + "/" + AppConfigHelper.GetInstance().NetAddr["loginPubkey"].Url);
            if (pubkey == null || !pubkey.Code.Equals("0000"))
            {
                throw new LoginFailedException("登录错误", pubkey?.Msg);
            }
            var modules = pubkey.Datas.Modules;
            var exponent = pubkey.Datas.Exponent;


            LoginMsg loginMsg = new LoginMsg();
            loginMsg.Srcapp = "client_app";
            loginMsg.Account = usercode;
            // The first attempts send the hashed password encrypted with this key; the last two
            // attempts re-encrypt the untouched plain password instead.
            loginMsg.Password = EncryptBeforeLogin(modules, exponent, pwd);

            // Each attempt changes the shared loginMsg before sending it. The first two return
            // null on a non-"0000" code instead of throwing, and differ only in the user type
            // (Normal, then Admin).
            Func<LoginResult> secondUserLogin = () =>
            {
                loginMsg.Usertype = LoginUserType.Normal;
                CommonResponse<LoginResult> loginReturn = DoLoginRequest(loginMsg);
                if (loginReturn == null)
                {
                    throw new LoginFailedException("提示", "登录失败，服务器没有响应");
                }
                else if (!loginReturn.Code.Equals("0000"))
                {
                    return null;
                }
                return loginReturn.Datas;
            };

            Func<LoginResult> unhasedNormalLogin = () =>
            {
                loginMsg.Usertype = LoginUserType.Admin;
                CommonResponse<LoginResult> loginReturn = DoLoginRequest(loginMsg);
                if (loginReturn == null)
                {
                    throw new LoginFailedException("提示", "登录失败，服务器没有响应");
                }
                else if (!loginReturn.Code.Equals("0000"))
                {
                    return null;
                }

                return loginReturn.Datas;
            };

            // Sends the plain password with IsHashed set to false as a Normal user. Codes "4001"
            // and "4002" throw with the server message; any other failing code still returns
            // Datas.
            Func<LoginResult> unhasedGuestLogin = () =>
            {
                loginMsg.IsHashed = LoginMsg.IS_HASHED_FALSE;
                loginMsg.Password = EncryptBeforeLogin(modules, exponent, plainPwd);
                loginMsg.Usertype = LoginUserType.Normal;
                CommonResponse<LoginResult> loginReturn = DoLoginRequest(loginMsg);
                if (loginReturn == null)
                {
                    throw new LoginFailedException("提示", "登录失败");
                }
                else if (!loginReturn.Code.Equals("0000"))
                {
                    if (loginReturn.Code.Equals("4001"))
                    {
                        throw new LoginFailedException("提示", loginReturn.Msg);
                    }
                    else if (loginReturn.Code.Equals("4002"))
                    {
                        throw new LoginFailedException("提示", loginReturn.Msg);
                    }
                }

                return loginReturn.Datas;
            };

            // Last variant: plain password as Admin. Any non-"0000" code throws with the server
            // message, so this attempt never returns null.
            Func<LoginResult> unhasedGuestLogin2 = () =>
            {
                loginMsg.IsHashed = LoginMsg.IS_HASHED_FALSE;
                loginMsg.Password = EncryptBeforeLogin(modules, exponent, plainPwd);
                loginMsg.Usertype = LoginUserType.Admin;

                CommonResponse<LoginResult> loginReturn = DoLoginRequest(loginMsg);
                if (loginReturn == null)
                {
                    throw new LoginFailedException("提示", "登录失败");
                }
                else if (!loginReturn.Code.Equals("0000"))
                {
                    throw new LoginFailedException("提示", loginReturn.Msg);
                }
                return loginReturn.Datas;
            };



            // The attempts are appended in the order shown, and Start runs the schedule on this
            // worker thread.
            LoginTaskSchedule scheduler = new LoginTaskSchedule();
            scheduler.Append(secondUserLogin).Append(unhasedNormalLogin).Append(unhasedGuestLogin).Append(unhasedGuestLogin2);
            // Success needs a non-empty token, which is stored before GetCorp runs because GetCorp
            // reads it.
            scheduler.Done(loginresult =>
            {
                //判断登录信息是否为null
                if (string.IsNullOrEmpty(loginresult.Token))
                {
                    throw new LoginFailedException("提示", "登录错误，请尝试重新输入账号和密码。");
                }
                else
                {
                    AppConfigHelper.GetInstance().Token = loginresult.Token;

                    // Only accounts that belong to several companies go through company selection;
                    // an exception there fails the whole login.
                    if (loginresult.BMultiCorps)
                    {
                        GetCorp();
                    }

                    // bLogin and e.Result are set before the logon event is raised, so a later
                    // OnLoginCommand sees the login as done.
                    bLogin = true;



                    e.Result = bLogin;
                    EventMgr.GEventMgr.loginEvent.DoLogon();
                }
            });
            scheduler.Start();
        }

        //获取多租户信息，并选择
        private void GetCorp()
        {
            // Called from the worker thread once a token exists. It lists the companies, asks the
            // user to pick one, and then tells the server to switch to it.
            String token = AppConfigHelper.GetInstance().Token;
            var response = NetHelper.HttpWebRequestByGet<List<CorpInfo>>(AppConfigHelper.GetInstance().GetBaseUrl() + "/" + AppConfigHelper.GetInstance().NetAddr["getCorpList"].Url + "?token=" + token);
            if (response == null || !response.Code.Equals("0000"))
            {
                throw new LoginFailedException("登录错误", response?.Msg);
            }
            var corplist = response.Datas;
            // A null or empty list counts as a login failure, and the returned list is logged.
            if (corplist == null || corplist.Count < 1)
            {
                logger.Info("获取租户列表为空：" + Newtonsoft.Json.JsonConvert.SerializeObject(corplist));
                throw new LoginFailedException("登陆异常", "未获取到公司列表");
            }
            // Dispatcher.Invoke blocks this worker thread until the UI thread has shown the
            // SelectCorp dialog in the "Continer" host.
            Dispatcher.Invoke(new Action(() =>
            {

                var selectCorp = new SelectCorp(corplist);

                Asset.DialogHost.ShowHost(selectCorp, "Continer");
            }));
            // The chosen company is read from AppConfigHelper.Corpinfo; if it is still null once
            // the dispatcher call returns, the login fails.
            CorpInfo corpInfo = AppConfigHelper.GetInstance().Corpinfo;
            if (corpInfo == null)
            {
                throw new LoginFailedException("登录错误", "请手动选择公司");
            }
            // The switch request posts the chosen company's CordID as JSON, with the token in the
            // query string.
            String url = AppConfigHelper.GetInstance().GetBaseUrl() + "/" + AppConfigHelper.GetInstance().NetAddr["swithcCorp"].Url + "?token=" + token;
            var value = new SwitchcorpMsg(corpInfo.CordID);
            var switchCorpResponse = NetHelper.HttpWebRequestByPost<SwitchCorpResult>(url, Newtonsoft.Json.JsonConvert.SerializeObject(value));
            if (switchCorpResponse == null || !switchCorpResponse.Code.Equals("0000"))
            {
                throw new LoginFailedException("登录错误", switchCorpResponse?.Msg);
            }
            // Corpinfo is cleared after a successful switch, so the next login starts with no
            // company chosen.
            AppConfigHelper.GetInstance().Corpinfo = null;


        }

        /// <summary>
        /// Posts the serialized LoginMsg to the path mapped under the "selectCorp" key. A null
        /// result means no usable response and is passed on to the attempt lambdas, which turn it
        /// into a failure message.
        /// </summary>
        private static CommonResponse<LoginResult> DoLoginRequest(LoginMsg loginMsg)
        {
            String loginData = Newtonsoft.Json.JsonConvert.SerializeObject(loginMsg);
            var response = NetHelper.HttpWebRequestByPost<LoginResult>(AppConfigHelper.GetInstance().GetBaseUrl() + "/" + AppConfigHelper.GetInstance().NetAddr["selectCorp"].Url, loginData);
            return response;

        }

        /// <summary>
        /// Encrypts the UTF-8 password bytes as one block with a bare RsaEngine, using the hex key
        /// from the server. The input must be shorter than the modulus.
        /// </summary>
        private String EncryptBeforeLogin(String module, String exponent, String pwd)
        {
            RsaKeyParameters publicKey = MakeKey(module, exponent, false);

            RsaEngine engine = new RsaEngine();
            engine.Init(true, publicKey);

            byte[] enc = Encoding.UTF8.GetBytes(pwd);
            enc = engine.ProcessBlock(enc, 0, enc.Length);
            // The cipher bytes are returned as lowercase hex with no separators. For example,
            // bytes 0x0A and 0xFF become "0aff".
            return BitConverter.ToString(enc).Replace("-", "").ToLower();

        }

        public string UserName
        {
            get => (string)GetValue(UserNameProperty);
            set => SetValue(UserNameProperty, value);
        }

        public string PasswordVal
        {
            get => (string)GetValue(PasswordValProperty);

            set => SetValue(PasswordValProperty, value);

        }

        /// <summary>
        /// Any edit means the box no longer holds the saved hashed value, so the hashing step in
        /// DoWork will run again.
        /// </summary>
        void passwordBox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            isHashedPassword = false;
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            OnClosedCommand();
        }
        /// <summary>
        /// Returns true when the device reports "error" in any letter case, or when its exact name
        /// is neither "BW" nor "HX"; the comparison is case-sensitive, so "bw" counts as unknown.
        /// The lowercase name is recorded in both shared contexts.
        /// </summary>
        private bool isUnknownDevice()
        {
            string devname = Hxzt.YYDeviceInfo.GetDeviceName();

            logger.Info("devName：" + devname);
            if (devname.ToLower() == "error") return true;
            try
            {
                // A failure while recording the device name is only logged, so the unknown-device
                // result still comes from the name.
                SharedContext.Instance.TaxDeviceType = devname.ToLower();
                LogContext.Instance.Holder.TaxDevice = devname.ToLower();
            }
            catch (Exception e)
            {
                logger.Error($"SharedContext Message: {e.Message}{Environment.NewLine}" +
                    $"StackTrace: {e.StackTrace}{Environment.NewLine}" +
                    $"InnerException: {e.InnerException?.ToString()}");
            }
            return !(devname == "BW" || devname == "HX");
        }

        private void EnableLoginBtn()
        {
            login.IsEnabled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove is called only while the left button is held, which lets the user drag the
        /// borderless window.
        /// </summary>
        public void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void DisableLoginBtn()
        {
            login.IsEnabled = false;
        }

        /// <summary>
        /// alt + 登录绕过验证税控盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DisableLoginBtn();
                // Holding Alt while clicking skips the device check and logs the bypass at error
                // level before starting the login.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) > 0)
                {
                    logger.Error(new Exception("LoginError"), "开始登录完成-未插入税盘登录");
                    OnLoginCommand();
                    return;
                }
                // When the device is unknown, the button is enabled again here, because no worker
                // will run to re-enable it.
                if (isUnknownDevice())
                {
                    var result = Asset.Controls.DialogHelper.ShowOK("无法检测到税控盘，请插入税控盘后再次登录!", "错误");
                    EnableLoginBtn();
                }
                else
                    OnLoginCommand();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the device query, is logged and reported with
                // the device message, and the button is enabled again.
                logger.Error($"login_Click Message: {ex.Message}{Environment.NewLine}" +
                    $"StackTrace: {ex.StackTrace}{Environment.NewLine}" +
                    $"InnerException: {ex.InnerException?.ToString()}");

                Asset.Controls.DialogHelper.ShowOK("无法检测到税控盘，请插入税控盘后再次登录。", "错误");
                EnableLoginBtn();
            }
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            OnSetCommand();
        }

        /// <summary>
        /// ClickOnce installs check and apply updates through ApplicationDeployment. Other installs
        /// start the external updater in the Update folder and wait for it to exit, which blocks
        /// the UI thread until it does.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            UpdateCheckInfo info = null;
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var deployment = ApplicationDeployment.CurrentDeployment;
                try
                {
                    info = deployment.CheckForDetailedUpdate();

                }
                catch (DeploymentDownloadException dde)
                {
                    Asset.Controls.DialogHelper.ShowOK("这个新版本的应用程序无法在这个时候下载。 \n\n请检查您的网络连接，或稍后再试。错误: " + dde.Message, "提示");
                    return;
                }
                catch (InvalidDeploymentException ide)
                {
                    Asset.Controls.DialogHelper.ShowOK("无法检查应用程序的新版本。ClickOnce部署是失败的。请重新部署应用程序并重试。 错误: " + ide.Message, "提示");
                    return;
                }
                catch (InvalidOperationException ioe)
                {
                    Asset.Controls.DialogHelper.ShowOK("无法更新此应用程序。它可能不是一个ClickOnce应用程序。 错误: " + ioe.Message, "提示");
                    return;
                }
                // info is set here only when CheckForDetailedUpdate succeeded, because every catch
                // above returns.
                if (info.UpdateAvailable)
                {
                    Boolean doUpdate = true;

                    // An optional update asks the user first; a required one only informs the user
                    // and then always installs.
                    if (!info.IsUpdateRequired)
                    {
                        if (!Asset.Controls.DialogHelper.ShowQuestion("更新可用。您现在要更新应用程序吗？", "更新", false))
                        {
                            doUpdate = false;
                        }
                    }
                    else
                    {
                        Asset.Controls.DialogHelper.ShowOK("此应用程序已检测到您当前的强制更新版本到版本 " + info.MinimumRequiredVersion?.ToString()
                                                                             + "。应用程序将安装更新和重新启动。", "更新");
                    }

                    if (doUpdate)
                    {
                        try
                        {
                            // After a successful update the user is told, and the application
                            // restarts.
                            deployment.Update();
                            Asset.Controls.DialogHelper.ShowOK("该应用程序已升级，现在将重新启动。", "提示");
                            System.Windows.Forms.Application.Restart();
                        }
                        catch (DeploymentDownloadException dde)
                        {
                            Asset.Controls.DialogHelper.ShowOK("无法安装应用程序的最新版本。\n\n请检查您的网络连接，或稍后再试。错误: " + dde, "提示");
                        }
                    }
                }

            }
            else
            {
                try
                {
                    System.Diagnostics.Process process = System.Diagnostics.Process.Start(new ProcessStartInfo()
                    {
                        FileName = @"./Update/YYUpdate.exe",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    });

                    process?.WaitForExit();
                }
                catch (Exception ex)
                {
                    Asset.Controls.DialogHelper.ShowOK("无法更新！\n" + ex.ToString(), "提示");
                }

            }

        }

        /// <summary>
        /// Packs the form values into LoginInfoParameters, shows the busy indicator and starts the
        /// worker. RunWorkerAsync throws while the worker is still busy, and OnLoginCommand catches
        /// and logs that.
        /// </summary>
        private void BeginLoginWork(string usercode, string pwd, string pwdDefault, bool rememberUserCode, bool rememberPassword)
        {
            LoginInfoParameters loginParam = new LoginInfoParameters()
            {
                UserCode = usercode,
                Password = pwd,
                DefaultPassword = pwdDefault,
                rememberUserCode = rememberUserCode,
                rememberPassword = rememberPassword
            };
            ProgressBusy.Visibility = Visibility.Visible;
            loginWorker.RunWorkerAsync(loginParam);
        }

        /// <summary>
        /// pwdDefault is used only on restart launches; ordinary calls pass nothing and it stays an
        /// empty string.
        /// </summary>
        public void OnLoginCommand(string pwdDefault = "")
        {
            try
            {
                isyyuap = IsZalvoliaHelper.IsYB();
                var netfile = "NetConfig.txt";
                // The address map is reloaded from NetConfig.txt before every attempt, because
                // DoWork, GetCorp and DoLoginRequest look up their URLs in NetAddr. Failures here
                // are only logged and the login still goes ahead.
                AppConfigHelper.GetInstance().NetAddr = NetConfigHelper.GetMapFile(netfile);
                UpdateKPDll.UpdateDll();
            }
            catch (Exception e)
            {
                logger.Error($"更新dll异常: {e.Message}{Environment.NewLine}" +
                      $"StackTrace: {e.StackTrace}{Environment.NewLine}" +
                      $"InnerException: {e.InnerException?.ToString()}");
            }
            // After a successful login, calling this again still refreshes the configuration above
            // but starts no new login.
            if (bLogin)
                return;
            try
            {
                String usercode = this.UserName;
                String pwd = this.PasswordVal;
                // The checkbox values are read on the UI thread, because the worker must not touch
                // controls.
                Boolean rememberUserCode = Rememberusername.IsChecked.Value;
                Boolean rememberPassword = RememberPassword.IsChecked.Value;
                //请求服务器端公钥
                BeginLoginWork(usercode, pwd, pwdDefault, rememberUserCode, rememberPassword);
            }
            catch (Exception e)
            {
                var err = $"Message: {e.Message}{Environment.NewLine}" +
                    $"StackTrace: {e.StackTrace}{Environment.NewLine}" +
                    $"InnerException: {e.InnerException?.ToString()}";
                logger.Error(err);
            }
        }

        /// <summary>
        /// Parses the hex modulus and exponent into BouncyCastle BigIntegers; for example, the
        /// exponent string "10001" gives 65537.
        /// </summary>
        private RsaKeyParameters MakeKey(String modulusHexString, String exponentHexString, bool isPrivateKey)
        {

            BigInteger modulus = new BigInteger(modulusHexString, 16);
            BigInteger exponent = new BigInteger(exponentHexString, 16);

            return new RsaKeyParameters(isPrivateKey, modulus, exponent);
        }

        /// <summary>
        /// 设置网络IP
        /// </summary>
        public void OnSetCommand()
        {
            // Shows the network settings view in the same "Continer" dialog host used for updates
            // and company selection.
            Asset.DialogHost.ShowHost(new NetworkSettingView(), "Continer");
        }

        /// <summary>
        /// Shows this window again when the settings window closes.
        /// </summary>
        private void Setting_Closed(object sender, EventArgs e)
        {
            Show();
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public void OnClosedCommand()
        {
        }

        private void passwordBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            passwordBox1.SelectAll();
        }
        /// <summary>
        /// Posts one fixed printer configuration as indented JSON with a sign header, allowing the
        /// value 2 that NetHelper.Request takes.
        /// </summary>
        private void SavePrint()
        {
            PrinterSetting printerSetting = new PrinterSetting()
            {
                Name = "DASCOM DS-610",
                Desc = "DASCOM DS-610",
                Left = -20,
                Top = -50,
                Version = "1.1.1",
                Enable = "Y"
            };
            var content = Newtonsoft.Json.JsonConvert.SerializeObject(printerSetting, Newtonsoft.Json.Formatting.Indented);
            var request = new RestRequest("invoiceclient-web/privateApi/print-config/save", Method.POST);
            request.AddHeader("sign", SignUtils.Sign());
            request.AddParameter("application/json", content, ParameterType.RequestBody);
            NetHelper.Request<NetReturnStruct>(request, out var response, 2);
        }

        /// <summary>
        /// Handler for the logon event raised after a successful login. It loads the printer
        /// configurations into AppConfigHelper and always returns true, even when loading fails.
        /// </summary>
        private bool onLogon()
        {
            try
            {
                RestRequest request = new RestRequest("invoiceclient-web/privateApi/print-configs", Method.GET);
                request.AddHeader("sign", SignUtils.Sign());
                NetHelper.Request<List<PrinterSetting>>(request, out var printerSettings, 2);
                // A null reply becomes an empty list, so PrinterSettings is never left null by
                // this method.
                if (printerSettings == null) printerSettings = new List<PrinterSetting>();
                AppConfigHelper.GetInstance().PrinterSettings = printerSettings;
            }
            catch (Exception e)
            {
                logger.Error($"Message: {e.Message}{Environment.NewLine}" +
                     $"StackTrace: {e.StackTrace}{Environment.NewLine}" +
                     $"InnerException: {e.InnerException?.ToString()}");
            }

            return true;
        }

        private void UserNamebox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void UserNamebox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void passwordBox1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            passwordBox1.SelectAll();
        }

        private void passwordBox1_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // Calls PasswordBox's non-public Select method by reflection with start equal to the
            // password length and length 0. This places the caret at the end instead of selecting
            // the text.
            passwordBox1.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox1, new object[] { PasswordVal.Length, 0 });
        }

        /// <summary>
        /// Fills PasswordVal with the selected saved account's password, decrypted when possible;
        /// TryDecrypt returns the stored value unchanged when it cannot decrypt it.
        /// </summary>
        private void AccountCombox_SelectedChangeEvent(object sender, SelectionChangedEventArgs e)
        {
            var account = sender as AccountInfo;
            PasswordVal = TextUtil.TryDecrypt(account.Password);
        }
    }
}
