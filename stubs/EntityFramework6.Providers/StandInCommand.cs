// Stand-in for the command/reader layer of MySql.Data.EntityFramework and EntityFramework6.Npgsql: runs the
// MySqlCommand/NpgsqlCommand and hands EF each column in the CLR type its model expects
// (COUNT is bigint on both servers, MySQL booleans may come as numbers, PostgreSQL EXTRACT as double).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace EntityFramework6.Providers
{
    internal sealed class StandInCommand : DbCommand
    {
        private readonly DbCommand inner;
        private readonly Dictionary<string, Type> resultTypes;

        public StandInCommand(DbCommand inner, Dictionary<string, Type> resultTypes)
        {
            this.inner = inner;
            this.resultTypes = resultTypes;
        }

        public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get => inner.DesignTimeVisible; set => inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbConnection DbConnection { get => inner.Connection; set => inner.Connection = value; }
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = value; }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        public override void Cancel() => inner.Cancel();
        public override int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public override object ExecuteScalar() => inner.ExecuteScalar();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();

        /// <summary>
        /// The SequentialAccess flag the caller asks for is dropped before the inner command runs.
        /// The inner reader therefore loads each whole row, so a column can be read again or out of
        /// order. A provider's own command runs its reader with exactly the behavior it is given.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) =>
            new TypedDataReader(inner.ExecuteReader(behavior & ~CommandBehavior.SequentialAccess), resultTypes);

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    internal sealed class TypedDataReader : DbDataReader
    {
        private readonly DbDataReader inner;
        private readonly Dictionary<string, Type> resultTypes;
        private Type[] columnTypes;

        public TypedDataReader(DbDataReader inner, Dictionary<string, Type> resultTypes)
        {
            this.inner = inner;
            this.resultTypes = resultTypes;
        }

        private Type Expected(int ordinal)
        {
            if (columnTypes == null)
            {
                columnTypes = new Type[inner.FieldCount];
                for (int i = 0; i < columnTypes.Length; i++)
                    resultTypes.TryGetValue(inner.GetName(i), out columnTypes[i]);
            }
            return columnTypes[ordinal];
        }

        public override object GetValue(int ordinal) => Convert(inner.GetValue(ordinal), Expected(ordinal));

        private static object Convert(object value, Type type)
        {
            if (type == null || value == null || value is DBNull || type.IsInstanceOfType(value)) return value;
            if (type == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
            if (type == typeof(DateTimeOffset)) return new DateTimeOffset(System.Convert.ToDateTime(value, CultureInfo.InvariantCulture));
            if (type == typeof(TimeSpan) && value is DateTime dt) return dt.TimeOfDay;
            if (value is IConvertible) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture); // MySqlDateTime
            return value;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool GetBoolean(int ordinal) => (bool)Convert(inner.GetValue(ordinal), typeof(bool));
        public override byte GetByte(int ordinal) => (byte)Convert(inner.GetValue(ordinal), typeof(byte));
        public override char GetChar(int ordinal) => (char)Convert(inner.GetValue(ordinal), typeof(char));
        public override DateTime GetDateTime(int ordinal) => (DateTime)Convert(inner.GetValue(ordinal), typeof(DateTime));
        public override decimal GetDecimal(int ordinal) => (decimal)Convert(inner.GetValue(ordinal), typeof(decimal));
        public override double GetDouble(int ordinal) => (double)Convert(inner.GetValue(ordinal), typeof(double));
        public override float GetFloat(int ordinal) => (float)Convert(inner.GetValue(ordinal), typeof(float));
        public override Guid GetGuid(int ordinal) => (Guid)Convert(inner.GetValue(ordinal), typeof(Guid));
        public override short GetInt16(int ordinal) => (short)Convert(inner.GetValue(ordinal), typeof(short));
        public override int GetInt32(int ordinal) => (int)Convert(inner.GetValue(ordinal), typeof(int));
        public override long GetInt64(int ordinal) => (long)Convert(inner.GetValue(ordinal), typeof(long));
        public override string GetString(int ordinal) => (string)Convert(inner.GetValue(ordinal), typeof(string));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        /// <summary>
        /// When the model names a CLR type for the column, that type is reported here. A provider's
        /// reader instead reports the type of the values it returns from the server.
        /// GetDataTypeName still gives the server's type name.
        /// </summary>
        public override Type GetFieldType(int ordinal) => Expected(ordinal) ?? inner.GetFieldType(ordinal);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override int Depth => inner.Depth;
        public override bool Read() => inner.Read();

        public override bool NextResult()
        {
            columnTypes = null;
            return inner.NextResult();
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override void Close() => inner.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
