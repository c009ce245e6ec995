using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>
    /// Reads the rows of a command with typed getters; the N getters give null for a NULL column.
    /// Values are converted, since SQLite keeps integers as Int64 and GUIDs as text.
    /// </summary>
    public sealed class DataRowReader : IDisposable
    {
        readonly IDbCommand command;

        public DataRowReader(IDataReader reader, IDbCommand command = null)
        {
            Reader = reader;
            this.command = command;
        }

        public IDataReader Reader { get; }

        public bool Read() => Reader.Read();

        public bool NextResult() => Reader.NextResult();

        public bool IsNull(int i) => Reader.IsDBNull(i);

        public object GetValue(int i) => Reader.GetValue(i);

        public object GetNValue(int i) => IsNull(i) ? null : GetValue(i);

        public string GetString(int i) => ConvertValue<string>(GetValue(i));

        public string GetNString(int i) => IsNull(i) ? null : GetString(i);

        /// <summary>The string of the column, or an empty one for NULL.</summary>
        public string GetEString(int i) => GetNString(i) ?? string.Empty;

        public int GetInt(int i) => ConvertValue<int>(GetValue(i));

        public int? GetNInt(int i) => ConvertValue<int?>(GetValue(i));

        public long GetLong(int i) => ConvertValue<long>(GetValue(i));

        public long? GetNLong(int i) => ConvertValue<long?>(GetValue(i));

        public byte GetByte(int i) => ConvertValue<byte>(GetValue(i));

        public byte? GetNByte(int i) => ConvertValue<byte?>(GetValue(i));

        public bool GetBool(int i) => ConvertValue<bool>(GetValue(i));

        public Guid GetGuid(int i) => ConvertValue<Guid>(GetValue(i));

        public Guid? GetNGuid(int i) => ConvertValue<Guid?>(GetValue(i));

        public DateTime GetDateTime(int i) => ConvertValue<DateTime>(GetValue(i));

        public DateTime? GetNDateTime(int i) => ConvertValue<DateTime?>(GetValue(i));

        public byte[] GetBytes(int i) => IsNull(i) ? null : (byte[])GetValue(i);

        /// <summary>Stops the running command, from another thread.</summary>
        public void Cancel() => command?.Cancel();

        public void Dispose()
        {
            Reader.Dispose();
            command?.Dispose();
        }

        /// <summary>A database value as <typeparamref name="T"/>; NULL gives the default (null for nullable types).</summary>
        public static T ConvertValue<T>(object value)
        {
            if (value == null || value is DBNull)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object result;
            if (type == typeof(Guid))
            {
                result = value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            }
            else if (type.IsEnum)
            {
                result = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(DateTime) && value is string)
            {
                result = DateTime.Parse((string)value, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(string))
            {
                result = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else
            {
                result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return (T)result;
        }
    }

    /// <summary>Something that runs on a worker and can be told to stop.</summary>
    public interface IThreadedProcessor
    {
        bool IsStop { get; }
    }

    /// <summary>A processor that is never stopped, for work run outside one.</summary>
    public class DummyThreadedProcessor : IThreadedProcessor
    {
        public bool IsStop => false;
    }

    /// <summary>
    /// A scope over a database: it uses the database it is given, or creates one and then owns
    /// and disposes it.
    /// </summary>
    public class DbScope : IDisposable
    {
        readonly bool owner;
        IDb db;

        public DbScope(IDb db)
        {
            this.db = db;
            owner = db == null;
        }

        public IDb Db => db ?? (db = DbHelper.Create());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && owner && db != null)
            {
                db.Dispose();
                db = null;
            }
        }
    }

    /// <summary>
    /// Readers that another thread may cancel: each is registered under an operation token and a
    /// second key, and <see cref="CancelOperation(Guid, Guid)"/> stops the commands of that pair.
    /// </summary>
    public static class CancellableDatabaseQueries
    {
        static readonly List<Registration> registrations = new List<Registration>();

        /// <summary>A registered reader; disposing it disposes the reader and ends the registration.</summary>
        public sealed class Registration : IDisposable
        {
            internal Registration(DataRowReader reader, Guid? token, Guid key)
            {
                Object = reader;
                Token = token;
                Key = key;
            }

            public DataRowReader Object { get; private set; }

            internal Guid? Token { get; }

            internal Guid Key { get; }

            /// <summary>Whether the operation was cancelled while the reader ran.</summary>
            public bool IsCanceled { get; internal set; }

            /// <summary>Called on a database error: a cancelled reader leaves the register, so it is not cancelled again,
            /// and its error becomes a cancellation the caller ends quietly on.</summary>
            public void HandleException()
            {
                Unregister(this);
                if (IsCanceled)
                {
                    throw new EvneNo.Console.Services.Console.ConsoleServicesException(EvneNo.Console.Services.Console.ErrorCode.Canceled);
                }
            }

            public void Dispose()
            {
                Unregister(this);
                Object?.Dispose();
                Object = null;
            }
        }

        public static Registration RegisterReader(DataRowReader reader, Guid? token, Guid? key = null)
        {
            var registration = new Registration(reader, token, key ?? Guid.Empty);
            if (token.HasValue)
            {
                lock (registrations)
                {
                    registrations.Add(registration);
                }
            }
            return registration;
        }

        public static void CancelOperation(Guid token) => Cancel(r => r.Token == token);

        public static void CancelOperation(Guid token, Guid? key) => Cancel(r => r.Token == token && r.Key == (key ?? Guid.Empty));

        static void Cancel(Func<Registration, bool> match)
        {
            List<Registration> found;
            lock (registrations)
            {
                found = registrations.Where(match).ToList();
            }
            foreach (var registration in found)
            {
                registration.IsCanceled = true;
                registration.Object?.Cancel();
            }
        }

        static void Unregister(Registration registration)
        {
            lock (registrations)
            {
                registrations.Remove(registration);
            }
        }
    }

    /// <summary>
    /// A file kept in a binary column of its row: the stream holds the content and writes it back
    /// on flush and on dispose. <see cref="Existing"/> tells whether the row was found.
    /// </summary>
    public class SqlFileProxyStream : Stream
    {
        readonly IDb db;
        readonly Guid id;
        readonly SqlFieldName field;
        readonly FileAccess access;
        readonly MemoryStream content = new MemoryStream();
        bool changed;

        public SqlFileProxyStream(IDb db, Guid id, SqlFieldName field, FileAccess access)
        {
            this.db = db;
            this.id = id;
            this.field = field;
            this.access = access;
            var select = new SqlSelect(field.Table);
            select.AddField(field);
            select.Where.Add(((DbTableWithId)field.Table).Id, SqlComparisonOperator.Equal, id);
            using (var reader = db.CreateReader(select))
            {
                Existing = reader.Read();
                var data = Existing ? reader.GetBytes(0) : null;
                if (data != null)
                {
                    content.Write(data, 0, data.Length);
                    content.Position = 0;
                }
            }
        }

        public bool Existing { get; }

        public override bool CanRead => (access & FileAccess.Read) != 0;

        public override bool CanSeek => true;

        public override bool CanWrite => (access & FileAccess.Write) != 0;

        public override long Length => content.Length;

        public override long Position
        {
            get { return content.Position; }
            set { content.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead)
            {
                throw new NotSupportedException("The stream was not opened for reading.");
            }
            return content.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin) => content.Seek(offset, origin);

        public override void SetLength(long value)
        {
            CheckWrite();
            content.SetLength(value);
            changed = true;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckWrite();
            content.Write(buffer, offset, count);
            changed = true;
        }

        void CheckWrite()
        {
            if (!CanWrite)
            {
                throw new NotSupportedException("The stream was not opened for writing.");
            }
        }

        public override void Flush()
        {
            if (!changed)
            {
                return;
            }
            var update = new SqlUpdate(field.Table);
            update.AddField(field, content.ToArray());
            update.Where.Add(((DbTableWithId)field.Table).Id, SqlComparisonOperator.Equal, id);
            db.ExecuteNonQuery(update);
            changed = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
                content.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
