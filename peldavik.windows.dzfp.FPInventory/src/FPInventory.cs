/*
 * Builds an invoice inventory report for the inserted tax device and posts it as JSON to a
 * configured web endpoint. FPInventory.GetFPInventory first checks that the requested taxpayer
 * number matches the device, then GetFPDetails walks five invoice kinds. For each kind it gathers
 * invoice codes, number ranges for both zfbz states, and device stock ranges.
 * GetInvoiceInventoryFromDB.GetInstance picks a database reader by device type:
 * GetInvoiceInventoryHX or GetInvoiceInventoryBW. Both run SQL over local invoice tables and share
 * FpHmSection, which turns sorted invoice numbers into contiguous ranges. Every outcome, including
 * mismatch and exceptions, is reported through SendFPInventoryDatas.
 */
using Hxzt;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Enums;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.GatherEinvoice;
using peldavik.windows.dzfp.HXDBReader;
using peldavik.windows.dzfp.Net.Rest;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.FPInventory
{
    public class FPInventory
    {
        /// <summary>
        /// Envelope serialized as the request body: code "0000" with datas on success, "9999" with
        /// only msg on failure, in which case datas stays null.
        /// </summary>
        private struct ReturnBody
        {
            [JsonProperty("code")]
            public string code;
            [JsonProperty("msg")]
            public string msg;
            [JsonProperty("datas")]
            public Datas datas;
        }


        public class Datas
        {
            [JsonProperty("inventories")]
            public List<Inventories> inventories;
        }

        /// <summary>
        /// One inventory entry per invoice kind, carrying the request's identifiers and dates plus
        /// all ranges found for that kind.
        /// </summary>
        public class Inventories
        {
            [JsonProperty("pdr")]
            public string pdr;
            [JsonProperty("nsrsbh")]
            public string nsrsbh;
            [JsonProperty("taxMechCode")]
            public string taxMechCode;
            [JsonProperty("invoiceType")]
            public string invoiceType;
            [JsonProperty("inventoryDateBegin")]
            public string inventoryDateBegin;
            [JsonProperty("inventoryDateEnd")]
            public string inventoryDateEnd;
            [JsonProperty("details")]
            public List<InvoiceRangeItem> details;
        }

        /// <summary>
        /// A contiguous block of invoice numbers; type is 2 or 3 for database ranges (by zfbz) and
        /// 4 for device stock ranges.
        /// </summary>
        public class InvoiceRangeItem
        {
            [JsonProperty("startNo")]
            public string startNo;
            [JsonProperty("endNo")]
            public string endNo;
            [JsonProperty("amount")]
            public int amount;
            [JsonProperty("type")]
            public int type;

            /// <summary>
            /// Recomputes amount as an inclusive count and overwrites the field, e.g. startNo
            /// "00000010", endNo "00000012" gives 3; int.Parse throws on null or non-numeric
            /// numbers.
            /// </summary>
            public int getAmount()
            {
                amount = (int.Parse(endNo) - int.Parse(startNo)) + 1;
                return amount;
            }
        }

        public static SQLiteHelper helper = null;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Posts the JSON with a sign header; any nonzero result from NetHelper.RepeatExecute
        /// counts as failure, and the response text is not inspected.
        /// </summary>
        public static bool SendFPInventoryDatas(string strData)
        {
            RestRequest request = new RestRequest(AppConfigHelper.GetInstance().NetAddr["sendInventory"].Url, Method.POST);
            request.AddHeader("sign", SignUtils.Sign(null));
            request.AddParameter("application/json", strData, ParameterType.RequestBody);
            // The 3 and base URL are handed to NetHelper unchanged; only the return code decides
            // the bool.
            if 
                (NetHelper.RepeatExecute(request, out string response, 3, AppConfigHelper.GetInstance().GetBaseUrl()) != 0)
            {
                logger.Warn("SendFPInventoryDatas fail");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the same three-stage collection for each invoice kind in fplxes, so the result
        /// always has one entry per kind, even when every detail list is empty.
        /// </summary>
        private static List<Inventories> GetFPDetails(GetCurFpInventoryInfo context)
        {
            GetInvoiceInventoryFromDB getInvoiceInventoryFromDB = GetInvoiceInventoryFromDB.GetInstance();

            // Widens the day-only request dates to whole-day bounds, e.g. begin "2020-01-01"
            // becomes "2020-01-01 00:00:00"; an empty date becomes null, which the readers treat
            // as no lower bound.
            string tsqsrq = string.IsNullOrEmpty(context.inventoryDateBegin) ? null : (context.inventoryDateBegin + " 00:00:00");
            string tzzrq = string.IsNullOrEmpty(context.inventoryDateEnd) ? null : (context.inventoryDateEnd + " 23:59:59");

            List<Inventories> inventoriesList = new List<Inventories>();
            FPLX[] fplxes = new FPLX[]{ FPLX.DzfpZy,FPLX.Dzfp,FPLX.Zyfp,FPLX.Ptfp,FPLX.Jdc };
            // Device stock is read once, before the loop, and then filtered per kind by GetBQSY.
            var allInvVolumeApps = AbstractTaxDevice.GetTaxDevice().GetFpStock();
            foreach (FPLX fplx in fplxes)
            {
                Inventories inventories = new Inventories();
                // The code list feeds both range queries below, so a kind with no codes yields no
                // database ranges.
                List<string> fpdmList = getInvoiceInventoryFromDB.GetFPDMList(tsqsrq, tzzrq, fplx);
                List<InvoiceRangeItem> invoiceRangeItemListZX = getInvoiceInventoryFromDB.GetFPHMDuans(tsqsrq, tzzrq, false, fplx, fpdmList);
                List<InvoiceRangeItem> invoiceRangeItemListZF = getInvoiceInventoryFromDB.GetFPHMDuans(tsqsrq, tzzrq, true, fplx, fpdmList);
                inventories.details = new List<InvoiceRangeItem>();
                inventories.details.AddRange(invoiceRangeItemListZX);
                inventories.details.AddRange(invoiceRangeItemListZF);
                // Stock ranges are added only when the kind's integer value has a name in
                // FpstockInoiceType and the device returned at least one stock entry.
                if (GetInvoiceInventoryFromDB.FpstockInoiceType.TryGetValue((int)fplx, out string invoiceTypeName)&&allInvVolumeApps!=null&& allInvVolumeApps.Count>0) {

                    var stockList = GetInvoiceInventoryFromDB.GetBQSY(allInvVolumeApps, invoiceTypeName);
                    inventories.details.AddRange(stockList);
                }
                inventories.pdr = context.pdr;
                // invoiceType is the enum's integer value as text, the same key used for the
                // FpstockInoiceType lookup.
                inventories.invoiceType = ((int)fplx).ToString();
                inventories.nsrsbh = context.nsrsbh;
                inventories.taxMechCode = context.taxMechCode;
                inventories.inventoryDateBegin = context.inventoryDateBegin;
                inventories.inventoryDateEnd = context.inventoryDateEnd;
                inventoriesList.Add(inventories);
            }
            return inventoriesList;
        }

        /// <summary>
        /// Never throws: the mismatch path, the success path and the catch each send exactly one
        /// report, and a failed send is only logged by SendFPInventoryDatas.
        /// </summary>
        public static void GetFPInventory(GetCurFpInventoryInfo context)
        {
            logger.Info("开始进行发票盘点");
            ReturnBody returnBody = new ReturnBody();
            logger.Info("context.inventoryDateBegin:" + context.inventoryDateBegin + ",context.inventoryDateEnd:" + context.inventoryDateEnd);
            string strbody;
            try
            {
                YYDeviceInfo.GetDeviceName();
                string deviceNsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
                // A request for a taxpayer other than the inserted device ends with a "9999"
                // report and no database queries.
                if (deviceNsrsbh != context.nsrsbh)
                {
                    logger.Info("GetFPInventory 请求的纳税人识别号与插入的税盘不一致,当前税号为:" + deviceNsrsbh + ",请求税号为" + context.nsrsbh);
                    returnBody.code = "9999";
                    returnBody.msg = "请求的纳税人识别号与插入的税盘不一致";
                    strbody = JsonConvert.SerializeObject(returnBody);
                    SendFPInventoryDatas(strbody);
                    return;
                }
                List<Inventories> inventoryDataList = GetFPDetails(context);
                returnBody.code = "0000";
                returnBody.msg = "成功";
                returnBody.datas = new Datas();
                returnBody.datas.inventories = inventoryDataList;
                //调用webapi发送发票盘点数据
                strbody = JsonConvert.SerializeObject(returnBody);
                logger.Info("GetFPInventory strbody:" + strbody);
                SendFPInventoryDatas(strbody);
            }
            catch (Exception ex)
            {
                // When helper is set, the database is closed before the error report so a failed
                // run does not leave it open.
                if (helper != null)
                {
                    ModelData.CloseDatabase();
                }
                logger.Error("发票盘点异常:" + ex.Message + "," + ex.StackTrace);
                returnBody.code = "9999";
                returnBody.msg = "发票盘点出现错误";
                strbody = JsonConvert.SerializeObject(returnBody);
                SendFPInventoryDatas(strbody);
            }
            logger.Info("发票盘点完成");
        }
    }
    /// <summary>
    /// Base for the per-device database readers; the constructor captures the database path,
    /// taxpayer number and device ID once per instance.
    /// </summary>
    public abstract class GetInvoiceInventoryFromDB
    {
        protected string DBFileName { get; set; }
        protected string Nsrsbh { get; set; }
        protected string Skpbh { get; set; }
        protected NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        protected GetInvoiceInventoryFromDB()
        {
            string softFolder = AppConfigHelper.GetInstance().Setting.SoftFolder;
            DBFileName = DBHelper.FindDBFile(softFolder);

            Nsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
            Skpbh = AbstractTaxDevice.GetTaxDevice().TaxDeviceID;
        }

        /// <summary>
        /// Returns a new reader on each call, chosen by the current device type; unsupported types
        /// throw, which GetFPInventory turns into an error report.
        /// </summary>
        public static GetInvoiceInventoryFromDB GetInstance()
        {
            Contract.Enums.DeviceType deviceType = AbstractTaxDevice.GetDeviceType();
            switch (deviceType)
            {
                case Contract.Enums.DeviceType.航信金税卡接口:
                    {
                        return new GetInvoiceInventoryHX();
                    }
                case Contract.Enums.DeviceType.百旺金税卡接口:
                case Contract.Enums.DeviceType.百旺服务器模式接口:
                    {
                        return new GetInvoiceInventoryBW();
                    }
                default:
                    {
                        throw new Exception(string.Format("暂不支持此税控设备发票盘点：{0}", deviceType));
                    }
            }
        }

        /// <summary>
        /// Names matched against InvVolumeApp.FPLX in GetBQSY; keys are the integer values of FPLX.
        /// </summary>
        public static Dictionary<int, string> FpstockInoiceType = new Dictionary<int, string>()
        {
            { 1,"增值税电子普通发票"},
            { 2,"增值税电子专用发票"},
            { 3,"增值税普通发票"} ,
            { 4,"增值税专用发票"} ,
            { 5,"机动车销售统一发票"}

        };
        /// <summary>
        /// Splits an ascending list of invoice numbers into contiguous ranges, padding each bound
        /// to eight digits. For ["00000001","00000002","00000003","00000007"] it yields
        /// 00000001–00000003 (amount 3) and 00000007–00000007 (amount 1). An empty list yields
        /// none. Input must already be sorted, which the callers' order by fphm provides.
        /// </summary>
        public static List<FPInventory.InvoiceRangeItem> FpHmSection(List<string> fphmList, int type)
        {
            List<FPInventory.InvoiceRangeItem> invoiceRanges = new List<FPInventory.InvoiceRangeItem>();
            FPInventory.InvoiceRangeItem invoiceRange = new FPInventory.InvoiceRangeItem();
            // -1 means no range is open, so the current number starts a new one.
            int icounter = -1;
            for (int i = 0; i < fphmList.Count; i++)
            {
                var currentfphm = int.Parse(fphmList[i]);
                if (icounter == -1)
                {
                    invoiceRange.startNo = (currentfphm.ToString()).PadLeft(8, '0');
                    icounter = 0;
                }
                // The last number always closes the open range, which may be a single number.
                if (i == fphmList.Count - 1)
                {
                    invoiceRange.endNo = currentfphm.ToString().PadLeft(8, '0');
                    invoiceRange.type = type;
                    invoiceRange.getAmount();
                    invoiceRanges.Add(invoiceRange);
                    break;
                }
                var nextfphm = int.Parse(fphmList[i + 1]);
                // Any gap other than exactly one closes the range at the current number; a
                // repeated number (gap 0) also closes it.
                if ((nextfphm - currentfphm) != 1)
                {
                    invoiceRange.endNo = (currentfphm.ToString()).PadLeft(8, '0');
                    invoiceRange.type = type;
                    invoiceRange.getAmount();
                    invoiceRanges.Add(invoiceRange);
                    invoiceRange = new FPInventory.InvoiceRangeItem();
                    icounter = -1;
                }
            }
            return invoiceRanges;
        }

        /// <summary>
        /// Turns each device stock batch whose FPLX text equals fplx into a range; amount is taken
        /// from RemainNums rather than computed from the bounds.
        /// </summary>
        public static List<FPInventory.InvoiceRangeItem> GetBQSY(List<InvVolumeApp> invVolumeApps, string fplx)
        {
            var volumes = invVolumeApps.Where(p => p.FPLX == fplx);//取发票批次
            List<FPInventory.InvoiceRangeItem> invList = new List<FPInventory.InvoiceRangeItem>();
            foreach (var volume in volumes)
            {

                FPInventory.InvoiceRangeItem invoiceRange = new FPInventory.InvoiceRangeItem();
                invoiceRange.startNo = volume.FPHMStart.PadLeft(8, '0');
                invoiceRange.endNo = volume.FPHMEnd.PadLeft(8, '0');
                invoiceRange.amount = volume.RemainNums;
                invoiceRange.type = 4;
                invList.Add(invoiceRange);
            }
            return invList;
        }

        /// <summary>
        /// Maps zfbz to the range type: true gives 3, false gives 2.
        /// </summary>
        protected static int GetInvoiceRangeItemType(bool zfbz)
        {
            int type = 0;
            if (zfbz == true)
            {
                type = 3;
            }
            else
            {
                type = 2;
            }
            return type;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a single-quoted SQL literal; null stays
        /// null.
        /// </summary>
        protected static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns distinct invoice codes for one kind, dated up to zzrq and, if qsrq is set, from
        /// qsrq.
        /// </summary>
        public abstract List<string> GetFPDMList(string qsrq, string zzrq, peldavik.windows.dzfp.Contract.Models.FPLX fpzl);

        /// <summary>
        /// Returns number ranges per code for one zfbz state, built by FpHmSection; ranges for all
        /// codes are concatenated in code order.
        /// </summary>
        public abstract List<FPInventory.InvoiceRangeItem> GetFPHMDuans(string qsrq, string zzrq, bool zfbz, FPLX fpzl, List<string> listFpdm);
    }

    public class GetInvoiceInventoryHX : GetInvoiceInventoryFromDB
    {
        /// <summary>
        /// Returns null when the database file is missing, before ModelData is called.
        /// </summary>
        private DataTable GetDatatable(string sql, string nsrsbh, string skpbh)
        {
            if (!System.IO.File.Exists(DBFileName))
            {
                logger.Error("JDCTB.GetHX.DB NotExist: " + DBFileName);
                return null;
            }
            return ModelData.GetHxDatatable(sql, DBFileName, nsrsbh, skpbh);
        }

        /// <summary>
        /// Kinds without an entry in GatherHXNormalInvoice.HXInvoiceType return an empty list,
        /// which also skips the range queries in GetFPDetails.
        /// </summary>
        public override List<string> GetFPDMList(string qsrq, string zzrq, peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            if (!GatherHXNormalInvoice.HXInvoiceType.TryGetValue((int)fplx, out string hxInvoiceType))
            {
                logger.Info(string.Format("航信数据库不存在此类型：{0}", fplx));
                return new List<string>();
            }
            List<string> fpdmList = new List<string>();
            try
            {

                string strqsrq = string.IsNullOrEmpty(qsrq) ? "" : " kprq>='" + EscapeSqlText(qsrq) + "' and ";
                // With no begin date the where clause is only the upper bound; hxInvoiceType is
                // inserted without escaping.
                string selectSQL = string.Format(" select distinct(fpdm) from  xxfp where {0} kprq<='{1}' and fpzl like '{2}'  ;", new object[] { strqsrq, EscapeSqlText(zzrq), hxInvoiceType });
                logger.Info("HXGetFPDMList selectSQL:" + selectSQL);
                DataTable dt;
                dt = GetDatatable(selectSQL, Nsrsbh, Skpbh);
                foreach (DataRow item in dt.Rows)
                {

                    string fpdm = item["fpdm"].ToString().Trim();
                    // Codes are trimmed and de-duplicated again in code, in addition to the
                    // query's distinct.
                    if (!fpdmList.Contains(fpdm))
                    {
                        fpdmList.Add(fpdm);
                        logger.Info("fpdm:" + fpdm);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("HXGetFPDMList ex:" + ex.Message + "," + ex.StackTrace);
            }
            return fpdmList;
        }

        /// <summary>
        /// Exceptions are logged and the ranges gathered before the failure are returned.
        /// </summary>
        public override List<FPInventory.InvoiceRangeItem> GetFPHMDuans(string qsrq, string zzrq, bool zfbz, FPLX fplx, List<string> listFpdm)
        {

            if (!GatherHXNormalInvoice.HXInvoiceType.TryGetValue((int)fplx, out string hxInvoiceType))
            {
                logger.Info(string.Format("航信数据库不存在此类型：{0}", fplx));
                return new List<FPInventory.InvoiceRangeItem>();
            }
            int type = GetInvoiceRangeItemType(zfbz);
            List<FPInventory.InvoiceRangeItem> invoiceRanges = new List<FPInventory.InvoiceRangeItem>();

            try
            {
                string strqsrq = string.IsNullOrEmpty(qsrq) ? "" : " kprq>='" + EscapeSqlText(qsrq) + "' and ";
                foreach (var fpdm in listFpdm)
                {
                    // zfbz.GetHashCode() gives 1 for true and 0 for false, matching the zfbz
                    // column value.
                    string selectSQL = string.Format(" select fphm from  xxfp where {0} kprq<='{1}' and fpzl like '{2}' and fpdm like'{3}' and zfbz={4} order by fphm;", new object[] { strqsrq, EscapeSqlText(zzrq), hxInvoiceType, EscapeSqlText(fpdm), zfbz.GetHashCode() });
                    logger.Info("HXGetFPHMDuans selectSQL:" + selectSQL);
                    DataTable dt = GetDatatable(selectSQL, Nsrsbh, Skpbh);
                    List<string> fphmList = new List<string>();
                    foreach (DataRow item in dt.Rows)
                    {
                        fphmList.Add(item["fphm"].ToString());
                    }
                    invoiceRanges.AddRange(FpHmSection(fphmList, type));

                }

            }
            catch (Exception ex)
            {
                logger.Error("HXGetFPHMDuans ex:" + ex.Message + "," + ex.StackTrace);
            }

            return invoiceRanges;
        }
    }
    /// <summary>
    /// Reader for the other supported device types; queries go through BWDBHelper with the software
    /// folder instead of a database file path.
    /// </summary>
    public class GetInvoiceInventoryBW : GetInvoiceInventoryFromDB
    {
        /// <summary>
        /// Set once by the static constructor and read by both query methods to choose the date
        /// comparison form.
        /// </summary>
        private static BWVersion BWSoftVersion;

        public override List<string> GetFPDMList(string qsrq, string zzrq, peldavik.windows.dzfp.Contract.Models.FPLX fpzl)
        {
            if (!GatherNormalBW.BWinvoiceType.TryGetValue((int)fpzl, out string bwInvoiceType))
            {
                logger.Info(string.Format("百望数据库不存在此类型：{0}", fpzl));
                return new List<string>();
            }
            List<string> fpdmList = new List<string>();
            try
            {
                string strqsrq = string.Empty;
                string zzrqstr = string.Empty;
                if (BWSoftVersion == BWVersion.V1)
                {
                    // For the V1 version, kprq is compared as a day number. The bound is
                    // converted with SQLite's julianday minus 2415018.5 so both sides use the same
                    // scale. Other versions compare the date text directly.
                    strqsrq = string.IsNullOrEmpty(qsrq) ? "" : (" kprq>=(julianday( '" + EscapeSqlText(qsrq) + "' )-2415018.5) and ");
                    zzrqstr = " (julianday('" + EscapeSqlText(zzrq) + "')-2415018.5 ) ";
                }
                else
                {
                    strqsrq = string.IsNullOrEmpty(qsrq) ? "" : " kprq>='" + EscapeSqlText(qsrq) + "' and ";
                    zzrqstr = " '" + EscapeSqlText(zzrq) + "' ";
                }

                // bwInvoiceType is inserted without escaping; the dates arrive already escaped in
                // strqsrq and zzrqstr.
                string selectSQL = " select distinct(fpdm) from  zzs_fpkj  where " + strqsrq + "  kprq<=" + zzrqstr + " and  fpzl_dm like '" + bwInvoiceType + "' ;";
                logger.Info("BWGetFPDMList selectSQL:" + selectSQL);
                DataTable dt;
                string softFolder = AppConfigHelper.GetInstance().Setting.SoftFolder;
                string nsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
                string skpbh = AbstractTaxDevice.GetTaxDevice().TaxDeviceID;
                // Folder, taxpayer number and device ID are read fresh here rather than from the
                // values captured by the base constructor.
                dt = GetDatatable(selectSQL, softFolder, nsrsbh, skpbh);
                // A failed query yields an empty list rather than an exception.
                if (dt == null)
                {
                    return fpdmList;
                }
                foreach (DataRow item in dt.Rows)
                {

                    string fpdm = item["fpdm"].ToString().Trim();
                    if (!fpdmList.Contains(fpdm))
                    {
                        fpdmList.Add(fpdm);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("BWGetFPDMList ex:" + ex.Message + "," + ex.StackTrace);
            }
            return fpdmList;
        }

        /// <summary>
        /// Same flow as the other reader, but zfbz is expressed through FPZT values: 2, 3 or 4 for
        /// true and 0 or 1 for false.
        /// </summary>
        public override List<FPInventory.InvoiceRangeItem> GetFPHMDuans(string qsrq, string zzrq, bool zfbz, FPLX fpzl, List<string> listFpdm)
        {
            if (!GatherNormalBW.BWinvoiceType.TryGetValue((int)fpzl, out string bwInvoiceType))
            {
                logger.Info(string.Format("百望数据库不存在此类型：{0}", fpzl));
                return new List<FPInventory.InvoiceRangeItem>();
            }
            int type = GetInvoiceRangeItemType(zfbz);
            List<FPInventory.InvoiceRangeItem> invoiceRanges = new List<FPInventory.InvoiceRangeItem>();

            try
            {
                string qsrqstr = string.Empty;
                string zzrqstr = string.Empty;
                if (BWSoftVersion == BWVersion.V1)
                {
                    qsrqstr = string.IsNullOrEmpty(qsrq) ? "" : " kprq>=(julianday( '" + EscapeSqlText(qsrq) + "' )-2415018.5) and";
                    zzrqstr = " (julianday('" + EscapeSqlText(zzrq) + "')-2415018.5 ) ";
                }
                else
                {
                    // Outside V1 the lower bound is added even when qsrq is empty, unlike
                    // GetFPDMList.
                    qsrqstr = "kprq >= '" + EscapeSqlText(qsrq) + "' and ";
                    zzrqstr = " '" + EscapeSqlText(zzrq) + "' ";
                }
                foreach (var fpdm in listFpdm)
                {
                    string selectSQL;
                    if (zfbz == true)
                    {
                        selectSQL = " select fphm from  zzs_fpkj where " + qsrqstr + @" kprq<=" + zzrqstr + " and fpzl_dm like'" + bwInvoiceType + "' and fpdm like'" + EscapeSqlText(fpdm) + "' and (FPZT like'2' or FPZT like'3' or FPZT like'4' ) order by fphm;";


                    }
                    else
                    {
                        selectSQL = " select fphm from  zzs_fpkj where " + qsrqstr + @" kprq<=" + zzrqstr + " and fpzl_dm like'" + bwInvoiceType + "' and fpdm like'" + EscapeSqlText(fpdm) + "' and (FPZT like'0' or FPZT like'1') order by fphm;";
                    }
                    logger.Info("BWGetFPHMDuans selectSQL:" + selectSQL);
                    DataTable dt;
                    string softFolder = AppConfigHelper.GetInstance().Setting.SoftFolder;
                    string nsrsbh = AbstractTaxDevice.GetTaxDevice().Nsrsbh;
                    string skpbh = AbstractTaxDevice.GetTaxDevice().TaxDeviceID;
                    dt = GetDatatable(selectSQL, softFolder, nsrsbh, skpbh);
                    // The first failed query ends the loop, returning only ranges for codes
                    // already processed.
                    if (dt == null)
                    {
                        return invoiceRanges;
                    }
                    List<string> fphmList = new List<string>();
                    foreach (DataRow item in dt.Rows)
                    {
                        fphmList.Add(item["fphm"].ToString());
                    }
                    invoiceRanges.AddRange(FpHmSection(fphmList, type));

                }

            }
            catch (Exception ex)
            {
                logger.Error("BWGetFPHMDuans ex:" + ex.Message + "," + ex.StackTrace);
            }

            return invoiceRanges;
        }

        /// <summary>
        /// Returns null when BWDBHelper.QueryTable reports failure, so callers must check before
        /// reading rows.
        /// </summary>
        private DataTable GetDatatable(string sql, string dir, string nsrsbh, string skpbh)
        {
            if (!peldavik.windows.dzfp.BWDBReader.BWDBHelper.QueryTable(sql, dir, nsrsbh, skpbh, out DataTable datatable))
            {
                logger.Info("QueryTable false");
                return null;
            }
            return datatable;
        }

        /// <summary>
        /// Runs once, on first use of the class, so a version change takes effect only after a
        /// restart; the returned filename is discarded.
        /// </summary>
        static GetInvoiceInventoryBW()
        {
            string filename;
            BWSoftVersion = AppConfigHelper.GetInstance().GetBWSoftVersionAndDBfilename(AppConfigHelper.GetInstance().Setting.SoftFolder, out filename);
        }
    }
}
