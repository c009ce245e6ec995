using System;
using io = System.IO;
using timer = System.Diagnostics;
using sqlite = System.Data.SQLite;
using msg = System.Windows.Forms.MessageBox;
using System.Data;
using System.Security.Principal;
using System.Reflection.Emit;
using System.Data.Common;
using Console.Model;
using System.Text;

namespace Console.Common.Database2
{
    /// <summary> Base class for managing SQLite databases. </summary>
    /// <remarks>
    /// MSDN: The .Dispose method leaves the Connection in a closed state. 
    /// If you need to clean up any resources being held, use the .Close method.
    /// </remarks>
    public abstract class DbBase : IDisposable
    {
        public const string UNIQUE_COLUMN_NAME = "RowID";
        public const string VALBERIO_VAL_TBL_NAME = "valberioValTbl";

        /// <summary>
        /// Database connection.
        /// </summary>
        protected DbConnection m_connection;
        /// <summary>
        /// Database command manager.
        /// </summary>
        protected DbCommand m_command;
        /// <summary>
        /// Database transaction manager.
        /// </summary>
        protected DbTransaction m_transaction;
        private string m_dataSource = "";
        private bool _disposed = false;

        /// <summary>
        /// The connection's datasource property.
        /// </summary>
        public string DataSource
        {
            // Always release the connection when the data source changes.
            get => m_dataSource;
            // Closing first means the next open uses the new file and never the old connection.
            set
            {
                Close();
                m_dataSource = value;
            }
        }

        /// <summary> Whether the last open is successful </summary>
        public bool IsConnected
        {
            get { return (m_connection != null) && (m_connection.State == ConnectionState.Open); }
        }

        /// <summary> Destructive to make sure it is really closed (from MSDN) </summary>
        ~DbBase()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            // Only the public path is guarded. Dispose(bool) is repeatable anyway, since Close
            // nulls what it releases.
            if (_disposed)
                return;

            Dispose(disposing: true);
            //This object will be cleaned up by the Dispose method.
            //Therefore, you should call GC.SupressFinalize to
            //take this object off the finalization queue
            //and prevent finalization code for this object
            //from executing a second time.
            GC.SuppressFinalize(this);
            _disposed = true;
        }
        protected virtual void Dispose(bool disposing)
        {
            // Think about it, the destructor is not predictable and may take too long for your use case. 
            // You usually want a Dispose method that releases all resources that a class holds, 
            // and also calls Dispose() on all owned objects that implement IDisposable.

            //The implementation of overloaded Dispose(Boolean) performs the actual cleanup.
            //A base class must implement Dispose(Boolean) such that this method can be called
            //multiple times(spurious calls to the method are ignored)
            //and this method does not throw an exception.
            Close();
        }

        #region Public Methods

        /**
         * Executes the command using the current connection.
         */
        public int ExecuteNonQuery(DbCommand cmd)
        {
            return cmd.ExecuteNonQuery();
        }

        /**
         * Executes the specified command using the current connection.
         */
        public int ExecuteNonQuery(string sql)
        {
            // m_command exists only after OpenConnection succeeds, so this string overload needs a
            // prior Open, GetDataReader or ExecuteScalarGetString.
            m_command.CommandText = sql;

            return ExecuteNonQuery(m_command);
        }

        /**
         * Executes the command using the current connection.
         */
        public object ExecuteScalar(DbCommand cmd)
        {
            return cmd.ExecuteScalar();
        }

        /**
         * Executes the specified command using the current connection.
         */
        public object ExecuteScalar(string sql)
        {
            m_command.CommandText = sql;

            return ExecuteScalar(m_command);
        }

        /// <summary>
        /// Executes the specified query expecting a single value returned.
        /// </summary>
        public int ExecuteScalarGetInt(string sql)
        {
            // A query with no row gives null, which converts to 0. Text that is not an integer
            // throws FormatException.
            return Convert.ToInt32(ExecuteScalarGetString(sql));
        }

        /// <summary>
        /// Executes the specified query expecting a single value returned.
        /// </summary>
        public string ExecuteScalarGetString(string sql)
        {
            // Opens the connection or reuses it, so this can be the first call after setting
            // DataSource.
            OpenConnection();
            object data = ExecuteScalar(sql);
            if (data != null)
            {
                return data.ToString();
            }
            else
            {
                return null;
            }
        }

