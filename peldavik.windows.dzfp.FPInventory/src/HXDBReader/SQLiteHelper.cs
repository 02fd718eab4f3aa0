using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace peldavik.windows.dzfp.HXDBReader
{
    /// <summary>
    /// One open, read-only connection to an SQLite file of the HX tax software.
    /// </summary>
    public class SQLiteHelper : IDisposable
    {
        private readonly SqliteConnection connection;

        public SQLiteHelper(string dbFile)
        {
            DbFile = dbFile;
            // DBHelper builds the path with '\'; SQLite opens the file itself, so the path is given
            // in this system's separators.
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile.Replace('\\', Path.DirectorySeparatorChar), Mode = SqliteOpenMode.ReadOnly }.ToString());
            connection.Open();
        }

        public string DbFile { get; }

        public DataTable Select(string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
