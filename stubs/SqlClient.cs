// Stand-in for the System.Data.SqlClient package, for machines without SQL Server: the classes that
// OrthoDL and BaseDL use, handing the work on to SQLite (Microsoft.Data.Sqlite) in the file that
// the connection string's Data Source names. OrthoDL's T-SQL is turned into SQLite's as each
// command is made (see System.Data.Sql.SqlDialect).
using System.Data.Common;
using System.Data.Sql;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString)
            : base("Data Source=" + new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"])
        {
        }
    }

    public class SqlCommand : SqliteCommand
    {
        public SqlCommand(string cmdText, SqlConnection connection) : base(cmdText, connection)
        {
        }

        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = SqlDialect.ToSqlite(value); }
        }

        public new SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(base.ExecuteReader());
        }
    }

    /// <summary>
    /// The type is left to SQLite, which binds a Guid and a DateTime as text in the form that
    /// the OrthoMaster script stores them (upper-case Guid, yyyy-MM-dd HH:mm:ss).
    /// </summary>
    public class SqlParameter : SqliteParameter
    {
        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
        }
    }

    public class SqlDataReader : DbDataReader
    {
        private readonly SqliteDataReader _reader;

        internal SqlDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// SQL Server answers the first column of a name that a query returns twice; SQLite's
        /// reader answers the last.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
            {
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return _reader.GetOrdinal(name);
        }

        public override bool Read() { return _reader.Read(); }
        public override void Close() { _reader.Close(); }
        protected override void Dispose(bool disposing) { if (disposing) _reader.Dispose(); }
        public override int FieldCount { get { return _reader.FieldCount; } }
        public override string GetName(int ordinal) { return _reader.GetName(ordinal); }
        public override object GetValue(int ordinal) { return _reader.GetValue(ordinal); }
        public override string GetString(int ordinal) { return _reader.GetString(ordinal); }
        public override short GetInt16(int ordinal) { return _reader.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return _reader.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return _reader.GetInt64(ordinal); }
        public override bool GetBoolean(int ordinal) { return _reader.GetBoolean(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _reader.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _reader.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return _reader.GetDouble(ordinal); }
        public override Guid GetGuid(int ordinal) { return _reader.GetGuid(ordinal); }
        public override bool IsDBNull(int ordinal) { return _reader.IsDBNull(ordinal); }

        // The rest of DbDataReader, which OrthoDL does not call.
        public override object this[int ordinal] { get { return _reader[ordinal]; } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return _reader.Depth; } }
        public override bool HasRows { get { return _reader.HasRows; } }
        public override bool IsClosed { get { return _reader.IsClosed; } }
        public override int RecordsAffected { get { return _reader.RecordsAffected; } }
        public override bool NextResult() { return _reader.NextResult(); }
        public override byte GetByte(int ordinal) { return _reader.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return _reader.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _reader.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return _reader.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return _reader.GetFloat(ordinal); }
        public override int GetValues(object[] values) { return _reader.GetValues(values); }
        public override Collections.IEnumerator GetEnumerator() { return _reader.GetEnumerator(); }
    }
}
