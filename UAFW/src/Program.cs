using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace UAFW
{
	class Program
	{
		private const string MUTEX_NAME = "mutex_yyeinvoicev3_hx_calltax";

		[DllImport("Kernel32")]
		private static extern int LoadLibrary(string fileName);

		[DllImport("Kernel32")]
		private static extern IntPtr GetProcAddress(int module, string procName);

		[DllImport("Kernel32")]
		private static extern int FreeLibrary(int module);

		[DllImport("kernel32.dll")]
		static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);
		[DllImport("kernel32.dll")]
		static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);
		[DllImport("kernel32.dll")]
		static extern bool ReleaseMutex(IntPtr hMutex);

		private delegate int DelegateCall(byte[] input, int inputLength, byte[] param, int paramLength, byte[] output, ref int outputLength, byte[] error);

		private delegate int DelegateOpenTax(int Address, string taxCode, int machine, int flag);

		static void log(string text)
        {
			string line = string.Format("{0}----{1}\r\n", DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff"), text);
			string logFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "YYEinvoiceClientV2", "log");
			string fileName = string.Format("UAFWLog_{0}.txt", DateTime.Now.ToString("yyyyMMdd"));
			if (!Directory.Exists(logFolder))
			{
				Directory.CreateDirectory(logFolder);
			}
			string logFile = Path.Combine(logFolder, fileName);
			File.AppendAllText(logFile, line);
		}


		[HandleProcessCorruptedStateExceptions]
		private static int CallFramework(string name, string taxcode, int machineNumber, byte[] input, int inputLength, byte[] param, int paramLength, byte[] output, ref int outputLength, byte[] error)
		{
			try
			{
                if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name)
                {
                    byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("库名" + name + "无效");
                    Array.Copy(bytes, error, bytes.Length);
                    return -1;
                }
                string realTaxName = "AddedRealTax.dll";
                if (name.ToLower() == "uniacceptframeworknew.dll")
                {
                    realTaxName = "AddedRealTaxNew.dll";
                }
                else if (name.ToLower() == "uniacceptframework303.dll")
                {
                    realTaxName = "AddedRealTax303.dll";
                }
                var module = LoadLibrary(realTaxName);
                
                if (module == 0)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("加载库" + realTaxName + "失败");
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
				IntPtr procAddress = GetProcAddress(module, "OpenTax");
				if (procAddress == IntPtr.Zero)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("获取函数OpenTax的地址失败");
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
				DelegateOpenTax delegateOpenTax = (DelegateOpenTax)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DelegateOpenTax));
				if (delegateOpenTax == null)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("调用函数委托OpenTax不能是空");
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
                log("OpenTax...");
				int openTaxResult = delegateOpenTax(7, taxcode, machineNumber, 0);
				log("OpenTax returns:" + openTaxResult.ToString());
				if (openTaxResult != 0)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("OpenTax返回值:" + openTaxResult.ToString());
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
				module = LoadLibrary(name);
				if (module == 0)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("加载库" + name + "失败");
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
				procAddress = GetProcAddress(module, "aisino_communityFramework_call_new");
				if (procAddress == IntPtr.Zero)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("获取函数aisino_communityFramework_call_new的地址失败");
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
				DelegateCall delegateCall = (DelegateCall)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(DelegateCall));
				if (delegateCall == null)
				{
					byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("调用函数委托aisino_communityFramework_call_new不能是空");
					Array.Copy(bytes, error, bytes.Length);
					return -1;
				}
                log("aisino_communityFramework_call_new...");
				int callResult = delegateCall(input, inputLength, param, paramLength, output, ref outputLength, error);
                log("aisino_communityFramework_call_new returns:" + callResult.ToString());
				return callResult;
			}
			catch (Exception ex)
			{
				byte[] bytes = Encoding.GetEncoding("GBK").GetBytes("aisino_communityFramework_call_new异常：" + ex.Message);
				Array.Copy(bytes, error, bytes.Length);
				return -1;
			}
		}

		private class UploadInputArgs
		{
			//对应UA库的aisino_communityFramework_call_new
			public string name;
			public string taxcode;
			public int machineNumber;
			public byte[] byte_0;
			public int int_0;
			public byte[] byte_1;
			public int int_1;
        }

        private class UploadOutputArgs
        {
			//aisino_communityFramework_call_new的返回值
			public int ret;
			public byte[] byte_2;
			public int int_2;
			public byte[] byte_3;
        }

		private static string readPipe(NamedPipeServerStream pipe)
        {
			pipe.ReadMode = PipeTransmissionMode.Message;
			const int BUFFER_SIZE = 4096;
			var chunk = new byte[BUFFER_SIZE];
			byte[] message = null;
			int bytesRead;
			do
			{
				bytesRead = pipe.Read(chunk, 0, chunk.Length);
				int newLen = message == null ? bytesRead : message.Length + bytesRead;
				Array.Resize(ref message, newLen);
				Array.Copy(chunk, 0, message, message.Length - bytesRead, bytesRead);
			} while (bytesRead > 0 && !pipe.IsMessageComplete);
			return Encoding.GetEncoding("GBK").GetString(message);
		}

		static void Main(string[] args)
		{
			NamedPipeServerStream pipe = new NamedPipeServerStream("UploadArgsPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous | PipeOptions.WriteThrough, 4096, 1024 * 64);
            try
            {
				log("等待管道连接");
				pipe.WaitForConnection();

				log("从管道读取数据");
				var json = readPipe(pipe);
				log("读取到的json:" + json);

				var uploadInputArgs = JsonConvert.DeserializeObject<UploadInputArgs>(json);

				var outputLength = 1024 * 1024 * 5;
				byte[] output = new byte[outputLength];
				byte[] error = new byte[1024];

				log("创建Mutex");
				var hMutex = CreateMutex(IntPtr.Zero, false, MUTEX_NAME);
				if (hMutex == IntPtr.Zero)
                {
					throw new Exception("CreateMutex failed");
				}
				int result = 0;
				try
				{
					log("等待Mutex");
					var waitRet = WaitForSingleObject(hMutex, UInt32.MaxValue);
					//等待结果是等到信号量（0）或者其他线程释放时未执行抢占（0x80）
					if (waitRet != 0 && waitRet != 0x80)
					{
						throw new Exception($"WaitForSingleObject returns {waitRet}");
					}


					log("调用跟税局通信的函数");
					result = CallFramework(uploadInputArgs.name, uploadInputArgs.taxcode, uploadInputArgs.machineNumber,
						uploadInputArgs.byte_0, uploadInputArgs.int_0, uploadInputArgs.byte_1, uploadInputArgs.int_1,
						output, ref outputLength, error);
					log($"返回值:{result}");
				}
				finally
                {
					ReleaseMutex(hMutex);
				}

				var uploadOutputArgs = new UploadOutputArgs();
				uploadOutputArgs.ret = result;
				if (result == 0)
				{
					uploadOutputArgs.int_2 = outputLength;
					uploadOutputArgs.byte_2 = new byte[outputLength];
					Array.Copy(output, uploadOutputArgs.byte_2, outputLength);
				}
				else
				{
					uploadOutputArgs.byte_3 = error;
				}
				string outputJson = JsonConvert.SerializeObject(uploadOutputArgs);
				log("输出到管道的json:" + outputJson);
				var outputBytes = Encoding.GetEncoding("GBK").GetBytes(outputJson);
				pipe.Write(outputBytes, 0, outputBytes.Length);
				pipe.Flush();
				pipe.WaitForPipeDrain();
				log("进程结束");
				Environment.Exit(0);
				return;
			}
			catch (Exception ex)
			{
				log("异常信息:" + ex.Message);
				log("异常堆栈:" + ex.StackTrace);
				return;
			}
		}
	}
}
