// Replaces System.Data.SqlServerCe.SqlCeConnection of Microsoft SQL Server Compact 4.0: a connection to one database file,
// kept in SQLite. SQLiteConnection is sealed, so this wraps one.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SQLiteConnection _inner;

        public SqlCeConnection()
            : this(new SQLiteConnection())
        {
        }

        private SqlCeConnection(SQLiteConnection inner)
        {
            _inner = inner;
            // EF follows the store connection's state through this event.
            _inner.StateChange += (sender, e) => OnStateChange(e);
        }

        internal SQLiteConnection Inner
        {
            get { return _inner; }
        }

        public override string ConnectionString
        {
            get { return _inner.ConnectionString; }
            set { _inner.ConnectionString = value; }
        }

        public override string Database
        {
            get { return _inner.Database; }
        }

        public override string DataSource
        {
            get { return _inner.DataSource; }
        }

        public override string ServerVersion
        {
            get { return _inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return _inner.State; }
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return SqlCeProviderFactory.Instance; }
        }

        public override void ChangeDatabase(string databaseName)
        {
            _inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            _inner.Open();

            // SQL Server Compact always enforces foreign keys (and their cascades); SQLite only when asked.
            using (var command = _inner.CreateCommand())
            {
                command.CommandText = "PRAGMA foreign_keys = ON";
                command.ExecuteNonQuery();
            }
        }

        public override void Close()
        {
            _inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // SQL Server Compact locks rows, so two transactions that read and then write different rows both go
            // through. SQLite locks the whole file, and two deferred ("BEGIN") transactions that read first cannot
            // both upgrade to write: one fails at once with "database is locked". Each transaction therefore takes the
            // write lock when it begins ("BEGIN IMMEDIATE"), and the others wait for it.
            return new SqlCeTransaction(this, _inner.BeginTransaction(IsolationLevel.Serializable));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(_inner.CreateCommand(), this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
