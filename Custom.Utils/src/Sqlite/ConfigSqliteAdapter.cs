/*
 * Opens a SQLite database through the base adapter and, when asked, creates the ConfigItem table,
 * whose columns mirror the configuration fields.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Custom.Utils.Sqlite
{
    public class ConfigSqliteAdapter : SqliteAdapterBase
    {
        object m_Lock = new object();

        public ConfigSqliteAdapter(string path, bool createTables)
            : base(path)
        {
            // Runs only when createTables is true; the statements use "if not exists", so running
            // them against an existing database changes nothing.
            if (createTables)
            {
                CreateTables();
            }
        }

        private void CreateTables()
        {
            // If the connection cannot be opened, no table is created and no error is reported.
            var state = this.open();
            if (state != ConnectionState.Open)
                return;
            foreach (var str in ConfigSqliteAdapter.Tables)
            {
                using (var cmd = m_Connection.CreateCommand())
                {
                    cmd.CommandText = str;
                    try
                    {
                        // Each statement runs on its own, and a failing one is ignored so the
                        // following statements still run.
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception) { }
                }
            }
        }

        private static string[] Tables
        {
            get
            {
                return new string[] { @"create table if not exists [ConfigItem] ([Id] integer not null primary key autoincrement, [Username] text not null, [Password] text not null, [Url] text not null, [ApiTimeout] integer not null, [LogLevel] integer not null, [LogSize] integer not null, [YearsData] text not null, [TimerInterval] integer not null, [CtpDocking] integer not null, [CtpWidth] integer not null, [ProfileName] text not null)" };
            }
        }
    }
}
