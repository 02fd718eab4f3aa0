// Stand-in for YYSqlite.Sqlite3 (the device family's access to the tax software's SQLite files).
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace YYSqlite
{
    /// <summary>
    /// Invoices live in {dir}\{nsrsbh}\{skpbh}[_V2|_V3|_V5].dat (the newest of them), table
    /// zzs_fpkj; the goods code table lives in {dir}\{nsrsbh}\flbm.dat, table flbm.
    /// </summary>
    public static class Sqlite3
    {
        /// <summary>
        /// Writes the upload status (sczt) and the upload flag (state) of one invoice.
        /// </summary>
        public static void UpdateSczt(string nsrsbh, string skpbh, string dir, string fplxdm, string fphm, string sczt, string state)
        {
            string folder = Path.Combine(dir, nsrsbh);
            string file = new[] { skpbh + ".dat", skpbh + "_V2.dat", skpbh + "_V3.dat", skpbh + "_V5.dat" }
                .Select(f => new FileInfo(Path.Combine(folder, f)))
                .Where(f => f.Exists)
                .OrderByDescending(f => f.LastWriteTime)
                .First().FullName;
            using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString()))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "update zzs_fpkj set sczt = @sczt, scbz = @scbz where fpzl_dm = @fpzl_dm and fphm = @fphm";
                cmd.Parameters.AddWithValue("@sczt", sczt);
                cmd.Parameters.AddWithValue("@scbz", state);
                cmd.Parameters.AddWithValue("@fpzl_dm", fplxdm);
                cmd.Parameters.AddWithValue("@fphm", fphm);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The version of the goods code table; empty when the table holds none.
        /// </summary>
        public static string GetFlbmbbh(string nsrsbh, string dir)
        {
            string file = Path.Combine(dir, nsrsbh, "flbm.dat");
            using (var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadOnly }.ToString()))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "select max(bbh) from flbm";
                object bbh = cmd.ExecuteScalar();
                return bbh == null || bbh is DBNull ? "" : bbh.ToString();
            }
        }
    }
}
