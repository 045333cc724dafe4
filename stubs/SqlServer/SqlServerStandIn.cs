// Stand-in for SQL Server, which can't be had here: an ADO.NET provider (DbProviderFactory) over a SQLite
// file through Mono.Data.Sqlite. Its commands rewrite only the T-SQL that the project sends (TSql.Rewrite);
// its readers throw when a column is read with no current row, as SQL Server's do.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SoldeVex.Stubs.SqlServer
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand(new SqliteCommand());
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }
    }

    /// <summary>
    /// A connection to the SQLite file of "Data Source" (a relative path is taken from the application's folder),
    /// in WAL mode so that one connection can read while another writes. SQLite has one writer at a time: a write
    /// from a second connection while a transaction is open waits two seconds at most, then fails.
    /// </summary>
    public sealed class StandInConnection : DbConnection
    {
        private readonly SqliteConnection inner = new SqliteConnection();
        private string connectionString;

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(value);
                if (!Path.IsPathRooted(builder.DataSource))
                    builder.DataSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, builder.DataSource);
                builder.DefaultTimeout = 2;
                // "Default": Mono.Data.Sqlite's Open leaves the journal mode alone (else it sets Delete at each open).
                inner.ConnectionString = builder.ConnectionString + ";Journal Mode=Default";
            }
        }

        public override string Database { get { return inner.Database; } }
        public override string DataSource { get { return inner.DataSource; } }
        public override string ServerVersion { get { return inner.ServerVersion; } }
        public override ConnectionState State { get { return inner.State; } }

        public override void ChangeDatabase(string databaseName)
        {
            inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            inner.Open();
            using (SqliteCommand pragma = new SqliteCommand("PRAGMA busy_timeout=2000; PRAGMA journal_mode;", inner))
            {
                // WAL stays set in the file; setting it again would wait for a writer.
                if (!"wal".Equals(pragma.ExecuteScalar()))
                {
                    pragma.CommandText = "PRAGMA journal_mode=WAL;";
                    pragma.ExecuteNonQuery();
                }
            }
        }

        public override void Close()
        {
            inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return inner.BeginTransaction();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand(inner.CreateCommand()) { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }

        internal SqliteConnection Inner { get { return inner; } }
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly SqliteCommand inner;
        private StandInConnection connection;

        internal StandInCommand(SqliteCommand inner)
        {
            this.inner = inner;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (StandInConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (SqliteTransaction)value; }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        private SqliteCommand Rewritten()
        {
            inner.CommandText = TSql.Rewrite(CommandText);
            return inner;
        }

        public override int ExecuteNonQuery()
        {
            return Rewritten().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Rewritten().ExecuteScalar();
        }

        /// <summary>
        /// The rows, loaded as they come (no key merges rows; a repeated column name gets a number, as
        /// DataTable.Load names it), behind a DataTableReader (which throws on a read with no current row).
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            DataTable table = new DataTable();
            using (SqliteDataReader reader = Rewritten().ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    table.Columns.Add(table.Columns.Contains(name) ? name + i : name, typeof(object));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            if ((behavior & CommandBehavior.CloseConnection) != 0)
                connection.Close();
            return table.CreateDataReader();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
