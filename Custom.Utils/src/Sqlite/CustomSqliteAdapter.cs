/*
 * The constructor opens the connection and creates the three tables, Insert stores a model, and
 * GetAndDeleteList reads and removes every row of one type in a single step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Custom.Utils.Sqlite.Models;

namespace Custom.Utils.Sqlite
{
    /// <summary>
    /// The add-in's offline queue: list, report and spam report request items.
    /// </summary>
    public class CustomSqliteAdapter : SqliteAdapterBase
    {
        public CustomSqliteAdapter(string path)
            : base(path)
        {
            // If the connection does not open, the constructor returns without creating tables and
            // without raising an error.
            if (this.open() != ConnectionState.Open)
                return;
            foreach (var str in CustomSqliteAdapter.Tables)
            {
                using (var cmd = m_Connection.CreateCommand())
                {
                    cmd.CommandText = str;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public int Insert(ISqliteModel model)
        {
            return Insert<int>(model);
        }

        /// <summary>
        /// Takes every item of type T out of the queue; null when the database can't be used.
        /// </summary>
        public IEnumerable<T> GetAndDeleteList<T>()
        {
            // Reading and deleting happen while m_ConnectionLock is held, so other code that takes
            // that lock cannot run in between.
            lock (m_ConnectionLock)
            {
                var list = GetList<T>();
                if (list == null)
                    return null;
                // Materialized before deleting so the deletes cannot disturb a lazily read
                // sequence.
                var items = list.ToList();
                foreach (var item in items)
                {
                    Delete(item);
                }
                return items;
            }
        }

        private static string[] Tables
        {
            get
            {
                // Built anew on each access; "if not exists" leaves existing tables and their rows
                // untouched. Table and column names match the model classes and their properties.
                return new string[] {
                    @"create table if not exists [ListItem] ([Id] integer not null primary key autoincrement, [Addresses] text not null, [ListItemType] integer not null)",
                    @"create table if not exists [ReportItem] ([Id] integer not null primary key autoincrement, [Data] blob)",
                    @"create table if not exists [RequestReportItem] ([Id] integer not null primary key autoincrement, [Date] datetime not null)" };
            }
        }
    }
}
