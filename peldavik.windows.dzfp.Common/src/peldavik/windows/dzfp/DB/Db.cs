using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.DB
{
    /// <summary>
    /// The client's local store, clientdb.dll in the config folder (a SQLite file): the invoice
    /// requests, the invoices issued and the return messages sent to the platform.
    /// </summary>
    public class Db
    {
        private static readonly object locker = new object();
        private static Db instance;
        private readonly string connectionString;

        public static Db GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new Db(Path.Combine(ConfigFileHelper.ConfigFolder(), "clientdb.dll"));
                }
                return instance;
            }
        }

        private Db(string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The config folder is written with '\'; SQLite opens the file itself, so the path is
            // given in this system's separators.
            connectionString = new SqliteConnectionStringBuilder { DataSource = file.Replace('\\', Path.DirectorySeparatorChar) }.ToString();
            using (var conn = Open())
            {
                conn.Execute("create table if not exists InvoiceReturn (Fpqqlsh text primary key, MqMessage text, Status text, Ts text)");
                conn.Execute("create table if not exists InvoiceApply (Fpqqlsh text primary key, Fpjz text, Fplx text, Data text, Ts text)");
                conn.Execute("create table if not exists InvoiceHis (Fpqqlsh text, Fpdm text, Fphm text, Kprq text, Data text, Fpjz text, Fplx text, Status text, Ts text)");
            }
        }

        private SqliteConnection Open()
        {
            var conn = new SqliteConnection(connectionString);
            conn.Open();
            return conn;
        }

        public void InsertReturnMsg(InvoiceReturn returnMsg)
        {
            using (var conn = Open())
            {
                conn.Execute("insert or replace into InvoiceReturn (Fpqqlsh, MqMessage, Status, Ts) values (@Fpqqlsh, @MqMessage, @Status, @Ts)", returnMsg);
            }
        }

        public void UpdateInvoiceReturnMsg(InvoiceReturn returnMsg)
        {
            using (var conn = Open())
            {
                conn.Execute("update InvoiceReturn set MqMessage = @MqMessage, Status = @Status, Ts = @Ts where Fpqqlsh = @Fpqqlsh", returnMsg);
            }
        }

        /// <summary>
        /// The return messages that have not reached the platform yet (waiting or failed).
        /// </summary>
        public List<InvoiceReturn> GetUnsentReturnMsgs()
        {
            using (var conn = Open())
            {
                return conn.Query<InvoiceReturn>("select * from InvoiceReturn where Status <> '成功' order by Ts").ToList();
            }
        }

        public void SaveInvoiceApply(InvoiceApply apply)
        {
            using (var conn = Open())
            {
                conn.Execute("insert or replace into InvoiceApply (Fpqqlsh, Fpjz, Fplx, Data, Ts) values (@Fpqqlsh, @Fpjz, @Fplx, @Data, @Ts)", apply);
            }
        }

        public InvoiceApply GetInvoiceApply(string fpqqlsh)
        {
            using (var conn = Open())
            {
                return conn.QueryFirstOrDefault<InvoiceApply>("select * from InvoiceApply where Fpqqlsh = @fpqqlsh", new { fpqqlsh });
            }
        }

        public void SaveInvoiceHis(InvoiceHis his)
        {
            using (var conn = Open())
            {
                conn.Execute("insert into InvoiceHis (Fpqqlsh, Fpdm, Fphm, Kprq, Data, Fpjz, Fplx, Status, Ts) values (@Fpqqlsh, @Fpdm, @Fphm, @Kprq, @Data, @Fpjz, @Fplx, @Status, @Ts)", his);
            }
        }

        /// <summary>
        /// One page of the invoices issued, newest first. Type "0" (全部) or empty, and an empty
        /// serial or number, filter nothing; serial and number match in part.
        /// </summary>
        public IEnumerable<InvoiceHis> GetInvoiceHisPageInfo(int skip, int take, string fplxCode, string fpqqlsh, string fphm)
        {
            using (var conn = Open())
            {
                return conn.Query<InvoiceHis>("select * from InvoiceHis where " + Filter + " and (ifnull(@fphm, '') = '' or Fphm like '%' || @fphm || '%') order by Ts desc limit @take offset @skip",
                    new { skip, take, fplx = fplxCode, fpqqlsh, fphm }).ToList();
            }
        }

        public int GetInvoiceHisPageCount()
        {
            using (var conn = Open())
            {
                return conn.ExecuteScalar<int>("select count(*) from InvoiceHis");
            }
        }

        /// <summary>
        /// One page of the invoice requests, filtered as GetInvoiceHisPageInfo; a request has no
        /// invoice number yet, so fphm filters nothing.
        /// </summary>
        public IEnumerable<InvoiceApply> GetInvoicePageInfo(int skip, int take, string fplxCode, string fpqqlsh, string fphm)
        {
            using (var conn = Open())
            {
                return conn.Query<InvoiceApply>("select * from InvoiceApply where " + Filter + " order by Ts desc limit @take offset @skip",
                    new { skip, take, fplx = fplxCode, fpqqlsh }).ToList();
            }
        }

        public int GetInvoicePageCount()
        {
            using (var conn = Open())
            {
                return conn.ExecuteScalar<int>("select count(*) from InvoiceApply");
            }
        }

        private const string Filter = "(ifnull(@fplx, '') in ('', '0') or Fplx = @fplx) and (ifnull(@fpqqlsh, '') = '' or Fpqqlsh like '%' || @fpqqlsh || '%')";
    }
}
