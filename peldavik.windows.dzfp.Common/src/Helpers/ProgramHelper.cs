/*
 * Groups process-wide helpers: sweeping messages across the notification area's toolbars to
 * refresh tray icons, reading the running version, relaunching the executable, starting a Windows
 * service, and reading the OS name, IPv4 address and MAC address. CreateInstance and
 * GetPublishedVersion share the Args JSON format: the relaunched process receives it as its first
 * argument, and GetPublishedVersion reads its Version back. The network and OS lookups log
 * failures and return fallback strings.
 */
using Newtonsoft.Json;
using peldavik.windows.dzfp.Helpers;
using System;
using System.Windows;
using System.Diagnostics;
using System.Linq;
using System.Deployment.Application;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Management;
using NLog;
using System.ComponentModel;

namespace peldavik.windows.dzfp.Common.Helpers
{
	public struct Rect
	{
		public int Left;

		public int Top;

		public int Right;

		public int Bottom;
	}

	public class ProgramHelper
	{
		/// <summary>
		/// Relaunch state carried as JSON in the first command-line argument; JsonProperty fixes
		/// each key name.
		/// </summary>
		public struct Args
		{
			[JsonProperty("Version")]
			public string Version { get; set; }

			[JsonProperty("Restart")]
			public bool Restart { get; set; }

			[JsonProperty("IsVisiable")]
			public bool IsVisiable { get; set; }

			[JsonProperty("IsActive")]
			public bool IsActive { get; set; }

			[JsonProperty("ws")]
			public WindowState ws { get; set; }

			[JsonProperty("Fpqqlsh")]
			public string Fpqqlsh { get; set; }
		}

		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// CreateInstance copies this window state, activity and visibility into Args, so set them
		/// before calling it.
		/// </summary>
		public static WindowState ws;

		public static bool IsActive;

		public static bool IsVisiable = true;

		public static event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Finds the taskbar notification toolbar and sends message 512 at each x from 1 to width
		/// minus 1 along its vertical middle. The remote allocation is freed and the process handle
		/// closed in finally, even if a call throws.
		/// </summary>
		public static void RefreshTrayIcon()
		{
			IntPtr toolbar = TrayToolbarWindow32();
			IntPtr processId = IntPtr.Zero;
			Win32API.GetWindowThreadProcessId(toolbar, ref processId);
			IntPtr process = Win32API.OpenProcess(56, IntPtr.Zero, processId);
			IntPtr buffer = Win32API.VirtualAllocEx(process, (int)IntPtr.Zero, 4096, 12288, 4);
			try
			{
				Rect lpRect;
				Win32API.GetWindowRect(toolbar, out lpRect);
				int width = lpRect.Right - lpRect.Left;
				int height = lpRect.Bottom - lpRect.Top;
				for (int i = 1; i < width; i++)
				{
					Win32API.SendMessage(toolbar, 512, 0, MakeLParam(i, height / 2));
				}
			}
			finally
			{
				Win32API.VirtualFreeEx(process, buffer, 0, 32768);
				Win32API.CloseHandle(process);
			}
		}

		/// <summary>
		/// Runs the same sweep on the overflow toolbar over a grid of every x from 1 and every
		/// fourth y from 0; a 100 by 40 window gets 99 times 10 messages.
		/// </summary>
		public static void RefreshNotifyIcon()
		{
			IntPtr toolbar = NotifyIconOverflowWindow();
			IntPtr processId = IntPtr.Zero;
			Win32API.GetWindowThreadProcessId(toolbar, ref processId);
			IntPtr process = Win32API.OpenProcess(56, IntPtr.Zero, processId);
			IntPtr buffer = Win32API.VirtualAllocEx(process, (int)IntPtr.Zero, 4096, 12288, 4);
			try
			{
				Rect lpRect;
				Win32API.GetWindowRect(toolbar, out lpRect);
				int width = lpRect.Right - lpRect.Left;
				int height = lpRect.Bottom - lpRect.Top;
				for (int i = 1; i < width; i++)
				{
					for (int j = 0; j < height; j += 4)
					{
						Win32API.SendMessage(toolbar, 512, 0, MakeLParam(i, j));
					}
				}
			}
			finally
			{
				Win32API.VirtualFreeEx(process, buffer, 0, 32768);
				Win32API.CloseHandle(process);
			}
		}

		private static IntPtr TrayToolbarWindow32()
		{
			IntPtr hwndParent = Win32API.FindWindowEx(Win32API.FindWindowEx(Win32API.FindWindow("Shell_TrayWnd", null), IntPtr.Zero, "TrayNotifyWnd", null), IntPtr.Zero, "SysPager", null);
			return Win32API.FindWindowEx(hwndParent, IntPtr.Zero, "ToolbarWindow32", null);
		}

		private static IntPtr NotifyIconOverflowWindow()
		{
			IntPtr hwndParent = Win32API.FindWindow("NotifyIconOverflowWindow", null);
			return Win32API.FindWindowEx(hwndParent, IntPtr.Zero, "ToolbarWindow32", null);
		}

