using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>A database connection that can be opened.</summary>
    public interface IBaseDb : IDisposable
    {
        void OpenConnection();
    }

    /// <summary>The members the SQLite files (the trace log, exported dictionaries) use.</summary>
    public interface ISQLiteDb : IBaseDb
    {
        IDbTransaction Transaction { get; }

        void BeginTransaction(IsolationLevel isolationLevel, bool useSystemTransactionIfAble = false);

        /// <summary>Commits; <paramref name="dbOnly"/> commits the file's transaction alone (there is no other).</summary>
        void CommitTransaction(bool dbOnly = false);

        void RollbackTransaction();

        IDbCommand CreateCommand(ISqlClause clause);

        DataRowReader CreateReader(ISqlClause clause, CommandBehavior behavior = CommandBehavior.Default);

        int ExecuteNonQuery(ISqlClause clause);

        /// <summary>Gives the space of deleted rows back to the file.</summary>
        void Compact();
    }

    /// <summary>The application database: statements, stored procedures and transactions.</summary>
    public interface IDb : ISQLiteDb
    {
        /// <summary>The passphrase of the encrypted columns.</summary>
        string Passphrase { get; }

        /// <summary>Whether Dispose commits an open transaction (otherwise it rolls it back).</summary>
        bool CommitOnDispose { get; set; }

        /// <summary>The same as the file's transaction; the server's names of the arguments.</summary>
        new void BeginTransaction(IsolationLevel isolationLevel, bool requireExceptionHandling = false);

        new void CommitTransaction(bool reopenTransaction = false);

        T ExecuteScalar<T>(ISqlClause clause);

        T? ExecuteNScalar<T>(ISqlClause clause) where T : struct;

        int ExecuteIntScalar(ISqlClause clause);

        int? ExecuteNIntScalar(ISqlClause clause);

        string ExecuteNStringScalar(ISqlClause clause);

        /// <summary>Runs the statement batch after batch until a batch falls short; false when <paramref name="isStop"/> stops it.</summary>
        bool ExecuteInBatches(ISqlClause statement, Func<bool> isStop);

        DataRowReader CreateReader(string storedProcedure, params object[] args);

        DataRowReader CreateReader(string storedProcedure, CommandBehavior behavior, params object[] args);

        int ExecuteStoredProcedure(string storedProcedure, params object[] args);

        T ExecuteStoredProcedureScalar<T>(string storedProcedure, params object[] args);

        int ExecuteStoredProcedureIntScalar(string storedProcedure, params object[] args);

        int ExecuteStoredProcedureWithReturnValue(string storedProcedure, params object[] args);

        void SetDeadlockPriority(int priority = 0);

        SqlConnectionStringBuilder CreateConnectionStringBuilder();

        SqlFileProxyStream OpenFileStream(Guid id, SqlFieldName field, FileAccess fileAccess, FileOptions fileOptions, IsolationLevel isolationLevel);
    }

    /// <summary>
    /// A stored procedure or function of the database, carried as C#: it gets the database it runs
    /// in and its arguments by position. It returns an <see cref="ISqlClause"/> whose rows are its
    /// result, a <see cref="DataRowReader"/>, or a plain value (its scalar and return value).
    /// </summary>
    public delegate object StoredProcedure(IDb db, object[] args);

    /// <summary>A connection over ADO.NET to a SQLite file.</summary>
    public class Db : IDb
    {
        readonly SQLiteConnection connection;
        readonly IDictionary<string, StoredProcedure> procedures;
        SQLiteTransaction transaction;

        /// <summary>
        /// The connection with an open transaction on this thread. SQLite lets one connection of a file write at a time,
        /// so a connection the thread opens meanwhile to the same file (settings or users written within the transaction)
        /// shares it, where the server's connections would each write their own rows.
        /// </summary>
        [ThreadStatic]
        static Db writer;
        readonly string connectionString;
        readonly bool shared;

        public Db(string connectionString, string passphrase = null, IDictionary<string, StoredProcedure> procedures = null)
        {
            connection = new SQLiteConnection(connectionString);
            this.connectionString = connectionString;
            Passphrase = passphrase;
            this.procedures = procedures;
        }

        Db(Db writer)
        {
            connection = writer.connection;
            connectionString = writer.connectionString;
            Passphrase = writer.Passphrase;
            procedures = writer.procedures;
            shared = true;
        }

        /// <summary>A connection to the file: the thread's writing one, shared, if it writes to the same file.</summary>
        internal static Db Open(string connectionString, string passphrase, IDictionary<string, StoredProcedure> procedures) =>
            writer != null && writer.connectionString == connectionString ? new Db(writer) : new Db(connectionString, passphrase, procedures);

        public string Passphrase { get; }

        public bool CommitOnDispose { get; set; } = true;

        public IDbTransaction Transaction => transaction;

        /// <summary>Raised when the connection is closed (disposed): what the server holds for a session, its application locks, ends with it.</summary>
        public event EventHandler Closed;

        public void OpenConnection()
        {
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
        }

        public void BeginTransaction(IsolationLevel isolationLevel, bool useSystemTransactionIfAble = false)
        {
            // A shared connection's work belongs to the transaction already open on it.
            if (shared)
            {
                return;
            }
            OpenConnection();
            // SQLite knows two levels: the weaker ones read committed data, the stronger ones serialize.
            var level = isolationLevel == IsolationLevel.Serializable || isolationLevel == IsolationLevel.RepeatableRead
                ? IsolationLevel.Serializable : IsolationLevel.ReadCommitted;
            transaction = connection.BeginTransaction(level);
            writer = writer ?? this;
        }

        public void CommitTransaction(bool reopen = false)
        {
            transaction?.Commit();
            EndTransaction();
        }

        public void RollbackTransaction()
        {
            transaction?.Rollback();
            EndTransaction();
        }

        void EndTransaction()
        {
            transaction?.Dispose();
            transaction = null;
            if (writer == this)
            {
                writer = null;
            }
        }

        public IDbCommand CreateCommand(ISqlClause clause) => CreateCommand(clause, out _);

        /// <summary>A procedure called as one of the statements: <c>EXEC name @parameter = value, ...</c> up to the statement's end.</summary>
        static readonly Regex ProcedureCall = new Regex(@"(?<=^\s*|;\s*)EXEC\s+(\w+)((?:'[^']*'|[^;'])*)", RegexOptions.IgnoreCase);

        static readonly Regex ProcedureArgument = new Regex(@"@\w+\s*=\s*((?:'[^']*'|[^,'])+)");

        SQLiteCommand CreateCommand(ISqlClause clause, out SqlRender render)
        {
            OpenConnection();
            render = new SqlRender(true);
            // The server's scalar functions stand as functions of the connection, named without dbo.;
            // its table-valued ones that the database carries become subqueries.
            var text = TableFunctions.Expand(this, render, render.Text(clause), procedures).Replace("dbo.", string.Empty);
            var command = new SQLiteCommand(text, connection);
            var settings = DbSettingsProvider.Current;
            if (settings != null)
            {
                command.CommandTimeout = settings.Timeout;
            }
            foreach (var parameter in render.Parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            // The passphrase of the encrypted columns (SqlHelper.GetDecryptField).
            if (text.Contains("@Passphrase"))
            {
                command.Parameters.AddWithValue("@Passphrase", Passphrase);
            }
            return command;
        }

        public DataRowReader CreateReader(ISqlClause clause, CommandBehavior behavior = CommandBehavior.Default)
        {
            var command = CreateCommand(clause, out _);
            try
            {
                return new DataRowReader(command.ExecuteReader(behavior), command);
            }
            catch
            {
                command.Dispose();
                throw;
            }
        }

        public int ExecuteNonQuery(ISqlClause clause)
        {
            SqlRender render;
            using (var command = CreateCommand(clause, out render))
            {
                // A procedure the database carries, called among the statements, runs as ExecuteStoredProcedure runs it,
                // after the statements before it and before those after it.
                var text = command.CommandText;
                var rows = 0;
                var start = 0;
                foreach (Match call in ProcedureCall.Matches(text))
                {
                    rows += ExecuteText(command, text.Substring(start, call.Index - start));
                    ExecuteStoredProcedure("dbo." + call.Groups[1].Value, ProcedureArgument.Matches(call.Groups[2].Value).Cast<Match>()
                        .Select(argument => TableFunctions.Argument(argument.Groups[1].Value.Trim(), render)).ToArray());
                    start = call.Index + call.Length;
                }
                return rows + ExecuteText(command, text.Substring(start));
            }
        }

        static int ExecuteText(SQLiteCommand command, string text)
        {
            command.CommandText = text.TrimStart(';', ' ', '\t', '\r', '\n');
            return command.CommandText.Length > 0 ? command.ExecuteNonQuery() : 0;
        }

        public T ExecuteScalar<T>(ISqlClause clause)
        {
            // A scalar dbo. function of the stand-in server runs as C#, like a procedure.
            if (clause is SqlSelectFunc func && procedures != null && procedures.ContainsKey(func.Call.Name))
            {
                return ExecuteStoredProcedureScalar<T>(func.Call.Name, func.Call.Values.Select(v => v.First).ToArray());
            }
            using (var command = CreateCommand(clause, out _))
            {
                return DataRowReader.ConvertValue<T>(command.ExecuteScalar());
            }
        }

        public T? ExecuteNScalar<T>(ISqlClause clause) where T : struct => ExecuteScalar<T?>(clause);

        public int ExecuteIntScalar(ISqlClause clause) => ExecuteScalar<int>(clause);

        public int? ExecuteNIntScalar(ISqlClause clause) => ExecuteScalar<int?>(clause);

        public string ExecuteNStringScalar(ISqlClause clause) => ExecuteScalar<string>(clause);

        public bool ExecuteInBatches(ISqlClause statement, Func<bool> isStop)
        {
            // A statement given as text carries its own batch size: it runs until it removes no more rows.
            var clause = statement as SqlClauseWithWhere;
            if (clause != null && !clause.IsTop)
            {
                clause.SetBatchSize();
            }
            while (isStop == null || !isStop())
            {
                if (ExecuteNonQuery(statement) < (clause != null ? (int)clause.Top : 1))
                {
                    return true;
                }
            }
            return false;
        }

        public void Compact()
        {
            using (var command = new SQLiteCommand("VACUUM", connection))
            {
                OpenConnection();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>SQLite has no deadlock priority: one writer holds the file at a time.</summary>
        public void SetDeadlockPriority(int priority = 0)
        {
        }

        /// <summary>The server's view of the connection: its data source is the file, open or not.</summary>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder() => new SqlConnectionStringBuilder { DataSource = new SQLiteConnectionStringBuilder(connectionString).DataSource };

        public SqlFileProxyStream OpenFileStream(Guid id, SqlFieldName field, FileAccess fileAccess, FileOptions fileOptions, IsolationLevel isolationLevel)
            => new SqlFileProxyStream(this, id, field, fileAccess);

        object Call(string storedProcedure, object[] args)
        {
            StoredProcedure procedure = null;
            if (procedures == null || !procedures.TryGetValue(storedProcedure, out procedure))
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Could not find stored procedure '{0}'.", storedProcedure));
            }
            OpenConnection();
            return procedure(this, args ?? new object[] { null });
        }

        public DataRowReader CreateReader(string storedProcedure, params object[] args) => CreateReader(storedProcedure, CommandBehavior.Default, args);

        public DataRowReader CreateReader(string storedProcedure, CommandBehavior behavior, params object[] args)
        {
            var result = Call(storedProcedure, args);
            var reader = result as DataRowReader;
            if (reader != null)
            {
                return reader;
            }
            var clause = result as ISqlClause;
            if (clause == null)
            {
                var select = new SqlSelect();
                select.Fields.Add(new SqlSelectField(new SqlRender(false).Value(result)));
                clause = select;
            }
            return CreateReader(clause, behavior);
        }

        public int ExecuteStoredProcedure(string storedProcedure, params object[] args) => ExecuteStoredProcedureWithReturnValue(storedProcedure, args);

        public T ExecuteStoredProcedureScalar<T>(string storedProcedure, params object[] args)
        {
            var result = Call(storedProcedure, args);
            var clause = result as ISqlClause;
            if (clause != null)
            {
                return ExecuteScalar<T>(clause);
            }
            var reader = result as DataRowReader;
            if (reader != null)
            {
                using (reader)
                {
                    return reader.Read() ? DataRowReader.ConvertValue<T>(reader.GetValue(0)) : default(T);
                }
            }
            return DataRowReader.ConvertValue<T>(result);
        }

        public int ExecuteStoredProcedureIntScalar(string storedProcedure, params object[] args) => ExecuteStoredProcedureScalar<int>(storedProcedure, args);

        public int ExecuteStoredProcedureWithReturnValue(string storedProcedure, params object[] args)
        {
            var result = Call(storedProcedure, args);
            if (result is ISqlClause)
            {
                ExecuteNonQuery((ISqlClause)result);
                return 0;
            }
            (result as IDisposable)?.Dispose();
            return result == null || result is IDisposable ? 0 : DataRowReader.ConvertValue<int>(result);
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                if (CommitOnDispose)
                {
                    CommitTransaction();
                }
                else
                {
                    RollbackTransaction();
                }
            }
            if (!shared)
            {
                connection.Dispose();
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Opens the application database: the SQLite file the setting <see cref="DatabaseSetting"/> names.</summary>
    public static partial class DbHelper
    {
        /// <summary>The appSettings key naming the database file.</summary>
        public const string DatabaseSetting = "EvneNo.Database";

        /// <summary>The appSettings key naming the database file of the remote (replication) node.</summary>
        public const string RemoteDatabaseSetting = "EvneNo.RemoteDatabase";

        /// <summary>The appSettings key of the database passphrase.</summary>
        public const string DatabasePasswordSetting = "EvneNo.DatabasePassword";

        /// <summary>The database file; set from the configuration, or by the host.</summary>
        public static string DatabaseFile { get; set; } = System.Configuration.ConfigurationManager.AppSettings[DatabaseSetting];

        /// <summary>The database file of the remote node (the other node of the replication).</summary>
        public static string RemoteDatabaseFile { get; set; } = System.Configuration.ConfigurationManager.AppSettings[RemoteDatabaseSetting];

        /// <summary>The passphrase of the encrypted columns and data.</summary>
        public static string DatabasePassword { get; set; } = System.Configuration.ConfigurationManager.AppSettings[DatabasePasswordSetting];

        /// <summary>The stored procedures and functions of the database by their schema names (as in DbSchema).</summary>
        public static IDictionary<string, StoredProcedure> Procedures { get; } = new Dictionary<string, StoredProcedure>(StringComparer.OrdinalIgnoreCase);

        public static IDb Create() => Create(DatabaseFile, DatabaseSetting);

        public static IDb CreateRemote() => Create(RemoteDatabaseFile, RemoteDatabaseSetting);

        static IDb Create(string file, string setting)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new InvalidOperationException("No database is set: the appSettings key '" + setting + "' names the database file.");
            }
            return Db.Open(SQLiteDataHelper.GetConnectionString(file), DatabasePassword, Procedures);
        }
    }

    /// <summary>Opens SQLite files that are not the application database.</summary>
    public static class SQLiteDataHelper
    {
        /// <summary>
        /// The connection string of a file: GUIDs are kept as text, so a GUID written as a string compares equal.
        /// The password is not passed on: the system's libsqlite3 has no encryption codec (sqlite3_key), so files stay plain.
        /// </summary>
        public static string GetConnectionString(string path, string password = null) => new SQLiteConnectionStringBuilder
        {
            DataSource = path,
            BinaryGUID = false,
        }.ToString();

        public static ISQLiteDb Create(string path, string password = null, bool createNew = false, bool includeConfiguration = false, bool keepEmptyValuesForDefaultFields = false)
        {
            if (createNew && File.Exists(path))
            {
                File.Delete(path);
            }
            return new Db(GetConnectionString(path, password));
        }

        /// <summary>Adds a positional parameter of the type to the command.</summary>
        public static IDbDataParameter AddParameter(IDbCommand command, DbType type)
        {
            var parameter = command.CreateParameter();
            parameter.DbType = type;
            command.Parameters.Add(parameter);
            return parameter;
        }
    }
}
