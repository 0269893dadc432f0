// Stand-in for the System.Data.OleDb package, which works on Windows only: the classes that
// SesameDL uses, writing the Sesame database to a SQLite file (Microsoft.Data.Sqlite) in place of
// the Access file that the connection string's Data Source names.
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : SqliteConnection
    {
        public OleDbConnection(string connectionString)
            : base("Data Source=" + new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"])
        {
        }

        /// <summary>
        /// Deferred, as Access's are: the separate connections that SesameDL opens while this
        /// transaction is open can still write.
        /// </summary>
        public new OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(BeginTransaction(true));
        }
    }

    public class OleDbTransaction : IDisposable
    {
        internal readonly SqliteTransaction Transaction;

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            Transaction = transaction;
        }

        public void Commit()
        {
            Transaction.Commit();
        }

        public void Dispose()
        {
            Transaction.Dispose();
        }
    }

    public class OleDbCommand : SqliteCommand
    {
        // A quoted string, kept as it is, or an Access #date# literal.
        private static readonly Regex DateLiteral = new Regex("'[^']*'|#([^#']+)#");

        public OleDbCommand(string cmdText, OleDbConnection connection) : base(cmdText, connection)
        {
        }

        public OleDbCommand(string cmdText, OleDbConnection connection, OleDbTransaction transaction)
            : base(cmdText, connection, transaction.Transaction)
        {
        }

        /// <summary>
        /// Access reads a #date# literal as month/day/year (or year-month-day) whatever the
        /// machine's culture; it is stored as ISO date text, with the time when the literal has one.
        /// </summary>
        public override string CommandText
        {
            get { return base.CommandText; }
            set
            {
                base.CommandText = value == null ? value : DateLiteral.Replace(value, m => !m.Groups[1].Success ? m.Value
                    : "'" + DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture).ToString(
                        m.Groups[1].Value.Contains(":") ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture) + "'");
            }
        }
    }
}
