using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;
using NLog;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.BWDBReader
{
    /// <summary>
    /// Reads the BW tax software's invoice database, the file of this taxpayer and device under
    /// its folder (DBHelper.FindBwDbFileBySkpbh); SQLite opens it in this system's separators.
    /// </summary>
    public static class BWDBHelper
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// false, with no table, when there is no such file or the query fails.
        /// </summary>
        public static bool QueryTable(string sql, string softFolder, string nsrsbh, string skpbh, out DataTable table)
        {
            table = null;
            string dbFile = DBHelper.FindBwDbFileBySkpbh(softFolder, nsrsbh, skpbh);
            if (string.IsNullOrEmpty(dbFile))
            {
                logger.Info("未找到百旺数据库文件：" + softFolder);
                return false;
            }
            try
            {
                using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile.Replace('\\', Path.DirectorySeparatorChar), Mode = SqliteOpenMode.ReadOnly }.ToString()))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        using (var reader = command.ExecuteReader())
                        {
                            table = new DataTable();
                            table.Load(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("百旺数据库查询失败：" + ex.Message);
                table = null;
                return false;
            }
        }
    }
}
