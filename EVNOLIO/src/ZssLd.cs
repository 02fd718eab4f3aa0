/*
 * Wraps YYZssLd.dll functions that post a file-based package to a server and set certificate
 * parameters. The static IP_Address, Port and Service_Path setters must be assigned before
 * PostFileWrapper runs, because it reads those fields. PostFileWrapper exchanges data through
 * files in a directory the caller supplies. SetParamWrapper passes the PKCS shell module path, a
 * certificate file in the given directory, and its password.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace EVNOLIO {
    internal class ZssLd {
        /// <summary>
        /// The native connection check and the post return 1 on success, and the comparisons below
        /// test for this value.
        /// </summary>
        internal const int ERROR_SUCCESS = 1;

        [DllImport("YYZssLd.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 PostFileToSSLAndSaveFileEx(string ip, Int32 port, string path, string insslPath, string outsslPath,
            byte[] outIp, byte[] bytes_unknown, out Int32 errCode, byte[] errmsg, Int32 i1, Int32 i2);

        [DllImport("YYZssLd.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern Int32 SetParam(string modulePath, string rootCertPath, string certPassword, out Int32 errCode, byte[] errmsg);

        [DllImport("YYZssLd.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 SetTimeOuts(Int32 a1, Int32 a2);

        [DllImport("YYZssLd.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Int32 IsServerCanConnectEx(string ip, Int32 port, string path, out Int32 errCode, byte[] errmsg);

        private static string _ip_address;
        private static Int32 _port;
        private static string _service_path;
        internal static string IP_Address { set { _ip_address = value; } }
        internal static Int32 Port { set { _port = value; } }
        internal static string Service_Path { set { _service_path = value; } }

        private static string GetPKCSShellPath() {
            // Registry.GetValue returns null when the key or value is absent, so ToString then
            // throws NullReferenceException.
            string nisecCSPPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Cryptography\Defaults\Provider\NISEC CSP V1.0", @"Image Path", null).ToString();
            string nisecCSPDirectory = Path.GetDirectoryName(nisecCSPPath);
            return Path.Combine(nisecCSPDirectory, "NISEC_PKCSShell.dll");
        }

        internal static string PostFileWrapper(string tripPackage, string directory) {
            Int32 errCode;
            byte[] errmsg = new byte[256];
            byte[] outIp = new byte[256];
            byte[] bytes_unknown = new byte[256];

            string insslPath = Path.Combine(directory, "_uploadfp_inssl.txt");
            string outsslPath = Path.Combine(directory, "_uploadfp_outssl.txt");
            // Exchange files left by an earlier call are removed first; File.Delete does not throw
            // when a file is absent.
            File.Delete(insslPath);
            File.Delete(outsslPath);
            File.WriteAllText(insslPath, tripPackage);
            SetTimeOuts(60, 60);

            // && short-circuits, so the post is attempted only when the connection check returns
            // 1; either failure reports the text from errmsg.
            if (IsServerCanConnectEx(_ip_address, _port, _service_path, out errCode, errmsg) == ERROR_SUCCESS && PostFileToSSLAndSaveFileEx(_ip_address, _port, _service_path, insslPath, outsslPath, outIp, bytes_unknown, out errCode, errmsg, 1, 1) == ERROR_SUCCESS) {
                string result = File.ReadAllText(outsslPath);
                // The response file is deleted after reading, while the request file stays in
                // directory.
                File.Delete(outsslPath);
                return result;
            } else {
                // errmsg is a 256-byte GBK buffer, and trailing NUL bytes are trimmed after
                // decoding.
                string message = Encoding.GetEncoding("GBK").GetString(errmsg).TrimEnd('\0');
                throw new Exception(message);
            }
        }

        internal static void SetParamWrapper(string directory, string certPassword) {
            Int32 errCode;
            byte[] errmsg = new byte[256];
            Int32 retcode = SetParam(GetPKCSShellPath(), Path.Combine(directory, "cssssssign.cer"), certPassword, out errCode, errmsg);
            // SetParam reports failure with 0, unlike the two calls in PostFileWrapper.
            if (retcode == 0) {
                string message = Encoding.GetEncoding("GBK").GetString(errmsg).TrimEnd('\0');
                throw new Exception(message);
            }
        }
    }
}
