/*
 * Defines the abstract base for tax-control devices and a factory that builds one shared,
 * intercepted instance of the concrete device type. GetTaxDevice asks GetDeviceType for the device
 * kind, creates the matching subclass and wraps it in a Castle DynamicProxy class proxy. Every
 * virtual call then passes through TaxdeviceInterceptor, which refuses [CheckSetting] members
 * until IsInited reports true. GetDeviceName separately walks SetupAPI device interfaces and maps
 * a vendor/product substring of each device path to a DeviceType name. The rest are the abstract
 * device operations, plus helpers for invoice type codes, number parsing from dictionaries and
 * copying values between types by member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using peldavik.windows.dzfp.Contract.Enums;
using peldavik.windows.dzfp.Contract.Models;
using Hxzt;
using NLog;
using peldavik.windows.dzfp.Contract.Utility;
using DeviceType = peldavik.windows.dzfp.Contract.Enums.DeviceType;

namespace peldavik.windows.dzfp.TaxDevice
{
	/// <summary>
	/// 底层接口
	/// </summary>
	public abstract class AbstractTaxDevice
	{
		/// <summary>
		/// Shared by all subclasses; ConvertObject logs here each target property that has no
		/// matching source member.
		/// </summary>
		protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Protected so only subclasses can be created; GetTaxDevice builds the concrete ones
		/// itself.
		/// </summary>
		protected AbstractTaxDevice()
		{
		
		}
		/// <summary>
		/// 税控软件安装路径
		/// </summary>
		public string _softfolder { get; set; }
		/// <summary>
		/// 机器编码，嵌入式是税控软件的ID，IC卡需传入
		/// </summary>
		public string _jqbh { get; set; }
		/// <summary>
		/// CA密码
		/// </summary>
		protected string CAPassword { get; set; }
		/// <summary>
		/// 税控盘口令
		/// </summary>
		protected string SKPKL { get; set; }

		/// <summary>
		/// 获取对应的税控设备对象
		/// </summary>
		/// <returns></returns>
		public static AbstractTaxDevice GetTaxDevice()
		{  
			// Double-checked: the outer test skips the lock once the proxy exists, and the inner
			// test stops a thread that waited on the lock from building a second proxy.
			if (instance == null) {
				lock (instanceLock) {
					if (instance == null) {
						// The class proxy subclasses the concrete type and forwards to the given
						// target; only virtual members are intercepted, which includes every
						// abstract member declared here.
						var proxyGenerator = new Castle.DynamicProxy.ProxyGenerator();

						// The device kind is read once; later calls return the cached proxy even
						// if the connected device changes.
						DeviceType deviceType = GetDeviceType();
						if (deviceType == DeviceType.航信金税卡接口) {
							instance = proxyGenerator.CreateClassProxyWithTarget(new HXTaxCard(), new TaxdeviceInterceptor());
						} else if (deviceType == DeviceType.百旺金税卡接口) {
							instance = proxyGenerator.CreateClassProxyWithTarget(new BWTaxCard(), new TaxdeviceInterceptor());
						} else if (deviceType == DeviceType.航信服务器模式接口) {
							instance = proxyGenerator.CreateClassProxyWithTarget(new HXServerKey(), new TaxdeviceInterceptor());
						} else if (deviceType == DeviceType.百旺服务器模式接口) {
							instance = proxyGenerator.CreateClassProxyWithTarget(new BWServerKey(), new TaxdeviceInterceptor());
						} else if (deviceType == DeviceType.航天UKEY接口) {
							instance = proxyGenerator.CreateClassProxyWithTarget(new UKey(), new TaxdeviceInterceptor());
						} else {
							// 无税控设备 and any unmapped kind end here, and instance stays null, so
							// the next call runs detection again.
							throw new Exception(string.Format("税控设备识别有误：{0}", deviceType));
						}
					} 
				}
			}
			return instance;
		}
		/// <summary>
		/// 获取设备名称
		/// </summary>
		/// <returns></returns>
		public static string GetDeviceName()
		{
			// Only interfaces currently present are listed, and they are returned as device
			// interfaces rather than plain devices.
			const UInt32 DIGCF_PRESENT = 0x00000002;
			const UInt32 DIGCF_DEVICEINTERFACE = 0x00000010;

			string deviceName = string.Empty;
			// Both start at the Win32 invalid handle value (-1), so finally frees the list only
			// when SetupDiGetClassDevs actually returned one.
			IntPtr hDevInfo = new IntPtr(-1), invalidHandle = new IntPtr(-1);
			try {
				Guid GUID_CLASS_COMPORT = new Guid("{53F56307-B6BF-11D0-94F2-00A0C91EFB8B}");

				hDevInfo = SetupDiGetClassDevs(ref GUID_CLASS_COMPORT,
																								null, //串口没有数字签名,NULL
																								IntPtr.Zero, //不需要父窗体
																								DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

				if (hDevInfo == invalidHandle) {
					throw new Exception("SetupDiGetClassDevs returns -1");
				}
				var DeviceInterfaceData = new SP_DEVICE_INTERFACE_DATA();
				// SetupAPI rejects the structure unless cbSize holds its marshalled size.
				DeviceInterfaceData.cbSize = Marshal.SizeOf(DeviceInterfaceData);
				UInt32 i = 0;
				// Walks interface indices from 0 until a path matches a known vendor/product pair;
				// the loop ends only through break or an exception.
				while (true) {

					bool bResult = SetupDiEnumDeviceInterfaces(hDevInfo, null, ref GUID_CLASS_COMPORT, i, DeviceInterfaceData);
					if (!bResult) {
						uint err = GetLastError();
						// 259 is ERROR_NO_MORE_ITEMS, meaning every interface was checked without
						// a match. Both throws fall to the catch below, so the result becomes
						// 无税控设备.
						if (err == 259) {
							throw new Exception("Device Not Found");
						} else {
							throw new Exception(string.Format("SetupDiEnumDeviceInterfaces returns false, index:{0}, GetLastError:{1}", i, err));
						}
					}

					UInt32 nSzDetail = 0;
					//调用第一次，获取DeviceInterfaceDetailData大小，UINT nSzDetail为指定大小
					bResult = SetupDiGetDeviceInterfaceDetail(hDevInfo, DeviceInterfaceData, null, 0, out nSzDetail, null);
					// With no buffer, the size query is expected to fail and only fill nSzDetail;
					// a success here is treated as an error.
					if (bResult) {
						throw new Exception(string.Format("SetupDiGetDeviceInterfaceDetail returns false, index:{0}, GetLastError:{1}", i, GetLastError()));
					}
					// The buffer is sized exactly as reported so the second call can fill it.
					byte[] DeviceInterfaceDetailData = new byte[nSzDetail];
					DeviceInterfaceDetailData[0] = 5;


					//调用第二次，获取DeviceInterfaceDetailData内容
					if (!SetupDiGetDeviceInterfaceDetail(hDevInfo, DeviceInterfaceData, DeviceInterfaceDetailData, nSzDetail, out nSzDetail, null)) {
						throw new Exception(string.Format("SetupDiGetDeviceInterfaceDetail 2 returns false, index:{0}, GetLastError:{1}", i, GetLastError()));
					}

					// Skips the 4-byte cbSize at the start of the detail structure; the rest is
					// the device path, lowered so the substring tests ignore case. For example, a
					// path containing VEN_AISINO&PROD_AIRY matches the USB test below and yields
					// 航信金税卡接口.
					string path = Encoding.ASCII.GetString(DeviceInterfaceDetailData, 4, (int)nSzDetail - 4).ToLower();
					// The first matching test wins; the PCI and USB Aisino identifiers map to the
					// same kind.
					if (path.Contains(@"ven_aisino&prod_jsp_shuikong")) {  //PCI设备
						deviceName = DeviceType.航信金税卡接口.ToString();
						break;
					} else if (path.Contains(@"ven_nisec&prod_tcg-01")) {  //PCI设备
						deviceName = DeviceType.百旺金税卡接口.ToString();
						break;
					} else if (path.Contains(@"ven_aisino&prod_usb_shuikong") || path.Contains(@"ven_aisino&prod_airy")) {  //USB设备
						deviceName = DeviceType.航信金税卡接口.ToString();
						break;
					} else if (path.Contains(@"ven_nisec&prod_key")) {     //USB设备
						deviceName = DeviceType.百旺服务器模式接口.ToString();
						break;
					} else if (path.Contains(@"ven_chinatax&prod_swukey")) {     //USB设备
						deviceName = DeviceType.航天UKEY接口.ToString();
						break;
					}
					i++;
				}

			} catch {
				// Any failure, including no matching interface, yields 无税控设备 instead of
				// propagating.
				deviceName = DeviceType.无税控设备.ToString();
			} finally {
				// Runs on every exit path, so the device information list is released after a
				// break as well as after an exception.
				if (hDevInfo != invalidHandle)
					SetupDiDestroyDeviceInfoList(hDevInfo);
			}

			return deviceName;
		}

	    /// <summary>
	    /// 获取机器的名称，即接口类型。
	    /// </summary>
	    /// <returns></returns>
	    public static DeviceType GetDeviceType()
	    {
	        // Reads the name from YYDeviceInfo, not from the SetupAPI scan above, and compares it
	        // case-insensitively; for example "HXKey" gives 航信服务器模式接口.
	        string deviceName = YYDeviceInfo.GetDeviceName();
	        if (string.IsNullOrEmpty(deviceName))
	        {
	            // Null, empty and unrecognised names all mean no device.
	            return DeviceType.无税控设备;
	        }
	        if (deviceName.Equals("hx", StringComparison.OrdinalIgnoreCase))
	        {
	            return DeviceType.航信金税卡接口;
	        }
	        if (deviceName.Equals("bw", StringComparison.OrdinalIgnoreCase))
	        {
	            return DeviceType.百旺金税卡接口;
	        }
	        if (deviceName.Equals("ukey", StringComparison.OrdinalIgnoreCase))
	        {
	            return DeviceType.航天UKEY接口;
	        }
	        if (deviceName.Equals("hxkey", StringComparison.OrdinalIgnoreCase))
	        {
	            return DeviceType.航信服务器模式接口;
	        }
	        if (deviceName.Equals("bwkey", StringComparison.OrdinalIgnoreCase))
	        {
	            return DeviceType.百旺服务器模式接口;
	        }
	        return DeviceType.无税控设备;
	    }

	    #region 属性
	    /// <summary>
		/// 用于保持客户端版本和底层服务程序版本的参数
		/// </summary>
		public virtual string UpLoadTaxAddressConfig {
			get {
				// Virtual so that a device type can supply its own configuration file name.
				return "AQJR2.ini";
			}
		}
		/// <summary>
		/// 是否有离线开票时间
		/// </summary>
		public virtual bool IsHasOfflineTime {
			get {
				// The default for device types that do not override it.
				return false;
			}
		}

		/// <summary>
		/// Holds the shared proxy that GetTaxDevice returns; instanceLock is the lock used only while it is
		/// being created.
		/// </summary>
		protected static AbstractTaxDevice instance = null;
		private static object instanceLock = new object();
		#endregion
		#region Win32Api导入

		/// <summary>
		/// this structure borrow from setupapi.h
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		class SP_DEVINFO_DATA
		{
			public Int32 cbSize;
			public Guid ClassGuid;
			public Int32 DevInst;
			public UInt32 Reserved;
		}

		/// <summary>
		/// Declared as classes so they are marshalled as pointers; passing null sends NULL to the
		/// native call, as done for the optional device-info arguments.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		class SP_DEVICE_INTERFACE_DATA
		{
			public Int32 cbSize;
			public Guid InterfaceClassGuid;
			public Int32 Flags;
			public UInt32 Reserved;
		}
		//获取设备信息的函数
		[DllImport("setupapi.dll")]
		static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, string Enumerator, IntPtr hwndParent, UInt32 Flags);
		//枚举设备接口的函数
		[DllImport("setupapi.dll")]
		static extern bool SetupDiEnumDeviceInterfaces(
					IntPtr DeviceInfoSet,
					SP_DEVINFO_DATA DeviceInfoData,
					ref Guid InterfaceClassGuid,
					UInt32 MemberIndex,
					SP_DEVICE_INTERFACE_DATA DeviceInterfaceData
			);

		/// <summary>
		/// Called twice per interface: first with a null buffer to learn the size, then with a
		/// buffer of that size.
		/// </summary>
		[DllImport("setupapi.dll")]
		static extern bool SetupDiGetDeviceInterfaceDetail(
					   IntPtr DeviceInfoSet,
					   SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
					   byte[] DeviceInterfaceDetailData,
					   UInt32 DeviceInterfaceDetailDataSize,
					   out UInt32 RequiredSize,
					   SP_DEVINFO_DATA DeviceInfoData
			);

		[DllImportAttribute("setupapi.dll")]
		static extern bool SetupDiDestroyDeviceInfoList(
					   IntPtr DeviceInfoSet
			);
		[DllImport("kernel32.dll")]
		static extern uint GetLastError();

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		static extern int LoadLibrary(string name);

		#endregion

		#region 方法

		/// <summary>
		/// 读取设备序列号 返回值009999999999（续保）
		/// </summary>
		/// <returns></returns>
		public abstract string GetTaxDeviceNum();

		/// <summary>
		/// 获取经办人编号
		/// </summary>
		/// <returns></returns>
		public abstract string GetJspbh();

		/// <summary>
		/// 设备初始化
		/// </summary>
		/// <returns></returns>
		public abstract bool Init(string data, string password);

		/// <summary>
		/// 获税控设备票种核定量(发票库存信息)
		/// </summary>
		/// <returns></returns>
		[CheckSetting]
		public abstract List<InvVolumeApp> GetFpStock();

		[CheckSetting]
		public abstract Fpxx OpenInvoice(String xml, FPLX fplx);

		public abstract Fpxx ConvertToFpxx<T>(T t);

		/// <summary>
		/// 打印发票
		/// </summary>
		[CheckSetting]
		public abstract void PrintInvioce(FPLX fplx,string fpdm, string fphm);

		[CheckSetting]
		public abstract void PrintQD(FPLX fplx, string fpdm, string fphm);

		[CheckSetting]
		public abstract void RepairFp(string fpdm, string fphm, DateTime kprq);

		[CheckSetting]
		public abstract void StartUpload();

		[CheckSetting]
		public abstract void StopUpload();

		[CheckSetting]
		public abstract string UploadXXB(string xml);
		[CheckSetting]
		public abstract string DownloadXXB(DateTime beginDate, DateTime endDate, string xxbbh);

		/// <summary>
		/// 发票作废
		/// </summary>
		[CheckSetting]
		public abstract bool WasteInvioce(FPLX fplx, string fpdm, string fphm);

		/// <summary>
		/// 发票作废
		/// </summary>
		[CheckSetting]
		public abstract bool WasteInvioce(FPLX fplx, string fpdm, string fphm,string zfr);
		[CheckSetting]
		public abstract CurrentFPDMHM GetCurFpInfo(FPLX fplx);

		/// <summary>
		/// 税控盘口令校验
		/// </summary>
		public abstract CheckPassword CheckSKPKL(string skpkl, out string retMsg);

		/// <summary>
		/// 获取下一个发票字轴号码
		/// </summary>
		/// <returns></returns>
		public abstract int GetKpNo();

		/// <summary>
		/// CA密码校验
		/// </summary>
		public abstract CheckPassword CheckCertPwd(string certpwd, string skpkl, out string retMsg);
		 
		/// <summary>
		/// 从设备获取单张发票信息
		/// </summary>
		/// <param name="fpdm"></param>
		/// <param name="fphm"></param>
		/// <returns></returns>
		[CheckSetting]
		public abstract Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx);
		public abstract string GetSeed(string password);


		/// <summary>
		/// 获取税控盘的税号
		/// </summary>
		/// <returns></returns>
		public abstract string GetTaxCode();

		[CheckSetting]
		public abstract int GetOffLineTime();

	   [CheckSetting]
		public abstract int GetOffLineTime(FPLX fplx);

		[CheckSetting]
		public abstract int GetOfflineInvoiceNum();

		public abstract DateTime GetDeviceTime();

		public abstract InvSimpleDetail GetFirstOffLineInv(FPLX fplx);

		public abstract InvSimpleDetail GetFirstOffLineInv();
		public abstract OfflineInvAmount GetOfflineInvAmout(FPLX fplx);

		/// <summary>
		/// InitSetting and IsInited carry no [CheckSetting], so they can be called before the
		/// device is set up.
		/// </summary>
		public abstract void InitSetting(TaxCardSetting setting);

		public abstract bool IsInited();

		public abstract void CancelXXB(string xxbbh);

		public abstract SwjgInfo GetSwjgdm(string capwd);

		public abstract string Nsrsbh { get; }
		protected string _nsrsbh;

		public abstract void SetSoftFolder(string softfolder);

		public abstract string TaxDeviceID { get; }

		protected string _taxDeviceID;


		public abstract string SKPBH { get; }

		public abstract string TaxCardSettingId { get; }

		public abstract string TaxSoftFolder { get; }

		#endregion

		#region 协议类型验证

		#region 发票请求协议类型

		/// <summary>
		/// 开票协议-20200401执行。1.6.1协议
		/// </summary>
		/// <param name="fplx"></param>
		/// <returns></returns>
		protected int ConvertFplx(int fplx)
		{
			// The -1 is never returned: every listed input sets a value, and every other input
			// throws.
			int reFplx = -1;
			switch (fplx)
			{
				// Several input codes share one output; for example 1 and 8 both give 51, and 4
				// and 11 give 0, while 6 or 7 reach default and throw.
				case 1:
				case 8:
					reFplx = 51;
					break;
				case 2:
					reFplx = 52;
					break;
				case 3:
				case 10:
					reFplx = 2;
					break;
				case 5:
					reFplx = 12;
					break;
				case 9:
				case 12:
					reFplx = 41;
					break;
				case 4:
				case 11:
					reFplx = 0;
					break;
				default:
					throw new Exception(String.Format("赞不支持此发票类型：{0}", fplx));
			}
			return reFplx;
		}

		#endregion

		#endregion

		#region 工具
		/// <summary>
		/// 尝试获取字典值
		/// </summary>
		/// <param name="dic"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		protected double TryGetMXValue<T>(Dictionary<T, string> dic, T key)
		{
			// A missing key leaves value null, which is read as 0 below.
			string value;
			dic.TryGetValue(key, out value);

			double parsed;
			// Unparseable text also gives 0, because TryParse sets its out value to 0 on failure;
			// for example "12.5" gives 12.5 and "abc" gives 0. Parsing uses the current culture.
			if (!string.IsNullOrEmpty(value))
				double.TryParse(value, out parsed);
			else
				parsed = 0;
			return parsed;
		}

		/// <summary>
		/// 类型转换
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		protected T2 ConvertObject<T, T2>(T source)
		{
			// A null source gives null, or the default value for a value-type T2.
			if (source == null) return default(T2);
			// T2 needs a public parameterless constructor, otherwise CreateInstance throws.
			var target = (T2)Activator.CreateInstance(typeof(T2));
			System.Reflection.PropertyInfo[] props = typeof(T2).GetProperties();
			// Source members are looked up on the declared type T, not on the runtime type of
			// source, and only public members are found by name.
			Type sourceType = typeof(T);
			foreach (var p in props) {
				var name = p.Name;
				object value = null;
				// A public field takes precedence over a property of the same name.
				System.Reflection.FieldInfo field = sourceType.GetField(name);
				if (field != null) {
					value = field.GetValue(source);
				} else {
					System.Reflection.PropertyInfo prop = sourceType.GetProperty(name);
					if (prop != null) {
						value = prop.GetValue(source, null);
					} else {
						logger.Info(sourceType.Name + "属性：" + name + "未赋值");
					}
				}
				// Also runs for unmatched names, writing null into the target property; a value
				// whose type does not fit the property makes SetValue throw.
				p.SetValue(target, value, null);
			}
			return target;
		}
		#endregion
	}
}
