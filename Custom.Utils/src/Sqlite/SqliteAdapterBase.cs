/*
 * Keeps one SQLite connection per adapter and runs every record operation through it under a
 * single lock object. The constructor sets SimpleCRUD to SQLite syntax, makes sure the folder and
 * file exist, and builds the connection without opening it. Each public method checks that the
 * connection exists, reopens it through open() if it is closed, and then calls Dapper.SimpleCRUD
 * while holding the lock. If anything is unavailable, the method returns a default value instead
 * of throwing. Dispose closes and releases the connection under the same lock, and every later
 * call gets its default result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;

namespace Custom.Utils.Sqlite
{
    public class SqliteAdapterBase : IDisposable
    {
        // main db object
        protected SQLiteConnection m_Connection;
        /// <summary>
        /// Serializes opening, querying and disposal, so only one thread uses m_Connection at a
        /// time.
        /// </summary>
        protected object m_ConnectionLock = new object();

        public SqliteAdapterBase(string path)
        {
            // The dialect is static state shared by the whole process, so it has to be set before
            // any call builds SQL.
            Dapper.SimpleCRUD.SetDialect(Dapper.SimpleCRUD.Dialect.SQLite);
            // The file and folder must exist before the connection string below points at them.
            CreateDatabaseFile(path);
            // CreateConnection returns null on failure, and then every operation below returns its
            // default without touching the database.
            m_Connection = CreateConnection("Data Source=" + path);
        }
        ~SqliteAdapterBase()
        {
            // The finalizer passes false, so the connection is not touched during finalization.
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, because m_Connection is already null by then.
            if (disposing && null != m_Connection)
            {
                try
                {
                    Monitor.Enter(m_ConnectionLock);
                    if (ConnectionState.Open == m_Connection.State)
                    {
                        m_Connection.Close();
                    }
                    m_Connection.Dispose();
                    // The CRUD methods test for null, so after disposal they return defaults
                    // instead of using a released object.
                    m_Connection = null;
                }
                finally
                {
                    Monitor.Exit(m_ConnectionLock);
                }
            }
        }

        protected static bool CreateDatabaseFile(string path)
        {
            FileInfo fi = new FileInfo(path);
            // The folder comes from FileInfo, so a relative path such as "data\app.db" creates
            // "data" under the current working directory.
            if (!Directory.Exists(fi.DirectoryName))
            {
                Directory.CreateDirectory(fi.DirectoryName);
            }
            if (!File.Exists(path))
            {
                SQLiteConnection.CreateFile(path);
            }
            // The result reports whether the file exists afterwards, whether it was created now or
            // already present.
            return File.Exists(path);
        }

        protected static SQLiteConnection CreateConnection(string connStr)
        {
            SQLiteConnection conn = null;
            try
            {
                // Building the connection only parses the string; the file is opened later, by
                // open().
                conn = new SQLiteConnection(connStr);
            }
            catch (Exception)
            {
            }
            return conn;
        }

        // reopen when needed.
        protected ConnectionState open()
        {
            // With no connection the result stays Closed, so a disposed adapter looks the same as
            // one that cannot open.
            var state = ConnectionState.Closed;
            if (null != m_Connection)
            {
                if (ConnectionState.Open != m_Connection.State)
                {
                    try
                    {
                        try
                        {
                            // Taking the lock keeps the open step from overlapping a query or
                            // Dispose on the same connection.
                            Monitor.Enter(m_ConnectionLock);
                            m_Connection.Open();
                        }
                        finally
                        {
                            Monitor.Exit(m_ConnectionLock);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Exceptions from Open are discarded, so callers learn of a failure only through
                // this state.
                state = m_Connection.State;
            }
            return state;
        }


        /// <summary>
        /// retrieves a single entity of type T based on its Id, returns a object of type T, if it can't find the entity it will return back default(T) for that type, which on a reference type will be a null value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <returns></returns>
        public T Get<T>(object id)
        {
            // For a class this stays null and for int it stays 0, both when the row is missing and
            // when the connection is unavailable.
            T t = default(T);
            if (null != m_Connection)
            {
                if (ConnectionState.Open != open())
                {
                    return t;
                }
                try
                {
                    Monitor.Enter(m_ConnectionLock);
                    t = Dapper.SimpleCRUD.Get<T>(m_Connection, id);
                }
                finally
                {
                    Monitor.Exit(m_ConnectionLock);
                }
            }
            return t;
        }
        /// <summary>
        /// retrieves all entities of type T, returns a IEnumerable of entities.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IEnumerable<T> GetList<T>()
        {
            // Returns null rather than an empty sequence when no connection can be used, so
            // callers must check before enumerating.
            IEnumerable<T> ret = null;
            if (null != m_Connection)
            {
                if (ConnectionState.Open != open())
                {
                    return ret;
                }
                try
                {
                    Monitor.Enter(m_ConnectionLock);
                    ret = Dapper.SimpleCRUD.GetList<T>(m_Connection);
                }
                finally
                {
                    Monitor.Exit(m_ConnectionLock);
                }
            }
            return ret;
        }
        /// <summary>
        /// inserts an entity into the database, returning the primary key as an int if it was an int, if you are using non-integer keys it will return 0, since Guids and Strings don't really return back.
        /// </summary>
        /// <typeparam name="PrimaryKeyDataType"></typeparam>
        /// <param name="data"></param>
        /// <returns></returns>
        public PrimaryKeyDataType Insert<PrimaryKeyDataType>(object data)
        {
            // For example, Insert<int> returns 0 when the connection cannot be opened, the same
            // value the summary gives for non-integer keys.
            PrimaryKeyDataType ret = default(PrimaryKeyDataType);
            if (null != m_Connection)
            {
                if (ConnectionState.Open != open())
                {
                    return ret;
                }
                try
                {
                    Monitor.Enter(m_ConnectionLock);
                    // The insert and its key lookup run while the lock is held, so no other
                    // adapter call on this connection runs between them.
                    ret = Dapper.SimpleCRUD.Insert<PrimaryKeyDataType>(m_Connection, data);
                }
                finally
                {
                    Monitor.Exit(m_ConnectionLock);
                }
            }
            return ret;
        }
        /// <summary>
        /// updates an entity in the database, returns the number of affected rows.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public int Update<T>(T t)
        {
            // A result of 0 covers both "no row matched" and "connection unavailable".
            int ret = 0;
            if (null != m_Connection)
            {
                if (ConnectionState.Open != open())
                {
                    return ret;
                }
                try
                {
                    Monitor.Enter(m_ConnectionLock);
                    ret = Dapper.SimpleCRUD.Update(m_Connection, t);
                }
                finally
                {
                    Monitor.Exit(m_ConnectionLock);
                }
            }
            return ret;
        }
        /// <summary>
        /// deletes a single row in the database by entity, returns the number of affected rows.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public int Delete<T>(T t)
        {
            // As with Update, a result of 0 may mean no row matched or that the database could not
            // be opened.
            int ret = 0;
            if (null != m_Connection)
            {
                if (ConnectionState.Open != open())
                {
                    return ret;
                }
                try
                {
                    Monitor.Enter(m_ConnectionLock);
                    ret = Dapper.SimpleCRUD.Delete(m_Connection, t);
                }
                finally
                {
                    Monitor.Exit(m_ConnectionLock);
                }
            }
            return ret;
        }
    }
}