		/// <summary>
		/// Packs y into the high 16 bits and x into the low 16: x 10 and y 20 give 20 * 65536 + 10
		/// = 1310730.
		/// </summary>
		private static IntPtr MakeLParam(int LoWord, int HiWord)
		{
			return (IntPtr)((HiWord << 16) | (LoWord & 0xFFFF));
		}

		/// <summary>
		/// Prefers the Version in the JSON first argument that CreateInstance passes, then the
		/// ClickOnce version, then the assembly version. Any first argument is parsed as Args, so
		/// one that isn't JSON or lacks Version makes this throw.
		/// </summary>
		public static System.Version GetPublishedVersion()
		{
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			if (commandLineArgs.Length > 1)
			{
				return new System.Version(JsonConvert.DeserializeObject<Args>(commandLineArgs[1]).Version);
			}
			if (ApplicationDeployment.IsNetworkDeployed)
			{
				return ApplicationDeployment.CurrentDeployment.CurrentVersion;
			}
			return Application.ResourceAssembly.GetName().Version;
		}

		public static string GetOsName()
		{
			try
			{
				IEnumerable<object> captions = from x in new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get().Cast<ManagementObject>()
				select x.GetPropertyValue("Caption");
				return captions.FirstOrDefault()?.ToString() ?? "Unknown";
			}
			catch (Exception ex)
			{
				logger.Error("GetOsname异常: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException?.ToString());
				return "Unknown";
			}
		}

		public static void CreateInstance(bool restart = true, string Fpqqlsh = "")
		{
			logger.Info("重新启动，当前进程：" + Process.GetCurrentProcess().Id);
			ProcessStartInfo processStartInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName);
			Args args = default(Args);
			string[] commandLineArgs = Environment.GetCommandLineArgs();
			if (commandLineArgs.Length > 1)
			{
				args = JsonConvert.DeserializeObject<Args>(commandLineArgs[1]);
			}
			if (ApplicationDeployment.IsNetworkDeployed)
			{
				args.Version = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
			}
			if (args.Version == null)
			{
				args.Version = "1.0.0.0";
			}
			args.Fpqqlsh = Fpqqlsh;
			args.Restart = restart;
			args.IsVisiable = IsVisiable;
			args.IsActive = IsActive;
			args.ws = ws;
			string argsJson = JsonConvert.SerializeObject(args);
			argsJson = argsJson.Replace("\\", "\\\\").Replace("\"", "\\\"");
			processStartInfo.Arguments = argsJson;
			processStartInfo.UseShellExecute = true;
			// A verb needs shell execution; runas asks for elevation when the OS major version is
			// above 5.
			if (Environment.OSVersion.Version.Major > 5)
			{
				processStartInfo.Verb = "runas";
			}
			Process.Start(processStartInfo);
		}

		public static ServiceController GetService(string serviceName)
		{
			return ServiceController.GetServices().FirstOrDefault((ServiceController service) => service.ServiceName == serviceName);
		}

		/// <summary>
		/// Starts the service only if it exists and isn't running, then waits up to timeout. A
		/// timeout or start failure is logged at Info and swallowed.
		/// </summary>
		public static void StartServiceByName(string ServiceName, TimeSpan timeout)
		{
			try
			{
				ServiceController service = GetService(ServiceName);
				if (service != null && service.Status != ServiceControllerStatus.Running)
				{
					service.Start();
					service.WaitForStatus(ServiceControllerStatus.Running, timeout);
				}
			}
			catch (Exception ex)
			{
				logger.Info("StartServiceByName ex:" + ex.Message + "," + ex.StackTrace);
			}
		}

		/// <summary>
		/// Returns the last IPv4 address listed for this machine name, null if there is none, and
		/// an empty string on failure.
		/// </summary>
		public static string GetIpAddress()
		{
			try
			{
				string result = null;
				IPAddress[] addressList = Dns.GetHostEntry(Environment.MachineName).AddressList;
				foreach (IPAddress iPAddress in addressList)
				{
					if (iPAddress.AddressFamily == AddressFamily.InterNetwork)
					{
						result = Convert.ToString(iPAddress);
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				logger.Error("GetIpAddress Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException?.ToString());
				return string.Empty;
			}
		}

		/// <summary>
		/// Picks the fastest interface whose MAC string has at least 12 characters. On equal speed
		/// the first one wins; with no match it returns empty, and on failure "unknow".
		/// </summary>
		public static string GetMacAddress()
		{
			try
			{
				string result = string.Empty;
				long maxSpeed = -1L;
				System.Net.NetworkInformation.NetworkInterface[] allNetworkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
				foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in allNetworkInterfaces)
				{
					string macAddress = networkInterface.GetPhysicalAddress().ToString();
					if (networkInterface.Speed > maxSpeed && !string.IsNullOrEmpty(macAddress) && macAddress.Length >= 12)
					{
						maxSpeed = networkInterface.Speed;
						result = macAddress;
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				logger.Error("GetMacAddress Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException?.ToString());
				return "unknow";
			}
		}
	}
}
