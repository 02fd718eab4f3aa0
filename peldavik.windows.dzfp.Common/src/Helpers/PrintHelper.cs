/*
 * Picks the configured printer for an invoice type and inspects its Windows print queue before
 * printing. GetPrintName maps FPLX to a printer name from AppConfigHelper's PrintSetting.
 * ExistPrintJob and ExistPrintProblem look that queue up through GetPrintQueue, which merges local
 * queues with network printers found among the installed printers. They report in a PrinterStatus,
 * with Status "7" for pending jobs or "4" for queue problems.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Contract.Models.PrintModel;
using peldavik.windows.dzfp.Contract.Repository;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class PrintHelper
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();


        public static string GetPrintName(this FPLX fplx, bool hasQD)
        {
            PrintSetting settings = AppConfigHelper.GetInstance().Setting.PrintSetting;
            // With hasQD, only Ptfp and Zyfp map to the PTQD and ZPQD printer names; every other
            // type throws below.
            if (!hasQD)
            {
                switch (fplx)
                {
                    case FPLX.Ptfp:
                    case FPLX.JsFp:
                        return settings.PrinterName;
                    case FPLX.Zyfp:
                    case FPLX.Cpy_ZY:
                        return settings.PrinterNameZP;
                    case FPLX.Jdc:
                        return settings.PrinterNameJDC;
                    case FPLX.Cpy:
                    case FPLX.Cpy_Js:
                    case FPLX.Cpy_Dz:
                    case FPLX.DzfpZy:
                    default:
                        {
                            // Esc has no case of its own, so it reaches default and is picked out
                            // here; every other unlisted type uses the general printer.
                            if (fplx == FPLX.Esc)
                            {
                                return settings.PrinterNameESC;
                            }

                            return settings.PrinterName;
                        };
                }
            }
            else
            {
                switch (fplx)
                {
                    case FPLX.Ptfp:
                        return settings.PrinterNamePTQD;
                    case FPLX.Zyfp:
                        return settings.PrinterNameZPQD;
                    default:
                        throw new Exception("不支持该类型发票的打印");
                }
            }
        }


        public static bool ExistPrintJob(string printName, out PrinterStatus errorStatus)
        {
            string message = "";
            try
            {

                // An unknown printer name gives a null queue, so Refresh throws and the catch
                // reports false with an empty status.
                PrintQueue queue = GetPrintQueue(printName);
                queue.Refresh();
                // Any job at all in the queue counts as blocking, whatever its state.
                if (queue.GetPrintJobInfoCollection().Count() > 0)
                {
                    message += "批量打印任务启动失败，请查看打印机队列是否存在异常";
                    logger.Info("ExistPrintJob true");
                    errorStatus = new PrinterStatus { Status = "7", Msg = message };
                    return true;
                }
                else
                {
                    logger.Info("ExistPrintJob false");
                    errorStatus = new PrinterStatus();
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as no pending job, so callers carry on as if the
                // queue were empty.
                logger.Error("ExistPrintJob:" + ex.Message + Environment.NewLine + ex.StackTrace);
                errorStatus = new PrinterStatus();
                return false;
            }

        }

        public static bool ExistPrintProblem(string printName, out PrinterStatus errorStatus)
        {
            try
            {
                errorStatus = new PrinterStatus();
                string message = string.Empty;
                PrintQueue queue = GetPrintQueue(printName);
                SpotTroubleUsingQueueAttributes(ref message, queue);
                logger.Info("SpotTroubleUsingQueueAttributes:" + message);
                // Status is "4" even when no problem is found; only the return value tells, and it
                // is true only when at least one flag text was appended.
                errorStatus.Status = "4";
                errorStatus.Msg = message;
                if (string.IsNullOrEmpty(message))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                logger.Error("获取打印机状态异常，message:" + ex.Message+ Environment.NewLine + "stacktrace:" + ex.StackTrace);
                // Unlike ExistPrintJob, a failure keeps the exception message in Msg while still
                // returning false.
                errorStatus = new PrinterStatus { Msg = ex.Message, Status = "4" };
                return false;
            }
        }//将值付给errorStatus

        /// <summary>
        /// Builds a fresh LocalPrintServer and queue list on every call, so each check reads the
        /// current printer configuration.
        /// </summary>
        private static PrintQueue GetPrintQueue(string printName)
        {
            LocalPrintServer server = new LocalPrintServer();
            PrintQueueCollection queues = server.GetPrintQueues();
            List<string> printerNames = GetPrintersWinSever();
            List<string> queueNames = queues.Select(a => a.FullName).ToList();
            foreach (string item in printerNames)
            {
                // Every installed name missing from the local FullName list is taken to be of the
                // \\server\queue form; e.g. \\srv\hp splits at index 5 into server \\srv and queue
                // hp.
                if (!queueNames.Contains(item))
                {
                    // A network printer is named \\server\queue: its server is asked for that queue.
                    int split = item.LastIndexOf('\\');
                    PrintServer networkServer = new PrintServer(item.Substring(0, split));
                    queues.Add(networkServer.GetPrintQueue(item.Substring(split + 1)));
                }
            }

            // Matching is by exact FullName; if nothing matches, null is returned.
            return queues.FirstOrDefault(x => x.FullName == printName);
        }


        private static List<string> GetPrintersWinSever()
        {
            System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();
            List<string> fPrinters = new List<string>();
            // Copies the names from InstalledPrinters into a list so GetPrintQueue can compare
            // them with queue names.
            foreach (string fPrinter in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                fPrinters.Add(fPrinter);
            }
            return fPrinters;
        }
        internal static void SpotTroubleUsingQueueAttributes(ref string statusReport, PrintQueue pq)
        {
            // Each set flag appends its text to whatever statusReport already holds, with no
            // separator, so several problems run together in one string; an unchanged string means
            // none of these flags is set.
            if ((pq.QueueStatus & PrintQueueStatus.PaperProblem) == PrintQueueStatus.PaperProblem)
                statusReport += "打印机中的纸张导致未指定的错误情况";


            if ((pq.QueueStatus & PrintQueueStatus.DoorOpen) == PrintQueueStatus.DoorOpen)
                statusReport +=  "打印机上的门已打开" ;

            if ((pq.QueueStatus & PrintQueueStatus.Error) == PrintQueueStatus.Error)
                statusReport += "由于错误情况，打印机无法打印" ;

            if ((pq.QueueStatus & PrintQueueStatus.NotAvailable) == PrintQueueStatus.NotAvailable)
                statusReport += "状态信息不可用" ;

            if ((pq.QueueStatus & PrintQueueStatus.Offline) == PrintQueueStatus.Offline)
                statusReport += "打印机处于脱机状态" ;

            if ((pq.QueueStatus & PrintQueueStatus.OutOfMemory) == PrintQueueStatus.OutOfMemory)
                statusReport += "打印机无可用内存" ;

            if ((pq.QueueStatus & PrintQueueStatus.PaperOut) == PrintQueueStatus.PaperOut)
                statusReport += "打印机中没有或已用完当前打印作业所需的纸张类型" ;

            if ((pq.QueueStatus & PrintQueueStatus.OutputBinFull) == PrintQueueStatus.OutputBinFull)
                statusReport += "打印机的输出纸盒已满 " ;

            if ((pq.QueueStatus & PrintQueueStatus.PaperJam) == PrintQueueStatus.PaperJam)
                statusReport += "打印机卡纸";

            if ((pq.QueueStatus & PrintQueueStatus.Paused) == PrintQueueStatus.Paused)
                statusReport += "打印队列已暂停" ;

            if ((pq.QueueStatus & PrintQueueStatus.UserIntervention) == PrintQueueStatus.UserIntervention)
                statusReport += "打印机要求通过用户操作来更正错误情况";
        }

    }




}