        protected void OpenConnection()
        {
            try
            {
                if (m_connection != null)
                {    // Connection is already open
                    // Reuses the open connection. Clearing the command's transaction stops it from
                    // pointing at one that was already committed or rolled back.
                    if (m_connection.State == ConnectionState.Open)
                    {
                        if (m_command == null)
                        {
                            m_command = m_connection.CreateCommand();
                        }
                        else
                        {
                            // If transaction succeeds than we don't have to rollback
                            // If transaction already rolled back, clean up and create a new one
                            m_command.Transaction = null;
                        }

                        return;
                    }
                    else
                    {
                        // A connection that is not open is replaced by a new one, never reopened.
                        if (m_connection.State != ConnectionState.Closed)
                        {
                            m_connection.Close();
                        }

                        m_connection.Dispose();
                        m_connection = null;
                    }
                }

                // We need to open a new connection
                if (io.File.Exists(m_dataSource))
                {
                    m_connection = CreateDbConnection(m_dataSource);
                    m_connection.Open();
                }
                else
                {
                    throw new Exception("DataSource does not exist.");
                }

                if (m_connection.State == ConnectionState.Open)
                {
                    if (m_command != null)
                    {
                        m_command.Dispose();
                    }
                    m_command = m_connection.CreateCommand();
                }
                else
                {
                    throw new Exception("Could not open connection.");
                }
            }
            catch
            {
                // After any failure both fields are null, so the next call starts from scratch.
                // The original exception is rethrown.
                if (m_command != null) { m_command.Dispose(); m_command = null; }
                if (m_connection != null) { m_connection.Dispose(); m_connection = null; }
                throw;
            }
        }

        /**
         Creates a new database.
         If database already exists, overwrite decides if db will be deleted first.
         */
        public virtual void CreateDB(bool overwrite)
        {
            if (io.File.Exists(m_dataSource))
            { //File exists
                if (overwrite)
                {  // file exists, we want to overwrite
                    // The connection holds the file open, so it must be closed before the delete.
                    Close();  // Close connection if Open
                              // Delete the old version of the DB;
                    io.File.Delete(m_dataSource);
                }
                else
                {  // file exists, and no overwrite, we are done
                    return;
                }
            }
            else
            { // file doesn't exist
                Close();
            }
            // If we made it this point it is time to create the new DB
            CreateDatabase(m_dataSource);
        }

        /**
         Closes the database connection if it is open.
         Call prior to shutting down program.
         */
        protected virtual void OnClose(bool deletingDb)
        {
            // Order matters: the transaction is disposed before its command, and the command
            // before the connection it belongs to.
            if (m_transaction != null)
            {
                m_transaction.Dispose();
                m_transaction = null;
            }

            if (m_command != null)
            {
                m_command.Dispose();
                m_command = null;
            }

            if (m_connection != null)
            {
                // Errors while closing are swallowed so that Close and Dispose never throw from
                // here.
                try
                {
                    m_connection.Close();
                    m_connection.Dispose();
                    m_connection = null;
                }
                catch
                {
                }
            }
        }

        /** 
         * Executes the command using the current connection, returning a data reader
         */
        public DbDataReader ExecuteReader(DbCommand cmd)
        {
            return cmd.ExecuteReader();
        }

        /** 
         * Executes the command using the current connection, returning a data reader
         */
        public DbDataReader ExecuteReader(string sql)
        {
            m_command.CommandText = sql;

            // The reader ties up the shared command and connection until it is closed; reusing
            // m_command in the meantime changes its text.
            return m_command.ExecuteReader();
        }

        public DbDataReader GetDataReader(string sql)
        {
            OpenConnection();
            return ExecuteReader(sql);
        }

        /**
         Opens the db. 
         Throws if the db doesn't exist or
         if an error prevented the connection.
         */
        public virtual void Open()
        {
            OpenConnection();
        }

        /**
         Closes the database connection if it is open.
         Call prior to shutting down program.
         */
        public void Close()
        {
            OnClose(false);
        }

