/*
 * Drives the login window: it checks input, resolves the server, RSA-encrypts the password, logs
 * in, picks a company, validates the token and checks the tax device certificate password, all
 * inside a BackgroundWorker. When the worker succeeds, the completion handler fetches the billing
 * stations and the broker address, saves the account and opens either the first-run flow chart or
 * the home window. The static helpers (DoLoginRequest, GetCorList, SwitchCorp, Tokenvalidate)
 * depend on the static domainUrl and loginhelper, which LoginWorker_DoWork assigns first. Shared
 * state lives in the AppConfigHelper singleton (token, corp selection, stations, addresses) and in
 * the JSON config files userinfo.json and AccountInfo.json.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Input;
using peldavik.windows.dzfp.Asset;
using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Views.Hooks;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Common.Logs;
using peldavik.windows.dzfp.Common.Text;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
	/// <summary>
	/// View model for the login view; the constructor loads the saved accounts and startup
	/// settings, and the commands start the shared loginWorker.
	/// </summary>
	public class LoginViewModel : ViewModelBase
	{
		/// <summary>
		/// 记住密码
		/// </summary>
		public bool isHashedPassword = false;

		/// <summary>
		/// Seeds e.Result at the start of LoginWorker_DoWork; nothing in this class assigns it
		/// anything but false.
		/// </summary>
		bool bLogin = false;

		/// <summary>
		/// 流程图
		/// </summary>
		FlowChartView _FlowChartView;

		/// <summary>
		/// 主窗口
		/// </summary>
		HomeView _HomeView;

		/// <summary>
		/// Static, so the value, like loginhelper and domainUrl below, is shared by every
		/// LoginViewModel instance; InitConfig sets it on each login attempt.
		/// </summary>
		static bool isyyuap;
		static bool isdiwork;
		static bool isNewyy;
		/// <summary>
		/// Chosen from the server address in LoginWorker_DoWork; the static request helpers read
		/// its URL properties, so they need a login attempt to have run first.
		/// </summary>
		static AbstractLogin loginhelper;
		/// <summary>
		/// Server root for this login attempt, taken from InitServerAddressHelper in
		/// LoginWorker_DoWork and used to build the login, company-list and switch-company URLs.
		/// </summary>
		static string domainUrl;
		/// <summary>
		/// 用户列表储存
		/// </summary>
		List<AccountInfo> UserAccounts;

		/// <summary>
		/// The login window, taken from the command parameter; it is closed after a successful
		/// login before the next window is shown.
		/// </summary>
		Window window;

		/// <summary>
		/// Bound copy of UserAccounts used to fill the account picker; it is filled only once, at
		/// construction.
		/// </summary>
		public ObservableCollection<AccountInfo> AccountInfos { get; set; } = new ObservableCollection<AccountInfo>();

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Runs LoginWorker_DoWork off the UI thread; RunWorkerCompleted hands the outcome back to
		/// LoginWorker_RunWorkerCompleted.
		/// </summary>
		private readonly BackgroundWorker loginWorker = new BackgroundWorker();

		private bool _LoginEnable = true;
		/// <summary>
		/// Hooks notified of lifecycle events; the constructor adds a SharedContextHook, and
		/// GetAllBillingstations passes the raw station response to OnFetchBillStations.
		/// </summary>
		public CompositeHooks compositeHooks = new CompositeHooks();

		#region properties
		/// <summary>
		/// Each bindable property below stores its value and raises PropertyChanged so the view
		/// updates; CaPassword is checked against the tax device in CheckPwd and then saved with
		/// the card settings.
		/// </summary>
		private string _CaPassword;
		public string CaPassword
		{
			get => _CaPassword;
			set
			{
				_CaPassword = value;
				RaisePropertyChanged(nameof(CaPassword));
			}
		}

		private string _Password;
		public string UserPassword
		{
			get => _Password;
			set
			{
				_Password = value;
				RaisePropertyChanged(nameof(UserPassword));
			}
		}

		private string _ErrorMsg;
		public string ErrorMsg
		{
			get => _ErrorMsg;
			set
			{
				_ErrorMsg = value;
				RaisePropertyChanged(nameof(ErrorMsg));
			}
		}

		private string _Version;
		public string Version
		{
			get => _Version;
			set
			{
				_Version = value;
				RaisePropertyChanged(nameof(Version));
			}
		}

		private bool _IsLoading;
		public bool IsLoading
		{
			get => _IsLoading;
			set
			{
				_IsLoading = value;
				RaisePropertyChanged(nameof(IsLoading));
			}
		}

		public bool LoginEnable
		{
			get => _LoginEnable;
			set
			{
				_LoginEnable = value;
				RaisePropertyChanged(nameof(LoginEnable));
			}
		}

		private string _UserName;
		public string UserName
		{
			get => _UserName;
			set
			{
				_UserName = value;
				RaisePropertyChanged(nameof(UserName));
			}
		}

		private bool _IsRemPassword;
		public bool IsRemPassword
		{
			get => _IsRemPassword;
			set
			{
				_IsRemPassword = value;
				RaisePropertyChanged(nameof(IsRemPassword));
			}
		}
		#endregion

		#region commands
		public ICommand LoginCommand
		{
			get
			{
				// The command parameter must be the login window so it can be closed later; false
				// is MVVM Light's keepTargetAlive argument, so the command holds the lambda
				// weakly.
				return new RelayCommand<object>((sender) =>{window = sender as Window; IsLoading = true; loginWorker.RunWorkerAsync();}, false);
			}
		}

		public ICommand ClearPasswordCommand
		{
			get
			{
				return new RelayCommand<object>((sender) =>
				{
					UserPassword = "";
				}, false);
			}
		}

		public ICommand ClearCaPasswordCommand
		{
			get
			{
				return new RelayCommand<object>((sender) =>
				{
					CaPassword = "";
				}, false);
			}
		}

		public ICommand ChangeUserCommand
		{
			get
			{
				return new RelayCommand<object>((sender) =>
				{

				}, false);
			}
		}

		/// <summary>
		/// Runs when the view renders: it checks for an update and, if automatic login is enabled,
		/// starts the worker without a click.
		/// </summary>
		public ICommand RenderCommand
		{
			get
			{
				return new RelayCommand<object>((sender) => {
					window = sender as Window;
					Settings settings = AppConfigHelper.GetInstance().GetSettings();
					// Relative path, so it is resolved against the process working directory;
					// without this file the update check is skipped.
					string filePath = "./Update/Setting.ini";
					if (File.Exists(@filePath))
					{
						string realversion = TextUtil.getIniString("Setting", "Version", "", filePath);
						string realDownload = TextUtil.getIniString("Setting", "UpdateHost", "", filePath);
						logger.Info("获取到版本为" + realversion);
						logger.Info("获取到下载链接为" + realDownload);
						UpdateResponseInfo updateResponse = new UpdateResponseInfo();
						bool needUpdate = PrivateApi.RequestUpdate(realversion, realDownload, updateResponse);

						// Automatic login waits when an update is pending, so the update dialog is
						// not competing with a login in progress.
						if (settings.LoginOnAppStart && !needUpdate)
						{
							IsLoading = true;
							loginWorker.RunWorkerAsync();
						}
						if (needUpdate)
						{
							// The dialog is marshalled onto the UI dispatcher so it is created on
							// the thread that owns the view.
							Application.Current.Dispatcher.Invoke(
								new System.Action(
									delegate
									{
										DialogHost.ShowHost(new UpdateDialog(updateResponse), "Root");
									}
								)
							);
						}

                    }
					else
					{
						if (settings.LoginOnAppStart)
						{
							IsLoading = true;
							loginWorker.RunWorkerAsync();
						}
					}
				}, false);
			}
		}

		public ICommand SettingCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					DialogHost.ShowHost(new NetworkSettingView(), "Root"); 
				}
				);
			}
		}
		#endregion

		/// <summary>
		/// Order matters: the hook and saved account state are set up before the worker handlers
		/// are attached. Any exception is logged and swallowed, so a failure leaves the view model
		/// partly initialised instead of stopping the view.
		/// </summary>
		public LoginViewModel()
		{
			try
			{
				compositeHooks.Append(new SharedContextHook());
				InitlizeAccount();
				InitlizeSetting();
				loginWorker.DoWork += LoginWorker_DoWork;
				loginWorker.RunWorkerCompleted += LoginWorker_RunWorkerCompleted;
			}
			catch(Exception ex) 
            {
				logger.Error("登录初始化错误"+ex.Message+"堆栈为"+ex.StackTrace); 
            }
		}

		/// <summary>
		/// Runs within each login attempt: it records whether the YB variant is active and loads
		/// the named-endpoint map from NetConfig.txt into NetAddr, which LoginWorker_DoWork then
		/// reads for the "loginPubkey" URL.
		/// </summary>
		void InitConfig()
		{ 
			//如果用户使用的是友帐本版本，则修改请求路径
			 isyyuap = IsZalvoliaHelper.IsYB();

			string netConfigFile = "NetConfig.txt";
			
			AppConfigHelper.GetInstance().NetAddr = NetConfigHelper.GetMapFile(netConfigFile);
        }
		/// <summary>
		/// Runs when the worker ends and turns its outcome into UI state. Login-related exceptions
		/// map to their message text, and anything else is logged and replaced by a generic retry
		/// message. e.Error is checked first and the method returns there, because reading e.Result
		/// after a failed DoWork throws.
		/// </summary>
		void LoginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			LoginEnable = true;

			if (e.Error != null)
			{
				IsLoading = false;
				if (e.Error is LoginInfoValidationException domainValidationError)
				{
					ErrorMsg = domainValidationError.ExceptionMsg;
				}
				else if (e.Error is LoginFailedException loginFailedException)
				{
					ErrorMsg = loginFailedException.ExceptionMsg;
				}
				else if (e.Error is LoginAuthNameException loginAuthname)
				{
					// A LoginAuthNameException shows the real-name authentication flow again
					// before its message is displayed.
					AuthNameModule();
					ErrorMsg = loginAuthname.ExceptionMsg;
				}
				else
				{
					var exception = e.Error;
					logger.Error(string.Format("LoginWorker_RunWorkerCompleted err:{0},stacktrace:{1},inner:{2}", exception.Message, exception.StackTrace, exception.InnerException));
					ErrorMsg = "发生了错误，请重试";
				}
				return;
			}


			try
			{
				// The station list and broker address are fetched only after DoWork succeeds; a
				// failure here shows the exception text and stops before any window opens.
				GetAllBillingstations();
			}
			catch (Exception exception)
			{
				logger.Error(string.Format("GetAllBillingstations ex:{0},{1},{2}", exception.Message, exception.StackTrace, exception.InnerException));
				ErrorMsg = exception.Message;
				IsLoading = false;
				return;
			}

			// True only when DoWork reached its final line, meaning every login, token and
			// certificate-password check passed.
			if ((bool)e.Result)
			{
				//关闭登录窗口
				SaveUserAccount();
				if (!ConfigFileHelper.ExistConfig())
				{
					// 标记第一次运行客户端
					AppConfigHelper.FirstInitlize = true;
					// No saved config means this is the first run: the flag is set and the setup
					// flow chart opens instead of the home window.
					_FlowChartView = new FlowChartView();
					window.Close();
					_FlowChartView.ShowDialog();
				}
				else
				{
					_HomeView = new HomeView();
					window.Close();
					_HomeView.ShowDialog();
				}
			}
			IsLoading = false;
		}
		/// <summary>
		/// 获取开票点列表、税盘服务器协议
		/// </summary>
		public void GetAllBillingstations()
		{
			//如果用户使用的是友帐本版本，则修改请求路径
			bool isyyuap = IsZalvoliaHelper.IsYB();
			string url;
			if (isyyuap)
			{
					url = AppConfigHelper.GetInstance().GetBaseUrl() + "/invoiceclient-web/clientapp/zalvolia/encconfiginfo?token=" + AppConfigHelper.GetInstance().Token;
			}
			else
			{
					url = AppConfigHelper.GetInstance().GetBaseUrl() + "/invoiceclient-web/clientapp/encconfiginfo?token=" + AppConfigHelper.GetInstance().Token;
			}

			// Client fingerprint joined with '#' in the order MAC, IP, machine name, published
			// version, OS name, OS version, then URL-encoded so the separators and spaces survive
			// as one query value.
			string versionInfo = ProgramHelper.GetMacAddress() + "#" + ProgramHelper.GetIpAddress() + "#" + Environment.MachineName + "#" + ProgramHelper.GetPublishedVersion()?.ToString() + "#" + ProgramHelper.GetOsName() + "#" + Environment.OSVersion?.ToString();
			url = url + "&version-info=" + HttpUtility.UrlEncode(versionInfo);
			
			// POST with an empty body; all inputs travel in the query string.
			var resp = NetHelper.HttpWebRequestByPost<JObject>(url,"");

			var billingstations = new List<Billingstation>();
			if (!string.IsNullOrEmpty(resp?.Code) && resp.Code.Equals("0000"))
			{
				// Read in both branches because Url, Corpid and Protocol are always taken from
				// this shape, even when the stations come from the YB shape.
				var billingstationResult = resp.Datas.ToObject<BillingstationResult>();
				//友YB_diwork接口应该走diwork接口，要适配两套接口的返回值
				if (isyyuap)
				{
					// The YB response groups stations by tax body, so they are flattened into one
					// list here.
					BillingstationResultDiowrk billingstationResultDiowrk = resp.Datas.ToObject<BillingstationResultDiowrk>();

					if (billingstationResultDiowrk.TaxBodies == null) {
						throw new Exception("纳税主体列表为空");
					}

					foreach (var taxBody in billingstationResultDiowrk.TaxBodies)
					{
						if (taxBody.Billingstations != null && taxBody.Billingstations.Count > 0)
						{
							billingstations.AddRange(taxBody.Billingstations);
						}
						if (taxBody != null && taxBody.TaxMechs != null && taxBody.TaxMechs.Count > 0)
						{
							foreach (var taxmech in taxBody.TaxMechs)
							{
								// At most one authentication-only virtual station is added per tax
								// body, built from the first taxmech that has a tax number and
								// Authentication "1" (case-insensitive). For example, a body with
								// two stations and one such taxmech adds three entries.
								if (taxmech != null && !string.IsNullOrEmpty(taxmech.Nsrsbh) && !string.IsNullOrEmpty(taxmech.Authentication) && taxmech.Authentication.Equals("1", StringComparison.OrdinalIgnoreCase))
								{
									//仅做认证
									billingstations.Add(new Billingstation
									{
										Name = taxmech.Nsrsbh,
										Stationcode = "仅用于认证",
										IsInvoice = "N",
										IsVatCheck = "Y",
										Nsrsbh = taxmech.Nsrsbh,
										Taxmeches = new List<Taxmech>() { taxmech },
										IsVirtulBillstation = true
									});
									break;
								}
							}
						}
					}
					if (billingstations.Count > 0)
					{
						// Every station without a tax device is dropped, including real stations
						// that came with an empty Taxmeches list; virtual stations always keep
						// their one taxmech.
						billingstations.RemoveAll(p => p.Taxmeches == null || p.Taxmeches.Count == 0);
					}

				}
				else
				{
					billingstations = billingstationResult.Billingstations;
				}

				// An empty result is treated as a configuration error and raised to the caller as
				// an exception.
				if (billingstations == null || billingstations.Count < 1)
					throw new Exception("未获取到开票点列表，请在税务云中检查组织配置");

				// The broker address arrives Base64-encoded and DES-CBC encrypted with PKCS7
				// padding; it is decrypted into memory and decoded with the system default
				// encoding into MqUri.
				using (var desProvider = new DESCryptoServiceProvider())
				{
					desProvider.Key = Encoding.UTF8.GetBytes("<DESKEY>");
					desProvider.IV = Encoding.UTF8.GetBytes("<DES_IV>");
					desProvider.Mode = CipherMode.CBC;
					desProvider.Padding = PaddingMode.PKCS7;
					using (MemoryStream ms = new MemoryStream())
					{
						using (CryptoStream cs = new CryptoStream(ms, desProvider.CreateDecryptor(), CryptoStreamMode.Write))
						{
							var encdata = Convert.FromBase64String(billingstationResult.Url);
							cs.Write(encdata, 0, encdata.Length);
							// FlushFinalBlock processes the last block and strips the padding;
							// ms.ToArray would miss the tail without it.
							cs.FlushFinalBlock();
							AppConfigHelper.GetInstance().MqUri =  Encoding.Default.GetString(ms.ToArray());
						}
					}

				}
				AppConfigHelper.GetInstance().Corpid = billingstationResult.Corpid;
				// Hooks get the whole raw Datas object, not only the parsed stations.
				compositeHooks.OnFetchBillStations(new LifeCycleArgs { Context = resp.Datas });
				LogContext.Instance.Holder.CorpId = billingstationResult.Corpid;
				string holder = string.Format("开票点数量-{0}", billingstations.Count);
				// 写入日志文件的持有者
				LogContext.Instance.Holder.CorpDescription = holder;
				AppConfigHelper.GetInstance().Billingstations = billingstations;
				AppConfigHelper.GetInstance().Protocol = billingstationResult.Protocol;
				return;
			}

			// Any non-success response, or no response at all, ends here; a missing message
			// becomes an empty string.
			throw new Exception(resp?.Msg??"");


		}

		/// <summary>
		/// 储存登录过的用户
		/// </summary>
		public void SaveUserAccount()
		{
			AccountInfo account = new AccountInfo();
			var userinfo = ConfigFileHelper.ReadConfig<UserInfo>("userinfo.json");
			account.UserName = userinfo.Usercode;
			account.Password = userinfo.Password;

			if (UserAccounts == null)
			{
				UserAccounts = new List<AccountInfo>();
			}

			if (!UserAccounts.Any(x => x.UserName == account.UserName))
			{
				UserAccounts.Add(account);
			}
			ConfigFileHelper.SaveConfig<List<AccountInfo>>("AccountInfo.json", UserAccounts);

		}

		/// <summary>
		/// Parses the server's modulus and exponent as hexadecimal text into BouncyCastle RSA key
		/// parameters.
		/// </summary>
		private RsaKeyParameters MakeKey(string modulusHexString, string exponentHexString, bool isPrivateKey)
		{
			var modulus = new BigInteger(modulusHexString, 16);
			var exponent = new BigInteger(exponentHexString, 16);
			return new RsaKeyParameters(isPrivateKey, modulus, exponent);
		}

		/// <summary>
		/// Encrypts the UTF-8 password with the bare RsaEngine, as one block, so it has to fit
		/// inside the modulus. The result is lowercase hex without separators, so bytes 0x0A 0xFF
		/// become "0aff".
		/// </summary>
		private string EncryptBeforeLogin(string modulus, string exponent, string pwd)
		{

			var publicKey = MakeKey(modulus, exponent,false);
			var engine = new RsaEngine();
			engine.Init(true, publicKey);
			var data = Encoding.UTF8.GetBytes(pwd);
			data = engine.ProcessBlock(data, 0, data.Length);
			return BitConverter.ToString(data).Replace("-", "").ToLower();
		}


		/**
		 * 登录
		 * 
		 */
		static CommonResponse<LoginResult> DoLoginRequest(LoginMsg loginMsg)
		{
			var body = JsonConvert.SerializeObject(loginMsg);
			var url = Path.Combine(domainUrl, loginhelper.SelectCorpurl).Replace("\\", "/");
			return NetHelper.HttpWebRequestByPost<LoginResult>(url, body);
		}

		/// <summary>
		/// 实名认证接入
		/// </summary>
		public bool AuthNameModule()
		{
			if (NetHelper.ShowNameAuth())
			{
				string filename = NameAuthenticationViewModel.filename;
				var file = ConfigFileHelper.FileName(ConfigFileHelper.ConfigFolder(), filename);
				if (File.Exists(file) && ConfigFileHelper.ReadConfig<bool>(filename))
				{
					// 判断配置文件是否开启不再提醒实名认证
					logger.Info("配置文件为不再提醒");
					return true;
				}
				else
				{
					Application.Current.Dispatcher.Invoke(
						new System.Action(
							delegate
							{
								var namedialog = new NameAuthenticationView();
								namedialog.ShowDialog();
							}
						)
					);
					return ((NameAuthenticationViewModel)ServiceLocator.Current.GetInstance(typeof(NameAuthenticationViewModel))).IsConfirm;
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Background login sequence; any exception ends it, and LoginWorker_RunWorkerCompleted
		/// shows the message. The steps must run in order: the server address and NetConfig map
		/// come before the public-key URL is built, loginhelper is set before BeginLogin, and
		/// company selection finishes before the token is validated.
		/// </summary>
		void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = bLogin;
			// Login stays disabled until RunWorkerCompleted turns it back on, whether the attempt
			// succeeds or fails.
			LoginEnable = false;

			var pwd = UserPassword;

			if (string.IsNullOrEmpty(UserName))
			{
				throw new LoginInfoValidationException("提示", "请输入用户名");
			}
			if (string.IsNullOrEmpty(pwd))
			{
				throw new LoginInfoValidationException("提示", "密码不能为空");
			}
			domainUrl = InitServerAddressHelper.GetServerDddr();
			AppConfigHelper.GetInstance().RealDomainUrl = domainUrl;
			AppConfigHelper.GetInstance().SocketAddress = AppConfigHelper.GetServerAddr(domainUrl);
			InitConfig();

			UserInfo userinfo = new UserInfo();
			userinfo.Usercode = UserName;
			userinfo.RememberPassword = IsRemPassword;
			// The user info is saved before any network call, so the user name and the remember
			// choice persist even when the login then fails; the password is stored encrypted, or
			// not stored.
			userinfo.Password = IsRemPassword ? TextUtil.EncryptText(pwd) : null;
			ConfigFileHelper.SaveConfig<UserInfo>("userinfo.json", userinfo);
			// Process-wide setting: from here on, every HTTPS request made through
			// ServicePointManager accepts a server certificate only when there are no SSL policy
			// errors.
			System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback((sender1, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
			var baseQueryUrl = domainUrl + "/" + AppConfigHelper.GetInstance().NetAddr["loginPubkey"].Url;
			var pubkeyResponse = NetHelper.HttpWebRequestByGet<PubKeyParam>(baseQueryUrl);
			// A null response and a non-"0000" code are both reported as a login failure carrying
			// the server message, if there is one.
			if (pubkeyResponse == null || !pubkeyResponse.Code.Equals("0000"))
			{
				throw new LoginFailedException("登录错误",pubkeyResponse?.Msg);
			}

			#region 审核人进行实名认证
			//实名认证逻辑
			if (!AuthNameModule())
			{
				// 返回了不可以登录的消息
				throw new LoginFailedException("登录错误","");
			}
			#endregion

			// The public key comes from the server on every attempt, so the password is encrypted
			// with the key current at that moment.
			var modulus = pubkeyResponse.Datas.Modules;
			var exponent = pubkeyResponse.Datas.Exponent;

			// IsHashed "N" marks the password as RSA-encrypted plain text.
			LoginMsg loginMsg = new LoginMsg()
			{
				Srcapp = "client_app",
				Account = UserName,
				Usertype = LoginUserType.PersonandCompany,
				Password = EncryptBeforeLogin(modulus, exponent, pwd),
				IsHashed = "N"
			};
			loginhelper = AbstractLogin.GetLoginHelper(domainUrl);
			var loginresult = loginhelper.BeginLogin(loginMsg);
			// For multi-company accounts, the company picker is shown and the stored selection is
			// read back. No selection fails the login, and a selection switches the session to
			// that company.
			if (loginresult.BMultiCorps)
			{
				var corplist = loginhelper.GetCorList(AppConfigHelper.GetInstance().Token);

				Application.Current.Dispatcher.Invoke(
					new System.Action(
						delegate
						{
							SelectCorp selectCorp = new SelectCorp(corplist);
							DialogHost.ShowHost(selectCorp, "Root");
						}
					)
				);

				var corpinfo = AppConfigHelper.GetInstance().Corpinfo;
				if (corpinfo == null)
				{
					throw new LoginFailedException("登录错误","请手动选择公司");
				}

				loginhelper.SwitchCorp(corpinfo.CordID);

			}
			loginhelper.Tokenvalidate(AppConfigHelper.GetInstance().Token);

			// The certificate-password check comes last, after the token is valid; e.Result
			// becomes true only if it passes.
			CheckPwd();
			e.Result = true;
		}

		/// <summary>
		/// Sends the login request and turns failure codes into exceptions: "9010" shows the
		/// remaining-attempts dialog but still returns the data, while "9011" shows it with zero
		/// and refuses the login. On success the token is stored in AppConfigHelper. res holds what
		/// the Done callback assigned by the time Start returns and stays null if that callback has
		/// not run.
		/// </summary>
		public static LoginResult BeginLogin(LoginMsg loginMsg)
		{

			Func<LoginResult> func = () =>
			{
				var loginresponse = DoLoginRequest(loginMsg);
				if (loginresponse == null)
				{
					throw new LoginFailedException("提示", "登录失败");
				}
				if (!loginresponse.Code.Equals("0000"))
				{
					// 显示剩余次数
					if (loginresponse.Code.Equals("4001"))
					{
						throw new LoginFailedException("提示", loginresponse.Msg);
					}
					else if (loginresponse.Code.Equals("4002"))
					{
						throw new LoginFailedException("提示", loginresponse.Msg);
					}
					else if (loginresponse.Code.Equals("9010"))
					{
						// RemainTimes is read from Datas only for this code, to tell the user how
						// many attempts are left.
						int remain = loginresponse.Datas.RemainTimes;
						Application.Current.Dispatcher.Invoke(
							new System.Action(
								delegate
								{
									var remainTimesView = new RemainTimesView(remain);
									remainTimesView.ShowDialog();
								}
							)
						);
					}
					else if (loginresponse.Code.Equals("9011"))
					{
						int remain = 0;
						Application.Current.Dispatcher.Invoke(
							new System.Action(
								delegate
								{
									var remainTimesView = new RemainTimesView(remain);
									remainTimesView.ShowDialog();
								}
							)
						);
						throw new LoginFailedException("提示", "用户未实名认证，禁止登录！");
					}
					else
					{
						throw new LoginFailedException("提示", loginresponse.Msg);
					}
				}
				return loginresponse.Datas;
			};

			var loginTask = new LoginTaskSchedule();
			loginTask.Append(func);
			LoginResult res = null;

			loginTask.Done((LoginResult loginresult) =>
			{
				// A success code with an empty token is still treated as a failed login.
				if (string.IsNullOrEmpty(loginresult.Token))
				{
					throw new LoginFailedException("提示", "登录错误，请尝试重新输入账号和密码。");
				}

				AppConfigHelper.GetInstance().Token = loginresult.Token;
				res = loginresult;
			});
			loginTask.Start();
			return res;
		}

		/// <summary>
		/// Fetches the company list for the token through loginhelper's URL; a failed call or an
		/// empty list throws LoginFailedException, so the caller always gets at least one company.
		/// </summary>
		public static List<CorpInfo> GetCorList(string token)
		{
			var url = Path.Combine(domainUrl, loginhelper.GetCorpListUrl).Replace("\\", "/")+ "?token=" + token;
			var resp = NetHelper.HttpWebRequestByGet<List<CorpInfo>>(url);
			if (resp == null || !resp.Code.Equals("0000"))
			{
				throw new LoginFailedException("登录错误", resp?.Msg);
			}
			List<CorpInfo> corplist = resp.Datas;
			if (corplist == null || corplist.Count < 1)
			{
				logger.Info("获取租户列表为空：" + JsonConvert.SerializeObject(corplist));
				throw new LoginFailedException("登陆异常", "未获取到公司列表");
			}
			return corplist;
		}

		/// <summary>
		/// Switches the session to the given company. After success, Corpinfo is cleared, so a
		/// later multi-company login reads null unless a new selection is stored.
		/// </summary>
		public static SwitchCorpResult SwitchCorp(string corpid)
		{

			var url = Path.Combine(domainUrl, loginhelper.SwithcCorpUrl).Replace("\\", "/") + "?token=" + AppConfigHelper.GetInstance().Token;
			var reqBody = new SwitchcorpMsg(corpid);
			var resp = NetHelper.HttpWebRequestByPost<SwitchCorpResult>(url, JsonConvert.SerializeObject(reqBody));

			if (resp == null || !resp.Code.Equals("0000"))
			{
				throw new LoginFailedException("登录错误", resp?.Msg);
			}
			AppConfigHelper.GetInstance().Corpinfo = null;
			return resp.Datas;
		}


		/// <summary>
		/// Checks the current token with the server; it uses RealDomainUrl, which
		/// LoginWorker_DoWork set to the same value as domainUrl.
		/// </summary>
		public static void Tokenvalidate(string token)
		{
			//验证token信息
			var tokenValidateUrl = Path.Combine(AppConfigHelper.GetInstance().RealDomainUrl, loginhelper.TokenvalidateUrl).Replace("\\", "/");
			var requestBody = new TokenValidateMsg(token);
			var verifyResponse = NetHelper.HttpWebRequestByPost<string>(tokenValidateUrl, JsonConvert.SerializeObject(requestBody));
			if (verifyResponse == null || !verifyResponse.Code.Equals("0000"))
			{
				throw new LoginFailedException("登录错误", verifyResponse?.Msg);
			}
		}

		/// <summary>
		/// Validates the tax number, then the certificate password, against the tax device. On
		/// failure it sets ErrorMsg and throws LoginInfoValidationException; on success it saves
		/// the CA password into the card password settings file.
		/// </summary>
		void CheckPwd()
		{
			AppConfigHelper appConfigHelper = AppConfigHelper.GetInstance();
			var skpkl = appConfigHelper.TaxcardPwd.TaxPWD;

			// A non-empty result is the reason the check failed; an empty or null result means it
			// passed.
			string nsrResult = CheckNsrsbh.NewCheckNsrsbh(appConfigHelper.TaxcardPwd.TaxPWD);
			if (!string.IsNullOrEmpty(nsrResult))
			{
				ErrorMsg = "税号校验失败，原因：" + nsrResult;
				throw new LoginInfoValidationException("税号校验失败，原因：", nsrResult);
			}


			#region 校验税盘口令
			var capwd = CaPassword;
			// The stored tax-card password and the entered certificate password go to the device,
			// and checkresult holds the user-facing reason when the check fails.
			var checkPwsuccess = CheckCAPassword(skpkl, capwd, out var checkresult);
			if (!checkPwsuccess)
			{
				logger.Info("校验出错：" + checkresult);
				ErrorMsg = checkresult;
				IsLoading = false;
				throw new LoginInfoValidationException("口令错误", checkresult);

			}
			#endregion
			appConfigHelper.TaxcardPwd.CaPassword = CaPassword;
			ConfigFileHelper.SaveConfig<TaxcardPWDSetting>(AbstractTaxDevice.GetTaxDevice().TaxCardSettingId, AppConfigHelper.CardPasswordSetting, appConfigHelper.TaxcardPwd);
		}

		/// <summary>
		/// Maps the device's CheckPassword result to success or a message. The device's own inner
		/// text is used when present, and a fixed message otherwise; unknown result values are
		/// treated like Error_unknown.
		/// </summary>
		bool CheckCAPassword(string skpkl, string capwd, out string errMsg)
		{
			var abstractTaxDevice = AbstractTaxDevice.GetTaxDevice();
			var result = abstractTaxDevice.CheckCertPwd(capwd, skpkl
				, out var inner);
			switch (result)
			{
				case CheckPassword.Null:
					errMsg = "证书口令不能为空";
					return false;
				case CheckPassword.Passwrod_error:
					errMsg = string.IsNullOrEmpty(inner) ? "证书口令错误" : inner;
					return false;
				case CheckPassword.Error_unknown:
					errMsg = string.IsNullOrEmpty(inner) ? "未知错误" : inner;
					return false;
				case CheckPassword.Sussess:
					errMsg = string.Empty;
					return true;
				default:
					errMsg = string.IsNullOrEmpty(inner) ? "未知错误" : inner;
					return false;
			}
		}

		/// <summary>
		/// Picks a company using the NetAddr endpoints "getCorpList" and "swithcCorp" under
		/// GetBaseUrl. It has the same flow as GetCorList and SwitchCorp, but with configured URLs
		/// and without loginhelper.
		/// </summary>
		void GetCorp()
		{
			var token = AppConfigHelper.GetInstance().Token;
			var geturl = AppConfigHelper.GetInstance().GetBaseUrl() + "/" + AppConfigHelper.GetInstance().NetAddr["getCorpList"].Url + "?token=" + token;
			var corpresp = NetHelper.HttpWebRequestByGet<List<CorpInfo>>(geturl);
			if (corpresp == null || !corpresp.Code.Equals("0000"))
			{
				throw new LoginFailedException("登录错误",corpresp?.Msg);
			}
			var corplist = corpresp.Datas;
			if (corplist == null || corplist.Count < 1)
			{
				logger.Info("获取租户列表为空：" + JsonConvert.SerializeObject(corplist));
				throw new LoginFailedException("登陆异常","未获取到公司列表");
			}

			Application.Current.Dispatcher.Invoke(
				new System.Action(
					delegate
					{
						SelectCorp selectCorp = new SelectCorp(corplist);
						DialogHost.ShowHost(selectCorp, "Root");
					}
				)
			);

			// The company dialog is expected to store the choice in Corpinfo; null means nothing
			// was picked.
			var corpinfo = AppConfigHelper.GetInstance().Corpinfo;
			if (corpinfo == null)
			{
				throw new LoginFailedException("登录错误","请手动选择公司");
			}

			var switchcorpurl = AppConfigHelper.GetInstance().GetBaseUrl() + "/" + AppConfigHelper.GetInstance().NetAddr["swithcCorp"].Url + "?token=" + token;
			var reqBody = new SwitchcorpMsg(corpinfo.CordID);
			var resp = NetHelper.HttpWebRequestByPost<SwitchCorpResult>(switchcorpurl, JsonConvert.SerializeObject(reqBody));

			if (resp == null || !resp.Code.Equals("0000"))
			{
				throw new LoginFailedException("登录错误",resp?.Msg);
			}
			AppConfigHelper.GetInstance().Corpinfo = null;
		}

		/// <summary>
		/// Restores the account list and the last user. Remember-password defaults to true when no
		/// userinfo.json exists. When the decrypted password equals the stored text,
		/// isHashedPassword is set.
		/// </summary>
		void InitlizeAccount()
		{
			UserAccounts = ConfigFileHelper.ReadConfig<List<AccountInfo>>("AccountInfo.json");
			if (UserAccounts != null)
			{
				foreach (var u in UserAccounts)
				{
					AccountInfos.Add(u);
				}
			}
			var userinfo = ConfigFileHelper.ReadConfig<UserInfo>("userinfo.json");
			IsRemPassword = true;
			if (userinfo != null)
			{
				UserName = userinfo.Usercode;
				IsRemPassword = userinfo.RememberPassword;

				if (userinfo.RememberPassword)
				{
					var password = TextUtil.TryDecrypt(userinfo.Password);
					UserPassword = password;
					if (password == userinfo.Password)
					{
						isHashedPassword = true;
					}
				}
			}

			var config = AppConfigHelper.GetInstance();
			CaPassword = config.TaxcardPwd.CaPassword;
			Version = ProgramHelper.GetPublishedVersion().ToString();
			// Picking a saved account elsewhere sends it with the "ReadPwd" token, and this
			// handler fills the password box with its decrypted password.
			Messenger.Default.Register<object>(this, "ReadPwd", info =>
			{
				AccountInfo accountInfo = info as AccountInfo;
				UserPassword = TextUtil.TryDecrypt(accountInfo.Password);
			});


		}

		/// <summary>
		/// Keeps the per-user Windows Run registry entry in line with StartUpOnAppSystemStart. The
		/// "SyvoLin" value is always removed first, and a value named after the executing assembly
		/// is then written or deleted. Registry errors are logged and do not stop the view model
		/// from loading.
		/// </summary>
		void InitlizeSetting()
		{
			var settings = AppConfigHelper.GetInstance().GetSettings();
			try
			{
				Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true)?.DeleteValue("SyvoLin", false);
				RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
				var entryLocation = Assembly.GetEntryAssembly().Location;
				var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

				if (settings.StartUpOnAppSystemStart && entryLocation != null)
				{
					var path = System.Windows.Forms.Application.ExecutablePath;
					// ExpandString stores the executable path so that any environment variables in
					// it are expanded when Windows reads the entry.
					rk?.SetValue(assemblyName, path, RegistryValueKind.ExpandString);
				}
				else
				{
					rk?.DeleteValue(assemblyName, false);
				}
			}
			catch (Exception ex)
			{
				logger.Error("Message: " + ex.Message + Environment.NewLine +
							"StackTrace: " + ex.StackTrace + Environment.NewLine +
							"InnerException: " + (ex.InnerException != null ? ex.InnerException.ToString() : ""));
			}
		}
	}
}
