using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using NLog;
using peldavik.windows.dzfp.Business.Parser;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.Net.MQ;

namespace peldavik.windows.dzfp.Business.Service
{
    /// <summary>
    /// Watches the folder the tax software writes its results to. For each result file it handles
    /// (IgnoreFile), an invoice issued is kept in the invoice history with the request it answers,
    /// the result goes back to the platform (ReturnMessageHelper, over the configured protocol),
    /// and the file is moved into the folder's "bak" subfolder.
    /// </summary>
    public abstract class AbstractFileListenerService : IService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly object locker = new object();
        private readonly ITaxResultParser<TaxMechResult> parser;
        private FileSystemWatcher watcher;

        /// <summary>
        /// The MQ service of the device whose results these are.
        /// </summary>
        protected RabbitMqService MqService { get; }

        protected AbstractFileListenerService(RabbitMqService mqService)
        {
            MqService = mqService;
            parser = InitTaxResultParser();
        }

        public List<string> ErrorMsg { get; set; } = new List<string>();

        protected abstract ITaxResultParser<TaxMechResult> InitTaxResultParser();

        protected abstract string GetOutputFolder();

        protected abstract bool IsSuccess(TaxMechResult invoiceResult);

        protected abstract bool IgnoreFile(string filename);

        protected abstract InvoiceReturnResult BuildInvoiceReturnResult(TaxMechResult taxMechResult, string content);

        protected abstract InvoiceHis BuildInvoiceHis(TaxMechResult taxMechResult, string content, InvoiceApply apply);

        public bool Start()
        {
            Stop();
            string folder = GetOutputFolder();
            if (string.IsNullOrEmpty(folder))
            {
                ErrorMsg.Add("开票结果文件夹为空");
                logger.Error(ErrorMsg[ErrorMsg.Count - 1]);
                return false;
            }
            // The tax software may not have made its result folder yet: it is made here, as the
            // request side makes its own.
            Directory.CreateDirectory(folder);
            watcher = new FileSystemWatcher(folder, "*.xml");
            watcher.Created += (sender, e) => Handle(e.FullPath);
            watcher.Renamed += (sender, e) => Handle(e.FullPath);
            watcher.EnableRaisingEvents = true;
            return true;
        }

        public bool Stop()
        {
            watcher?.Dispose();
            watcher = null;
            return true;
        }

        public bool StopWhenWindowClosed()
        {
            return Stop();
        }

        private void Handle(string file)
        {
            lock (locker)
            {
                if (IgnoreFile(Path.GetFileName(file)) || !File.Exists(file))
                {
                    return;
                }
                try
                {
                    string content = Read(file);
                    TaxMechResult result = parser.Parse(content);
                    if (IsSuccess(result))
                    {
                        InvoiceApply apply = Db.GetInstance().GetInvoiceApply(result.Fpqqlsh) ?? new InvoiceApply { Fpqqlsh = result.Fpqqlsh };
                        Db.GetInstance().SaveInvoiceHis(BuildInvoiceHis(result, content, apply));
                    }
                    var status = DataRepair.GetLastInoiceStatus();
                    if (status != null && status.Fpqqlsh == result.Fpqqlsh)
                    {
                        status.IsInoiceOpened = true;
                        DataRepair.SaveInvoiceStatus(status);
                    }
                    new ReturnMessageHelper().SendReturnMessage(BuildInvoiceReturnResult(result, content), new Dictionary<string, object> { { "fpqqlsh", result.Fpqqlsh } });
                    string bak = Path.Combine(Path.GetDirectoryName(file), "bak");
                    Directory.CreateDirectory(bak);
                    string moved = Path.Combine(bak, Path.GetFileName(file));
                    File.Delete(moved);
                    File.Move(file, moved);
                    logger.Info("开票结果已处理：" + file + "，结果：" + result.Returncode);
                }
                catch (Exception ex)
                {
                    logger.Error("开票结果处理失败：" + file + "，" + ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// The file's text, in the encoding its XML declaration names; the tax software may still be
        /// writing it, so a file that can't be read yet is tried again for up to five seconds.
        /// </summary>
        private static string Read(string file)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    var doc = XDocument.Load(file);
                    return doc.Declaration + doc.ToString();
                }
                catch (Exception) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