        public virtual bool TableExists(string tableName)
        {
            string cmd = "SELECT name FROM sqlite_master " +
                "WHERE type='table' AND name=" + DbSafe.GetSafeStringLiteral(tableName);

            // No row gives null, so the result is false. The name is passed as a literal, never
            // spliced raw into the SQL.
            return ExecuteScalarGetString(cmd) == tableName;
        }

        public void DeleteDB()
        {
            // Closes first so the file is no longer held open when it is deleted.
            OnClose(true);

            IOHelp.FileDelete(m_dataSource);
        }

        public void CreateTable(string tableName, string[] columnNames)
        {
            CreateTable(tableName, UNIQUE_COLUMN_NAME, columnNames, null);
        }

        protected void CreateTable(string tableName, string[] columnNames, string[] colProperties)
        {
            CreateTable(tableName, UNIQUE_COLUMN_NAME, columnNames, colProperties);
        }

        protected void CreateTable(string tableName, string primaryKeyName, string[] columnNames, string[] colProperties)
        {
            // An existing table is left as it is, even when its columns differ.
            if (TableExists(tableName))
                return;

            StringBuilder builder = new StringBuilder("CREATE TABLE ");
            builder.Append(DbSafe.GetSafeIdentifier(tableName));
            builder.Append(" ");
            builder.Append("(");
            builder.Append(DbSafe.GetSafeIdentifier(primaryKeyName));
            builder.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");

            // Every column is TEXT. colProperties may be shorter than columnNames or hold nulls,
            // and those columns get no extra text. ("t", {"A","B"}) gives CREATE TABLE t (RowID
            // INTEGER PRIMARY KEY AUTOINCREMENT,A TEXT,B TEXT), with names passed through
            // GetSafeIdentifier.
            for (short i = 0; (i < columnNames.Length); i++)
            {
                builder.Append(",");
                builder.Append(DbSafe.GetSafeIdentifier(columnNames[i]));
                builder.Append(" TEXT");
                if ((colProperties != null) && (colProperties.Length > i))
                {
                    string props = colProperties[i];
                    if (props != null)
                    {
                        builder.Append(" ");
                        // Properties are appended as raw SQL, so they must come from code and
                        // never from user input.
                        builder.Append(props);
                    }
                }
            }
            builder.Append(")");

            ExecuteNonQuery(builder.ToString());
        }

        #endregion  // Public Methods 

        #region Protected And Private Methods

        protected abstract void CreateDatabase(string dbDataSource);
        protected abstract DbConnection CreateDbConnection(string dbDataSource);

        protected static void DisposeThis(ref DbCommand d)
        {
            if (d != null) { d.Dispose(); d = null; }
        }

        protected static void AddParam(DbCommand c, string name)
        {
            AddParamt(c, name, DbType.String);
        }

        protected static void AddParamt(DbCommand c, string name, DbType t)
        {
            var param = c.CreateParameter();
            param.DbType = t;
            param.ParameterName = name;
            c.Parameters.Add(param);
        }

        public void BeginTransaction()
        {
            BeginTransaction(true);
        }

        /// <summary>
        /// With forceBegin false, an open transaction is kept. With true, it is disposed and
        /// replaced. Either way the connection must already be open.
        /// </summary>
        public void BeginTransaction(bool forceBegin)
        {
            if (m_transaction != null)
            {
                if (forceBegin == false)
                {
                    return;
                }
                m_transaction.Dispose();
            }

            m_transaction = m_connection.BeginTransaction();
        }

        public void CommitAndBeginTrans()
        {
            // Commits the current transaction, if any, and starts a new one on the same
            // connection.
            CommitAndDisposeTrans();
            m_transaction = m_connection.BeginTransaction();
        }

        public void CommitAndDisposeTrans()
        {
            if (m_transaction != null)
            {
                m_transaction.Commit();
                m_transaction.Dispose();
                m_transaction = null;
                // Detaches the finished transaction so the shared command can run again without
                // it.
                m_command.Transaction = null;
            }
        }

        public void RollbackAndDisposeTrans()
        {
            if (m_transaction != null)
            {
                m_transaction.Rollback();
                m_transaction.Dispose();
                m_transaction = null;
                m_command.Transaction = null;
            }
        }
        #endregion  // Private Methods 
    }
}
