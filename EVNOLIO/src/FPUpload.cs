/*
 * Uploads invoice details held on a tax device to a remote tax service and runs related requests
 * (red-letter information sheets, vehicle certificate lookup, used-car checks), logging every
 * exchange to a daily file. CreateInstance builds the single shared FPUpload and captures the
 * machine's IP, board serial, MAC list and code table version once; the requests then embed those
 * values. Each request gets an identity XML (from getTechnology or an inline template) and a GBK
 * business XML, which getTripPackage base64-encodes and signs with a SHA-1 digest before
 * NisecSslNet posts it with the certificate password. DoUpload walks the device's invoice type
 * codes, checks or sends each type's pending invoices, and on a confirmed result writes mxjgmw
 * back to the device through FPGX and updates SQLite.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.Win32;
using YYPrint;
using System.Management;
using System.Text.RegularExpressions;
using EVNOLIO.Print;
using YYSqlite;
using Sqlite3 = YYSqlite.Sqlite3;
using System.Collections.Generic;

namespace EVNOLIO
{
    /// <summary>
    /// Process-wide singleton, obtained through CreateInstance, holding the device and machine
    /// identity that every request needs. The instance fields are set once in CreateInstance and
    /// only read afterwards.
    /// </summary>
    class FPUpload
    {
        /// <summary>
        /// Sent as RJBBH in ZZSFPXT business content and as the rjbbh attribute in FPMXSC uploads.
        /// </summary>
        string rjbbh = "V2.0.55_ZS_20230228";

        /// <summary>
        /// Guards both singleton creation and the whole of DoUpload, so an upload run and a first
        /// CreateInstance call never overlap, and only one DoUpload runs at a time.
        /// </summary>
        static readonly object padlock = new object();

        /// <summary>
        /// Serializes appends to the log file across threads; it is separate from padlock so
        /// logging inside DoUpload never waits on itself.
        /// </summary>
        static readonly object loglock = new object();

        /// <summary>
        /// Written once under padlock in CreateInstance and never reset, so the first caller's
        /// arguments stay in force for the process.
        /// </summary>
        private static FPUpload _instance;

        /// <summary>
        /// Device query result that supplies nsrsbh, skpbh, kpjh and the concatenated fplxdm list
        /// read by DoUpload.
        /// </summary>
        SKPXXCX skpxx;
        /// <summary>
        /// Passed to FPSC, FPGX and QCJHMSJS device operations.
        /// </summary>
        string skpkl;
        /// <summary>
        /// Passed to every NisecSslNet post and to FPSC.Operate.
        /// </summary>
        string certPassword;
        /// <summary>
        /// Machine identity gathered once at creation; ip, mac, zbxlh and bmbbh are copied into the
        /// IP, MAC, ZBXLH and BMBBH fields (or attributes) of upload messages.
        /// </summary>
        string ip;
        string mac;
        string zbxlh;
        string bmbbh;

        /// <summary>
        /// Appends one line to a per-day file under the user's Personal folder; any I/O failure is
        /// swallowed so a logging problem never interrupts an upload.
        /// </summary>
        void uploadLog(string text)
        {
            lock (loglock)
            {
                try
                {
                    // Each line carries local time to the second and the executing assembly's
                    // version, then the text, ending in CRLF.
                    string line = string.Format("{0} [{1}]----{2}\r\n", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), text);
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "YYEinvoiceClientV2", "log");
                    // The file name holds the current day as yyyyMMdd, so a new file starts each
                    // calendar day.
                    string fileName = string.Format("uploadLog_{0}.txt", DateTime.Now.ToString("yyyyMMdd"));
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    string file = Path.Combine(folder, fileName);
                    // AppendAllText creates the file when it does not exist yet, so only the
                    // folder needs creating beforehand.
                    File.AppendAllText(file, line);
                }
                catch
                {

                }
            }
        }

        string GetIpAddress()
        {
            try
            {
                // The page is decoded as GBK before the regex runs.
                string pageHtml = this.HttpGetPageHtml("http://www.net.cn/static/customercare/yourip.asp", "gbk");
                return this.GetIPFromHtml(pageHtml);
            }
            catch (Exception ex)
            {
                uploadLog("GetIpAddress throws exception:" + ex.Message);
            }
            return "127.0.0.1";
        }

        string GetIPFromHtml(string pageHtml)
        {
            string pattern = "(?:(?:(25[0-5])|(2[0-4]\\d)|((1\\d{2})|([1-9]?\\d)))\\.){3}(?:(25[0-5])|(2[0-4]\\d)|((1\\d{2})|([1-9]?\\d)))";
            string result = "";
            Match match = Regex.Match(pageHtml, pattern);
            // With no match the result stays an empty string.
            if (match.Success)
            {
                result = match.Value;
            }
            return result;
        }

        /// <summary>
        /// Downloads the URL as bytes and decodes them with the named encoding; on any failure it
        /// logs the message and returns an empty string instead of throwing.
        /// </summary>
        string HttpGetPageHtml(string url, string encodingName)
        {
            string result = string.Empty;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    Encoding encoding = Encoding.GetEncoding(encodingName);
                    // A desktop browser User-Agent is sent with the request.
                    webClient.Headers.Add("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/68.0.3440.84 Safari/537.36");
                    // Uses the current Windows user's credentials if the server or proxy asks for
                    // authentication.
                    webClient.Credentials = CredentialCache.DefaultCredentials;
                    byte[] bytes = webClient.DownloadData(url);
                    result = encoding.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                uploadLog("HttpGetPageHtml throws exception:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Fallback MAC collection through WMI, used only when GetMacAddress finds nothing. It
        /// takes IP-enabled adapters whose ServiceName contains none of the listed virtual, VPN or
        /// tunnel substrings (case-insensitive), strips ':' and '-', and joins the addresses with
        /// ';'.
        /// </summary>
        string GetMacAddressFromWmi()
        {
            string macs = "";
            ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject managementObject in managementClass.GetInstances())
            {
                if ((bool)managementObject["IPEnabled"])
                {
                    string serviceName = managementObject["ServiceName"] as string;
                    if (!serviceName.ToLower().Contains("vmnetadapter") && !serviceName.ToLower().Contains("ppoe") && !serviceName.ToLower().Contains("bthpan") && !serviceName.ToLower().Contains("tapvpn") && !serviceName.ToLower().Contains("ndisip") && !serviceName.ToLower().Contains("sinforvnic") && !serviceName.ToLower().Contains("vboxnetadp"))
                    {
                        if (!string.IsNullOrWhiteSpace(macs))
                        {
                            macs += ";";
                        }
                        macs += managementObject["MacAddress"].ToString().Replace(":", "").Replace("-", "");
                        // Stops once the joined text passes 184 characters; with 12-character
                        // addresses the text is 13n−1 long, so the 15th address brings it to 194
                        // and ends the loop.
                        if (macs.Length > 184)
                        {
                            break;
                        }
                    }
                }
            }
            managementClass = null;
            return macs;
        }

        /// <summary>
        /// Builds a ';'-joined list of uppercase hex MACs from active physical adapters, falling
        /// back to WMI when the list comes out empty; any exception makes the result an empty
        /// string.
        /// </summary>
        string GetMacAddress()
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (allNetworkInterfaces != null)
                {
                    foreach (NetworkInterface networkInterface in allNetworkInterfaces)
                    {
                        PhysicalAddress physicalAddress = networkInterface.GetPhysicalAddress();
                        if (physicalAddress != null)
                        {
                            string mac = physicalAddress.ToString();
                            // Keeps an adapter only if its address string has at least 7
                            // characters, does not begin with six zeros, its name lacks "vmware"
                            // and "vbox" (case-insensitive), and its status is Up or Testing.
                            if (mac.Length >= 7 && !(mac.Substring(0, 6) == "000000") && networkInterface.Name.ToLower().IndexOf("vmware") <= -1 && networkInterface.Name.ToLower().IndexOf("vbox") <= -1 && (networkInterface.OperationalStatus == OperationalStatus.Up || networkInterface.OperationalStatus == OperationalStatus.Testing))
                            {
                                // The adapter's Connection subkey is located by its interface Id
                                // under the network class key in the path; if the key is missing
                                // the adapter is skipped.
                                string name = "SYSTEM\\CurrentControlSet\\Control\\Network\\{4D36E972-E325-11CE-BFC1-08002BE10318}\\" + networkInterface.Id + "\\Connection";
                                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name, writable: false);
                                if (registryKey != null)
                                {
                                    string pnpInstanceId = registryKey.GetValue("PnpInstanceID", "").ToString();
                                    int mediaSubType = Convert.ToInt32(registryKey.GetValue("MediaSubType", 0));
                                    // Adapters pass when PnpInstanceID starts with "PCI" or has 3
                                    // characters or fewer, which includes a missing value read as
                                    // ""; an id such as "USB\..." is excluded.
                                    if (pnpInstanceId.Length <= 3 || pnpInstanceId.Substring(0, 3) == "PCI")
                                    {
                                        if (stringBuilder.Length > 0)
                                        {
                                            stringBuilder.Append(";");
                                        }
                                        // BitConverter gives "AA-BB-CC-..." and removing dashes
                                        // leaves the same 12-character form the WMI path produces.
                                        stringBuilder.Append(BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes()).Replace("-", ""));
                                        // Same 184-character cap as the WMI path, keeping the MAC
                                        // field bounded.
                                        if (stringBuilder.Length > 184)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                string macs = stringBuilder.ToString();
                // Whitespace-only output also counts as empty and triggers the WMI fallback.
                if (string.IsNullOrEmpty(macs.Trim()))
                {
                    macs = this.GetMacAddressFromWmi();
                }
                return macs;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the baseboard serial number through WMI; if several boards are reported the last
        /// one wins. Failures are logged with the full exception and yield an empty string.
        /// </summary>
        string GetBaseBoardNumber()
        {
            string serialNumber = string.Empty;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select SerialNumber From Win32_BaseBoard");
                foreach (ManagementObject item in searcher.Get())
                {
                    serialNumber = item["SerialNumber"].ToString();
                }
            }
            catch (Exception ex)
            {
                uploadLog(string.Format("获取主板信息异常:{0}", ex.ToString()));
            }
            if (string.IsNullOrEmpty(serialNumber))
            {
                return "";
            }
            // Serials longer than 30 characters are cut to their first 30; a 35-character serial
            // keeps characters 0–29.
            if (serialNumber.Length > 30)
            {
                return serialNumber.Substring(0, 30);
            }
            return serialNumber;
        }

        /// <summary>
        /// Produces the local send time as "yyyyMMdd HH:mm:ss" and a Unix-seconds timestamp for the
        /// same moment.
        /// </summary>
        void getSendTime(out string sendTime, out string timestamp)
        {
            DateTime now = DateTime.Now;
            // Dropping milliseconds makes the elapsed span a whole number of seconds before the
            // uint cast; an instant 1000 seconds after the epoch in UTC gives "1000".
            DateTime wholeSeconds = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            DateTime epoch = new DateTime(1970, 1, 1);
            uint seconds = (uint)(wholeSeconds.ToUniversalTime() - epoch).TotalSeconds;
            sendTime = now.ToString("yyyyMMdd HH:mm:ss");
            timestamp = seconds.ToString();
        }

        /// <summary>
        /// Builds the tripTechnologyPackage identity XML. serviceId depends on the invoice type:
        /// ZYFP and PTFP share one, DZFP and DZZY another, JDCFP and ESC a third, and any other
        /// type throws.
        /// </summary>
        string getTechnology(string nsrsbh, FPLX fplx)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement package = xmlDocument.CreateElement("tripTechnologyPackage");
            package.Attributes.Append(xmlDocument.CreateAttribute("version")).Value = "1.0";
            xmlDocument.AppendChild(package);
            XmlElement identity = xmlDocument.CreateElement("identity");
            package.AppendChild(identity);
            string serviceId = "";
            switch (fplx)
            {
                case FPLX.ZYFP:
                case FPLX.PTFP:
                    serviceId = "skp_dzdz_cb_zzszp";
                    break;
                case FPLX.DZFP:
                case FPLX.DZZY:
                    serviceId = "skp_dzfp_cb";
                    break;
                case FPLX.JDCFP:
                    serviceId = "skp_dzdz_cb_hyfp";
                    break;
                case FPLX.ESC:
                    serviceId = "skp_dzdz_cb_hyfp";
                    break;
                default:
                    throw new Exception("发票上传暂不支持此发票类型：" + fplx.ToString());
            }
            identity.AppendChild(xmlDocument.CreateElement("applicationId")).InnerText = "hyfp_001";
            identity.AppendChild(xmlDocument.CreateElement("serviceId")).InnerText = serviceId;
            identity.AppendChild(xmlDocument.CreateElement("nsrsbh")).InnerText = nsrsbh;
            // The password element is always emitted empty.
            identity.AppendChild(xmlDocument.CreateElement("password"));
            identity.AppendChild(xmlDocument.CreateElement("senderName")).InnerText = nsrsbh;
            this.getSendTime(out string sendTime, out string timestamp);
            identity.AppendChild(xmlDocument.CreateElement("sendTime")).InnerText = sendTime;
            // globalBusinessId is nsrsbh followed by the timestamp, e.g. "ABC" and "1000" give
            // "ABC1000"; two packages built within the same second share it.
            identity.AppendChild(xmlDocument.CreateElement("globalBusinessId")).InnerText = $"{nsrsbh}{timestamp}";
            identity.AppendChild(xmlDocument.CreateElement("command")).InnerText = "SEND";
            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// Builds the ZZSFPXT business XML used by uploadData. The payload is GBK-encoded, sent
        /// base64 in DATA, and CRC is the MD5 of those same GBK bytes.
        /// </summary>
        string getBusinessContent(string op_type, string nsrsbh, string kpjh, string skpbh, FPLX fplx, string data)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // The declaration says gbk although InnerXml returns a string; getTripPackage is what
            // turns it into GBK bytes.
            xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "gbk", null));
            XmlElement zzsfpxt = xmlDocument.CreateElement("ZZSFPXT");
            xmlDocument.AppendChild(zzsfpxt);
            zzsfpxt.AppendChild(xmlDocument.CreateElement("SK_TYPE")).InnerText = "SKP";
            zzsfpxt.AppendChild(xmlDocument.CreateElement("OP_TYPE")).InnerText = op_type;
            XmlElement input = xmlDocument.CreateElement("INPUT");
            zzsfpxt.AppendChild(input);
            input.AppendChild(xmlDocument.CreateElement("NSRSBH")).InnerText = nsrsbh;
            input.AppendChild(xmlDocument.CreateElement("KPJH")).InnerText = kpjh;
            input.AppendChild(xmlDocument.CreateElement("SBBH")).InnerText = skpbh;
            input.AppendChild(xmlDocument.CreateElement("FPLX_DM")).InnerText = Fpxx.FPLXToString(fplx);
            input.AppendChild(xmlDocument.CreateElement("IP")).InnerText = ip;
            input.AppendChild(xmlDocument.CreateElement("MAC")).InnerText = mac;
            input.AppendChild(xmlDocument.CreateElement("RJBBH")).InnerText = rjbbh;
            input.AppendChild(xmlDocument.CreateElement("BMBBH")).InnerText = bmbbh;
            input.AppendChild(xmlDocument.CreateElement("BDBZ")).InnerText = "1";
            input.AppendChild(xmlDocument.CreateElement("ZBXLH")).InnerText = zbxlh;
            input.AppendChild(xmlDocument.CreateElement("YDK")).InnerText = "0";
            byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(data);
            input.AppendChild(xmlDocument.CreateElement("DATA")).InnerText = Convert.ToBase64String(bytes);
            // BitConverter yields uppercase hex pairs with dashes; removing them leaves a
            // 32-character uppercase MD5 string.
            input.AppendChild(xmlDocument.CreateElement("CRC")).InnerText = BitConverter.ToString(HashAlgorithm.Create("MD5").ComputeHash(bytes)).Replace("-", "");
            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// Wraps identity and business XML into the tripPackage sent to NisecSslNet: each part is
        /// GBK-encoded and base64ed, and messageDigest is the base64 SHA-1 of the two base64
        /// strings concatenated, technology first.
        /// </summary>
        string getTripPackage(string technology, string businessContent)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement tripPackage = xmlDocument.CreateElement("tripPackage");
            tripPackage.Attributes.Append(xmlDocument.CreateAttribute("version")).Value = "1.0";
            tripPackage.Attributes.Append(xmlDocument.CreateAttribute("ssl")).Value = "OA";
            xmlDocument.AppendChild(tripPackage);
            string encodedTechnology = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(technology));
            tripPackage.AppendChild(xmlDocument.CreateElement("technology")).InnerText = encodedTechnology;
            string encodedBusinessContent = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(businessContent));
            tripPackage.AppendChild(xmlDocument.CreateElement("businessContent")).InnerText = encodedBusinessContent;
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            // Base64 text is pure ASCII, so its GBK bytes equal its ASCII bytes; swapping the
            // concatenation order would change the digest.
            byte[] hash = sha1.ComputeHash(Encoding.GetEncoding("GBK").GetBytes(encodedTechnology + encodedBusinessContent));
            string messageDigest = Convert.ToBase64String(hash);
            XmlElement signature = xmlDocument.CreateElement("signature");
            tripPackage.AppendChild(signature);
            signature.AppendChild(xmlDocument.CreateElement("messageDigest")).InnerText = messageDigest;
            return xmlDocument.InnerXml;
        }

        /// <summary>
        /// Sends an information-sheet request: the caller's XML goes base64 into DATA with an MD5
        /// CRC, inside a ZZSFPXT template with FPLX_DM fixed at 004 and the raw skpxx.kpjh. The
        /// reply's DATA is base64-decoded from GBK and returned without checking any status code.
        /// </summary>
        string transportXxb(string xml, string nsrsbh, string type)
        {
            uploadLog("transportXxb");
            uploadLog(xml);
            byte[] bytes = Encoding.GetEncoding("GBK").GetBytes(xml);
            string encodedXml = Convert.ToBase64String(bytes);
            string crc = BitConverter.ToString(HashAlgorithm.Create("MD5").ComputeHash(bytes)).Replace("-", "");
            // The identity is built as ZYFP whatever the sheet concerns, so it carries the ZYFP
            // serviceId.
            string technology = getTechnology(nsrsbh, FPLX.ZYFP);
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><ZZSFPXT><SK_TYPE>SKP</SK_TYPE><OP_TYPE>{2}</OP_TYPE><INPUT><NSRSBH>{3}</NSRSBH><KPJH>{4}</KPJH><SBBH>{5}</SBBH><FPLX_DM>004</FPLX_DM><IP>{6}</IP><MAC>{7}</MAC><RJBBH>{8}</RJBBH><BMBBH>{9}</BMBBH><BDBZ>1</BDBZ><ZBXLH>{10}</ZBXLH><YDK>0</YDK><DATA>{0}</DATA><CRC>{1}</CRC></INPUT></ZZSFPXT>", encodedXml, crc, type, nsrsbh, skpxx.kpjh, skpxx.skpbh, ip, mac, rjbbh, bmbbh, zbxlh);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog("tripPackage");
            uploadLog(tripPackage);
            string reply;
            // Op type "9032" (used by DownloadXXB) goes through the download-specific post; every
            // other type uses the standard post.
            if (type== "9032")
            {
                reply = NisecSslNet.PostFileWrapper_DownloadXXB(certPassword, tripPackage);
            }
            else
            {
                reply = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            }
            uploadLog("businessContent");
            uploadLog(reply);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(reply);
            // If the reply has no DATA node, SelectSingleNode returns null and reading InnerText
            // throws.
            string data = xmlDocument.SelectSingleNode("ZZSFPXT/INPUT/DATA").InnerText;
            return Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(data));
        }

        /// <summary>
        /// Uploads pending paper invoices of one type. It reads the detail text from the device,
        /// posts it as op type 9020, then checks two status layers: the outer responseCode must be
        /// "0" and the decoded inner CODE must be "0000"; either failure throws with the server
        /// message.
        /// </summary>
        void uploadData(FPLX fplx)
        {
            string fplxdm = Fpxx.FPLXToString(fplx);
            // The invoice machine number is padded to three digits, e.g. "5" becomes "005"; a
            // non-numeric kpjh makes int.Parse throw.
            string kpjh = int.Parse(skpxx.kpjh).ToString("D3");
            // Called with arguments "1","0", unlike the "0","3" pair DoUpload uses when counting
            // pending invoices.
            FPSC fpsc = FPSC.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm, "1", "0", certPassword);

            // The payload is device number, type code, padded machine number and the detail text
            // joined without separators; the KPJH field below carries the unpadded value.
            string data = skpxx.skpbh + fplxdm + kpjh + fpsc.fpmx;
            string technology = getTechnology(skpxx.nsrsbh, fplx);
            string businessContent = getBusinessContent("9020", skpxx.nsrsbh, skpxx.kpjh, skpxx.skpbh, fplx, data);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string reply = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(reply);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(reply);
            string responseCode = xmlDocument.SelectSingleNode("ZZSFPXT/responseCode").InnerText;
            if (responseCode != "0")
            {
                string responseMessage = xmlDocument.SelectSingleNode("ZZSFPXT/responseMessage").InnerText;
                throw new Exception("responseMessage:" + responseMessage);
            }
            string replyData = xmlDocument.SelectSingleNode("ZZSFPXT/INPUT/DATA").InnerText;
            replyData = Encoding.GetEncoding("GBK").GetString(Convert.FromBase64String(replyData));
            XmlDocument replyDocument = new XmlDocument();
            replyDocument.LoadXml(replyData);
            string code = replyDocument.SelectSingleNode("FPXT/OUTPUT/CODE").InnerText;
            if (code!="0000")
            {
                string mess = replyDocument.SelectSingleNode("FPXT/OUTPUT/MESS").InnerText;
                throw new Exception("MESS:" + mess);
            }
            // A successful upload only logs SLXLH; nothing is written back here, and a later
            // DoUpload's checkUploadState picks up the result.
            string slxlh = replyDocument.SelectSingleNode("FPXT/OUTPUT/DATA/SLXLH").InnerText;
            uploadLog("上传成功，受理序列号：" + slxlh);
        }

        /// <summary>
        /// Asks the server for the upload result of one invoice type. The identity is an inline
        /// template whose serviceId is the electronic one for DZFP/DZZY and the hyfp one for every
        /// other type, unlike getTechnology, which gives ZYFP/PTFP their own.
        /// </summary>
        UploadState checkUploadState(FPLX fplx)
        {
            getSendTime(out string sendTime, out string timestamp);
            string serviceId = (fplx == FPLX.DZFP || fplx == FPLX.DZZY) ? "skp_dzfp_cb" : "skp_dzdz_cb_hyfp";
            string technology = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><tripTechnologyPackage version=\"1.0\"><identity><applicationId>hyfp_001</applicationId><serviceId>{3}</serviceId><nsrsbh>{0}</nsrsbh><password/><senderName>{0}</senderName><sendTime>{1}</sendTime><globalBusinessId>{0}{2}</globalBusinessId><command>SEND</command></identity></tripTechnologyPackage>", skpxx.nsrsbh, sendTime, timestamp, serviceId);
            // The FPMXJG query names only the device, taxpayer and type code, with count and bbh
            // fixed at "1".
            string business = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><business comment=\"发票明细结果\" id=\"FPMXJG\"><body nsrsbh=\"{0}\" count=\"1\" skph=\"{1}\" bbh=\"1\"><group xh=\"1\"><data value=\"{2}\" name=\"fplx_dm\"/></group></body></business>", skpxx.nsrsbh, skpxx.skpbh, Fpxx.FPLXToString(fplx));
            business = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(business));
            // The business XML is base64-encoded into root/context with digitalEnvelope and zip
            // both "0"; uploadDzfp, uploadJdcfp, CancelXXB, CheckCjh and CheckEsc use the same
            // wrapper.
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><root id=\"\"><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>{0}</context></root>", business);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string xml = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(xml);
            UploadState uploadState = new UploadState();
            // Load converts missing structure into a returnCode "01" group, so callers can read
            // groupList[0] without a null check.
            uploadState.Load(xml);
            return uploadState;
        }

        /// <summary>
        /// Uploads pending electronic invoices of one type as an FPMXSC business message and logs
        /// whether returnCode was "00"; the parsed state is returned so DoUpload can decide whether
        /// to check the result.
        /// </summary>
        UploadState uploadDzfp(FPLX fplx)
        {
            FPSC fpsc = FPSC.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, Fpxx.FPLXToString(fplx), "1", "0", certPassword);
            string fpmx = fpsc.fpmx;
            // Angle brackets are replaced with entities so the device's detail text can sit inside
            // the value attribute of the string-built XML.
            fpmx = fpmx.Replace("<", "&lt;").Replace(">", "&gt;");
            string technology = getTechnology(skpxx.nsrsbh, fplx);
            string business = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><business comment=\"发票明细上传\" id=\"FPMXSC\"><body ydk=\"0\" bmbbh=\"{0}\" bdbz=\"1\" zbxlh=\"{1}\" count=\"1\" rjbbh=\"{2}\" skph=\"{3}\" nsrsbh=\"{4}\" ip=\"{5}\" mac=\"{6}\"><group xh=\"1\"><data value=\"{7}\" name=\"fplx_dm\"/><data value=\"{8}\" name=\"fpmx\"/></group></body></business>", bmbbh, zbxlh, rjbbh, skpxx.skpbh, skpxx.nsrsbh, ip, mac, Fpxx.FPLXToString(fplx), fpmx);
            business = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(business));
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><root id=\"\"><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>{0}</context></root>", business);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string xml = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(xml);
            UploadState uploadState = new UploadState();
            uploadState.Load(xml);
            string returnCode = uploadState.groupList[0]["returnCode"];
            if (returnCode == "00")
            {
                uploadLog("上传成功");
            }
            else
            {
                uploadLog("上传失败，错误信息：");
                uploadLog(uploadState.groupList[0]["returnMessage"]);
            }
            return uploadState;
        }

        /// <summary>
        /// Builds the same FPMXSC upload as uploadDzfp; only the serviceId from getTechnology
        /// differs by type, and DoUpload calls it for both JDCFP and ESC.
        /// </summary>
        UploadState uploadJdcfp(FPLX fplx)
        {
            FPSC fpsc = FPSC.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, Fpxx.FPLXToString(fplx), "1", "0", certPassword);
            string fpmx = fpsc.fpmx;
            fpmx = fpmx.Replace("<", "&lt;").Replace(">", "&gt;");
            string technology = getTechnology(skpxx.nsrsbh, fplx);
            string business = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><business comment=\"发票明细上传\" id=\"FPMXSC\"><body ydk=\"0\" bmbbh=\"{0}\" bdbz=\"1\" zbxlh=\"{1}\" count=\"1\" rjbbh=\"{2}\" skph=\"{3}\" nsrsbh=\"{4}\" ip=\"{5}\" mac=\"{6}\"><group xh=\"1\"><data value=\"{7}\" name=\"fplx_dm\"/><data value=\"{8}\" name=\"fpmx\"/></group></body></business>", bmbbh, zbxlh, rjbbh, skpxx.skpbh, skpxx.nsrsbh, ip, mac, Fpxx.FPLXToString(fplx), fpmx);
            business = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(business));
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><root id=\"\"><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>{0}</context></root>", business);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string xml = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(xml);
            UploadState uploadState = new UploadState();
            uploadState.Load(xml);
            string returnCode = uploadState.groupList[0]["returnCode"];
            if (returnCode == "00")
            {
                uploadLog("上传成功");
            }
            else
            {
                uploadLog("上传失败，错误信息：");
                uploadLog(uploadState.groupList[0]["returnMessage"]);
            }
            return uploadState;
        }

        /// <summary>
        /// Marks one invoice as uploaded in SQLite from the mxjgmw string. The invoice number runs
        /// from offset 72 up to 20 characters before the end, and the new status is the 8
        /// characters starting 20 from the end; for a 100-character value that is Substring(72, 8)
        /// and Substring(80, 8), with the last 12 characters unused.
        /// </summary>
        void updateUploadDB(string mxjgmw, FPLX fplx)
        {
            // A string shorter than 92 characters makes these Substring calls throw.
            string fphm = mxjgmw.Substring(72, mxjgmw.Length - 72 - 20);
            // For PTFP a 12-character number starting with "00" drops the two zeros, e.g.
            // "001234567890" becomes "1234567890".
            if (fplx == FPLX.PTFP && fphm.Length == 12 && fphm.StartsWith("00"))
            {
                fphm = fphm.Substring(2);
            }
            string newSczt = mxjgmw.Substring(mxjgmw.Length - 20, 8);
            // The row state is always set to "1".
            string newState = "1";
            Sqlite3.UpdateSczt(skpxx.nsrsbh, skpxx.skpbh, YYTaxDevice.InstallDirectory, EVNOLIO.Print.Fpxx.FPLXToString(fplx), fphm, newSczt, newState);
        }

        /// <summary>
        /// Returns the singleton, creating it under double-checked locking; arguments passed after
        /// the first successful creation are ignored.
        /// </summary>
        internal static FPUpload CreateInstance(SKPXXCX skpxx, string skpkl, string certPassword)
        {
            if (_instance == null)
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        FPUpload upload = new FPUpload();
                        // Machine identity is collected inside the lock, including a network
                        // request for the IP, so the first call can take noticeably long.
                        upload.ip = upload.GetIpAddress();
                        upload.uploadLog("本机IP：" + upload.ip);
                        upload.zbxlh = upload.GetBaseBoardNumber();
                        upload.uploadLog("本机主板序列号：" + upload.zbxlh);
                        upload.mac = upload.GetMacAddress();
                        upload.uploadLog("本机MAC：" + upload.mac);
                        // The code table version comes from the local SQLite store for this
                        // taxpayer number.
                        upload.bmbbh = Sqlite3.GetFlbmbbh(skpxx.nsrsbh, YYTaxDevice.InstallDirectory);
                        upload.uploadLog("编码表版本号：" + upload.bmbbh);

                        // The device fields are assigned before the instance is published to
                        // _instance.
                        upload.skpxx = skpxx;
                        upload.skpkl = skpkl;
                        upload.certPassword = certPassword;

                        _instance = upload;
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Runs one upload pass over every invoice type on the device while holding padlock. The
        /// whole loop sits in one try, so the first exception ends the pass for all remaining types
        /// and only its message is logged; callers never see the failure.
        /// </summary>
        internal void DoUpload()
        {
            lock (padlock)
            {
                try
                {
                    // fplxdm is a concatenation of 3-character type codes; a 9-character value
                    // yields three codes.
                    IEnumerable<string> fplxdms = Util.SplitByLength(skpxx.fplxdm, 3);
                    foreach (string fplxdm in fplxdms)
                    {
                        // Counts pending invoices of this type; types with none are skipped before
                        // any network call.
                        FPSC fpsc = FPSC.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm, "0", "3", certPassword);
                        if (fpsc.fpzs <= 0)
                        {
                            continue;
                        }
                        uploadLog(string.Format("未上传发票{0}张，发票类型：{1}", fpsc.fpzs, fplxdm));
                        FPLX fplx = Fpxx.StringToFPLX(fplxdm);
                        // Electronic types upload first and then check: only when both the upload
                        // and the following check return "00" is mxjgmw written to the device
                        // (FPGX) and to SQLite.
                        if (fplx == FPLX.DZFP || fplx == FPLX.DZZY)
                        {
                            uploadLog("开始上传电子发票");
                            UploadState uploadState = uploadDzfp(fplx);
                            string returnCode = uploadState.groupList[0]["returnCode"];
                            string returnMessage = uploadState.groupList[0]["returnMessage"];
                            uploadLog(string.Format("上传电子发票结果，returnCode:{0}，returnMessage:{1}", returnCode, returnMessage));
                            if (returnCode == "00")
                            {
                                uploadLog("检查电票上传结果");
                                uploadState = checkUploadState(fplx);
                                returnCode = uploadState.groupList[0]["returnCode"];
                                returnMessage = uploadState.groupList[0]["returnMessage"];
                                uploadLog(string.Format("检查电票上传结果，returnCode:{0}，returnMessage:{1}", returnCode, returnMessage));
                                if (returnCode == "00")
                                {
                                    uploadLog("上传成功，更新税盘，明细结果密文：" + uploadState.groupList[0]["mxjgmw"]);
                                    // The type code and ciphertext written to the device are taken
                                    // from the server's reply, not from the local loop variables.
                                    FPGX.Operate(uploadState.nsrsbh, uploadState.skpbh, skpkl, uploadState.groupList[0]["fplx_dm"], uploadState.groupList[0]["mxjgmw"]);
                                    uploadLog("更新完毕");
                                    uploadLog("更新数据库");
                                    updateUploadDB(uploadState.groupList[0]["mxjgmw"], fplx);
                                    uploadLog("更新数据库完毕");
                                }
                            }
                        }
                        // Paper types check first: "00" writes the confirmed result back, "01"
                        // sends the pending invoices through uploadData; any other code does
                        // nothing for this pass.
                        if (fplx == FPLX.PTFP || fplx == FPLX.ZYFP)
                        {
                            uploadLog("检查专普票上传结果...");
                            UploadState uploadState = checkUploadState(fplx);
                            string returnCode = uploadState.groupList[0]["returnCode"];
                            // For paper types the logged returnMessage stays empty rather than
                            // being read from the reply.
                            string returnMessage = "";
                            uploadLog(string.Format("检查专普票上传状态结果，returnCode:{0}，returnMessage:{1}", returnCode, returnMessage));
                            if (returnCode == "00")
                            {
                                uploadLog("上传成功，更新税盘，明细结果密文：" + uploadState.groupList[0]["mxjgmw"]);
                                FPGX.Operate(uploadState.nsrsbh, uploadState.skpbh, skpkl, uploadState.groupList[0]["fplx_dm"], uploadState.groupList[0]["mxjgmw"]);
                                uploadLog("更新完毕");
                                uploadLog("更新数据库");
                                updateUploadDB(uploadState.groupList[0]["mxjgmw"], fplx);
                                uploadLog("更新数据库完毕");
                            }
                            else if (returnCode == "01")
                            {
                                uploadLog(string.Format("开始上传，发票类型代码：{0}，上传张数：{1}", fplxdm, fpsc.fpzs));
                                uploadData(fplx);
                                uploadLog("上传发票完毕");
                            }
                        }
                        else if (fplx == FPLX.JDCFP)
                        {
                            uploadLog("检查机动车发票上传结果...");
                            UploadState uploadState = checkUploadState(fplx);
                            string returnCode = uploadState.groupList[0]["returnCode"];
                            string returnMessage = uploadState.groupList[0]["returnMessage"];
                            uploadLog(string.Format("检查机动车发票上传状态结果，returnCode:{0}，returnMessage:{1}", returnCode, returnMessage));
                            if (returnCode == "00")
                            {
                                uploadLog("上传成功，更新税盘，明细结果密文：" + uploadState.groupList[0]["mxjgmw"]);
                                FPGX.Operate(uploadState.nsrsbh, uploadState.skpbh, skpkl, uploadState.groupList[0]["fplx_dm"], uploadState.groupList[0]["mxjgmw"]);
                                uploadLog("更新完毕");
                                uploadLog("更新数据库");
                                updateUploadDB(uploadState.groupList[0]["mxjgmw"], fplx);
                                uploadLog("更新数据库完毕");
                            }
                            else if (returnCode == "01")
                            {
                                uploadLog(string.Format("开始上传，发票类型代码：{0}，上传张数：{1}", fplxdm, fpsc.fpzs));
                                uploadJdcfp(fplx);
                                uploadLog("上传发票完毕");
                            }
                        }
                        else if (fplx == FPLX.ESC)
                        {
                            uploadLog("检查二手车发票上传结果...");
                            UploadState uploadState = checkUploadState(fplx);
                            string returnCode = uploadState.groupList[0]["returnCode"];
                            string returnMessage = uploadState.groupList[0]["returnMessage"];
                            uploadLog(string.Format("检查二手车发票上传状态结果，returnCode:{0}，returnMessage:{1}", returnCode, returnMessage));
                            if (returnCode == "00")
                            {
                                uploadLog("上传成功，更新税盘，明细结果密文：" + uploadState.groupList[0]["mxjgmw"]);
                                FPGX.Operate(uploadState.nsrsbh, uploadState.skpbh, skpkl, uploadState.groupList[0]["fplx_dm"], uploadState.groupList[0]["mxjgmw"]);
                                uploadLog("更新完毕");
                                uploadLog("更新数据库");
                                updateUploadDB(uploadState.groupList[0]["mxjgmw"], fplx);
                                uploadLog("更新数据库完毕");
                            }
                            else if (returnCode == "01")
                            {
                                uploadLog(string.Format("开始上传，发票类型代码：{0}，上传张数：{1}", fplxdm, fpsc.fpzs));
                                uploadJdcfp(fplx);
                                uploadLog("上传发票完毕");
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    uploadLog(ex.Message);
                }
            }
        }

        /// <summary>
        /// Validates and forwards an information-sheet request. The applicant's tax number must
        /// equal the device's, and must match the buyer's tax number when ReqMemo starts with "1",
        /// otherwise the seller's. The request is rebuilt field by field, then sent as op type
        /// 9031, and an empty reply throws.
        /// </summary>
        internal string UploadXXB(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            string nsrsbh = skpxx.nsrsbh;
            string reqNsrsbh = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/ReqNsrsbh").InnerText;
            if (nsrsbh != reqNsrsbh)
            {
                throw new Exception("申请方纳税人识别号和当前税盘的税号不一致");
            }
            string buyTaxCode = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/BuyTaxCode").InnerText;
            string sellTaxCode = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/SellTaxCode").InnerText;
            bool isBuyer = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/ReqMemo").InnerText.StartsWith("1");
            if (isBuyer && reqNsrsbh != buyTaxCode)
            {
                throw new Exception("申请方纳税人识别号和购方税号不一致");
            }
            if (!isBuyer && reqNsrsbh != sellTaxCode)
            {
                throw new Exception("申请方纳税人识别号和销方税号不一致");
            }

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "gbk", null));
            XmlNode fpxt = xmlDocument.AppendChild(xmlDocument.CreateElement("FPXT"));
            XmlNode input = fpxt.AppendChild(xmlDocument.CreateElement("INPUT"));

            XmlElement version = xmlDocument.CreateElement("Version");
            version.InnerText = "2.0";
            input.AppendChild(version);


            XmlNode redInvReqBill = input.AppendChild(xmlDocument.CreateElement("RedInvReqBill"));
            // Apart from Kpjh, Sbbh and a generated ReqBillNo, fields are copied from the input; a
            // missing node other than Kprq makes SelectSingleNode return null and the InnerText
            // read throws.
            redInvReqBill.AppendChild(xmlDocument.CreateElement("ReqNsrsbh")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/ReqNsrsbh").InnerText;

            redInvReqBill.AppendChild(xmlDocument.CreateElement("Kpjh")).InnerText = skpxx.kpjh;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("Sbbh")).InnerText = skpxx.skpbh;
            string reqBillNo = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/ReqBillNo").InnerText;
            if (string.IsNullOrEmpty(reqBillNo))
            {
                // An empty bill number becomes the device number followed by a 12-digit
                // yyMMddHHmmss stamp, so two requests in the same second get the same number.
                reqBillNo = skpxx.skpbh + DateTime.Now.ToString("yyMMddHHmmss");
            }
            redInvReqBill.AppendChild(xmlDocument.CreateElement("ReqBillNo")).InnerText = reqBillNo;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("BillType")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/BillType").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("TypeCode")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/TypeCode").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("InvNo")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/InvNo").InnerText;
            XmlNode kprq = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/Kprq");
            if (kprq == null)
            {
                throw new Exception("上传XML中缺少Kprq字段");
            }
            redInvReqBill.AppendChild(xmlDocument.CreateElement("Kprq")).InnerText = kprq.InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("Szlb")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/Szlb").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("IsMutiRate")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/IsMutiRate").InnerText;
            // Date is parsed with the current culture and re-emitted as yyyy-MM-dd.
            DateTime date = DateTime.Parse(doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/Date").InnerText);
            redInvReqBill.AppendChild(xmlDocument.CreateElement("Date")).InnerText = date.ToString("yyyy-MM-dd");
            redInvReqBill.AppendChild(xmlDocument.CreateElement("BuyerName")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/BuyerName").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("BuyTaxCode")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/BuyTaxCode").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("SellerName")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/SellerName").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("SellTaxCode")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/SellTaxCode").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("Amount")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/Amount").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("TaxRate")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/TaxRate").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("Tax")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/Tax").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("ReqMemo")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/ReqMemo").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("SPBMBBH")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/SPBMBBH").InnerText;
            redInvReqBill.AppendChild(xmlDocument.CreateElement("SLBZ")).InnerText = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/SLBZ").InnerText;

            XmlNode redInvReqBillMx = redInvReqBill.AppendChild(xmlDocument.CreateElement("RedInvReqBillMx"));
            // InnerXml copies the detail lines verbatim so their GoodsMx nodes can be edited in
            // the new document.
            redInvReqBillMx.InnerXml = doc.SelectSingleNode("FPXT/INPUT/RedInvReqBill/RedInvReqBillMx").InnerXml;

            XmlNodeList goodsMxList = redInvReqBillMx.SelectNodes("GoodsMx");
            foreach (XmlNode goodsMx in goodsMxList)
            {
                XmlNode goodsName = goodsMx.SelectSingleNode("GoodsName");
                // Names already starting with "*" are left alone; others with a non-empty SPBM get
                // the GetFlbmjc text for that code prepended.
                if (!goodsName.InnerText.StartsWith("*"))
                {
                    XmlNode spbm = goodsMx.SelectSingleNode("SPBM");
                    if (!string.IsNullOrEmpty(spbm.InnerText))
                    {
                        goodsName.InnerText = Fpxx.GetFlbmjc(skpxx.nsrsbh, YYTaxDevice.InstallDirectory, spbm.InnerText) + goodsName.InnerText;
                    }
                }
            }

            string reply = transportXxb(xmlDocument.InnerXml, skpxx.nsrsbh, "9031");
            if (reply == "")
            {
                throw new Exception("局端返回上传结果出错，数据内容为空！");
            }
            return reply;
        }

        /// <summary>
        /// Requests information sheets for a date range and sheet number through op type 9032,
        /// using the download-specific post. The decoded reply must contain CODE "0000", otherwise
        /// MESS is thrown; a missing CODE or MESS node throws its own message. On success the raw
        /// reply XML is returned.
        /// </summary>
        public string DownloadXXB(string beginDate, string endDate, string xxbbh)
        {
            string request = string.Format("<?xml version=\"1.0\" encoding=\"GBK\"?><FPXT><INPUT><NSRSBH>{0}</NSRSBH><SBBH>{1}</SBBH><KPJH>{2}</KPJH><YQZT>N</YQZT><TKRQ_Q>{3}</TKRQ_Q><TKRQ_Z>{4}</TKRQ_Z><GFSH/><XFSH/><XXBBH>{5}</XXBBH><XXBFW>0</XXBFW><PAGENO>1</PAGENO><PAGESIZE/><Version>2.0</Version></INPUT></FPXT>", skpxx.nsrsbh, skpxx.skpbh, skpxx.kpjh, beginDate, endDate, xxbbh);
            string reply = transportXxb(request, skpxx.nsrsbh, "9032");
            if (reply == "")
            {
                throw new Exception("局端返回下载结果出错，数据内容为空！");
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(reply);
            XmlNode code = xmlDocument.SelectSingleNode("FPXT/OUTPUT/CODE");
            if (code == null)
            {
                throw new Exception("局端返回下载结果出错，不存在CODE节点");
            }
            if (code.InnerText != "0000")
            {
                XmlNode mess = xmlDocument.SelectSingleNode("FPXT/OUTPUT/MESS");
                if (mess == null)
                {
                    throw new Exception("局端返回下载结果出错，不存在MESS节点");
                }
                throw new Exception("局端返回下载结果出错，错误信息：" + mess.InnerText);
            }
            return reply;
        }

        /// <summary>
        /// Cancels an information sheet by number through GGFW_HZXXBCX. The reply is read directly
        /// as business XML, and a returncode other than "00" throws returnmsg.
        /// </summary>
        public void CancelXXB(string xxbbh)
        {
            // The identity is built as JDCFP, so it carries the hyfp serviceId.
            string technology = getTechnology(skpxx.nsrsbh, FPLX.JDCFP);
            string business = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><business comment=\"红字信息表撤销\" jkbbh=\"1.0\" id=\"GGFW_HZXXBCX\"><body><tyxx><nsrsbh>{0}</nsrsbh><sbbh>{1}</sbbh><sblx>00</sblx><rjlx>01</rjlx><rjxh>100000000000</rjxh></tyxx><ywxx><hzxxbbh>{2}</hzxxbbh></ywxx></body></business>", skpxx.nsrsbh, skpxx.skpbh, xxbbh);
            business = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(business));
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><root id=\"\"><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>{0}</context></root>", business);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string reply = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(reply);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(reply);
            string returnCode = xmlDocument.SelectSingleNode("business/body/tyxx/returncode").InnerText;
            if (returnCode != "00")
            {
                string returnMsg = xmlDocument.SelectSingleNode("business/body/tyxx/returnmsg").InnerText;
                throw new Exception(returnMsg);
            }
        }

        /// <summary>
        /// Looks up vehicle certificate data for a chassis number. sjs is computed on the device
        /// from the number before the request is built. On returncode "00" it returns wzhgzbh,
        /// fdjh, cpxh and jmmx in that order; any other code throws returnmsg.
        /// </summary>
        internal string[] CheckCjh(string cjh)
        {
            string technology = getTechnology(skpxx.nsrsbh, FPLX.JDCFP);
            string sjs = QCJHMSJS.Operate(skpxx.skpbh, skpkl, cjh);
            string business = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><business comment=\"查询车辆合格证信息\" jkbbh=\"1.0\" id=\"GGFW_CXCLHGZXX\"><body><tyxx><nsrsbh>{0}</nsrsbh><sbbh>{1}</sbbh><sblx>00</sblx><rjlx>01</rjlx><rjxh>100000000000</rjxh></tyxx><ywxx><clsbdhcjh>{2}</clsbdhcjh><wzhgzbh/><fpztbz>0</fpztbz><lzfpdm/><lzfphm/><sjs>{3}</sjs></ywxx></body></business>", skpxx.nsrsbh, skpxx.skpbh, cjh, sjs);
            business = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(business));
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><root id=\"\"><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>{0}</context></root>", business);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string reply = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(reply);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(reply);
            string returnCode = xmlDocument.SelectSingleNode("business/body/tyxx/returncode").InnerText;
            if (returnCode != "00")
            {
                string returnMsg = xmlDocument.SelectSingleNode("business/body/tyxx/returnmsg").InnerText;
                throw new Exception(returnMsg);
            }
            return new string[]
            {
                xmlDocument.SelectSingleNode("business/body/ywxx/wzhgzbh").InnerText,
                xmlDocument.SelectSingleNode("business/body/ywxx/fdjh").InnerText,
                xmlDocument.SelectSingleNode("business/body/ywxx/cpxh").InnerText,
                xmlDocument.SelectSingleNode("business/body/ywxx/jmmx").InnerText
            };
        }

        /// <summary>
        /// Sends caller-built XML unchanged as the used-car business content and throws with the
        /// server's returnmsg unless returncode is "00"; success returns nothing.
        /// </summary>
        internal void CheckEsc(string xml)
        {
            string technology = getTechnology(skpxx.nsrsbh, FPLX.ESC);
            string business = Convert.ToBase64String(Encoding.GetEncoding("GBK").GetBytes(xml));
            string businessContent = string.Format("<?xml version=\"1.0\" encoding=\"gbk\"?><root id=\"\"><digitalEnvelope>0</digitalEnvelope><zip>0</zip><context>{0}</context></root>", business);
            string tripPackage = getTripPackage(technology, businessContent);
            uploadLog(tripPackage);
            string reply = NisecSslNet.PostFileWrapper(certPassword, tripPackage);
            uploadLog(reply);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(reply);

            string returnCode = xmlDocument.SelectSingleNode("business/body/tyxx/returncode").InnerText;
            if (returnCode != "00")
            {
                string returnMsg = xmlDocument.SelectSingleNode("business/body/tyxx/returnmsg").InnerText;
                throw new Exception(string.Format("校验二手车发票开票信息失败，错误信息：{0}", returnMsg));
            }
        }

        /// <summary>
        /// Parsed upload-state reply: skph and nsrsbh from business/body, plus one name-to-value
        /// dictionary per group built from its data elements. Callers read only groupList[0].
        /// </summary>
        class UploadState
        {
            internal string skpbh;
            internal string nsrsbh;
            internal List<Dictionary<string, string>> groupList;

            /// <summary>
            /// LoadXml runs outside the try, so malformed XML propagates to the caller; only
            /// missing nodes, attributes or duplicate names inside the try are turned into a
            /// fallback group.
            /// </summary>
            internal void Load(string xml)
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xml);
                try
                {
                    XmlNode body = xmlDocument.SelectSingleNode("business/body");
                    skpbh = body.Attributes["skph"].Value;
                    nsrsbh = body.Attributes["nsrsbh"].Value;
                    XmlNodeList groups = xmlDocument.SelectNodes("business/body/group");
                    groupList = new List<Dictionary<string, string>>();
                    foreach (XmlNode groupNode in groups)
                    {
                        XmlNodeList dataNodes = groupNode.SelectNodes("data");
                        Dictionary<string, string> groupValues = new Dictionary<string, string>();
                        foreach (XmlNode dataNode in dataNodes)
                        {
                            string name = dataNode.Attributes["name"].Value;
                            string value = dataNode.Attributes["value"].Value;
                            // Dictionary.Add throws on a repeated name within one group, which
                            // also ends in the fallback path.
                            groupValues.Add(name, value);
                        }
                        groupList.Add(groupValues);
                    }
                }
                catch
                {
                    // On any parse failure the result is reported as returnCode "01", with an empty
                    // returnMessage. For paper and vehicle types DoUpload treats "01" as "not
                    // uploaded yet" and starts a new upload. groupList may already hold some
                    // groups, so this one may not be at index 0.
                    if (groupList == null)
                    {
                        groupList = new List<Dictionary<string, string>>();
                    }
                    Dictionary<string, string> groupValues = new Dictionary<string, string>();
                    groupValues.Add("returnCode", "01");
                    groupValues.Add("returnMessage", "");
                    groupList.Add(groupValues);
                }
            }

        }
    }
}
