using System.Data;

namespace peldavik.windows.dzfp.HXDBReader
{
    /// <summary>
    /// Reads the HX tax software's invoice database (the file DBHelper.FindDBFile gives), keeping
    /// it open between queries until CloseDatabase.
    /// </summary>
    public static class ModelData
    {
        private static readonly object locker = new object();
        private static SQLiteHelper helper;

        /// <summary>
        /// The rows the query gives on the database of this taxpayer and device.
        /// </summary>
        public static DataTable GetHxDatatable(string sql, string dbFile, string nsrsbh, string skpbh)
        {
            lock (locker)
            {
                if (helper == null || helper.DbFile != dbFile)
                {
                    CloseDatabase();
                    NLog.LogManager.GetCurrentClassLogger().Info("打开航信数据库 " + nsrsbh + "." + skpbh + ": " + dbFile);
                    helper = new SQLiteHelper(dbFile);
                }
                return helper.Select(sql);
            }
        }

        public static void CloseDatabase()
        {
            lock (locker)
            {
                helper?.Dispose();
                helper = null;
            }
        }
    }
}
