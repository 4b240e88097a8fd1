// Replaces System.Data.SqlServerCe.SqlCeCommand of Microsoft SQL Server Compact 4.0: wraps a SQLiteCommand, which accepts
// only SQLite connections and transactions, and hands it the ones inside the SqlCeConnection / SqlCeTransaction it is given.
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand, ICloneable
    {
        // SQL Server Compact's catalog view of indexes, with the columns read here, taken from SQLite's catalog.
        private static readonly Regex _indexesView = new Regex(@"\bINFORMATION_SCHEMA\.INDEXES\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private const string _sqliteIndexes = "(SELECT tbl_name AS TABLE_NAME, name AS INDEX_NAME FROM sqlite_master WHERE type = 'index')";

        private readonly SQLiteCommand _inner;
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        internal SqlCeCommand(SQLiteCommand inner, SqlCeConnection connection)
        {
            _inner = inner;
            _connection = connection;
        }

        public override string CommandText
        {
            get { return _inner.CommandText; }
            // Unlike SQL Server Compact's SqlCeCommand, which keeps the text as assigned, this
            // stores the rewritten text, so reading CommandText back gives the sqlite_master
            // subquery in place of INFORMATION_SCHEMA.INDEXES.
            set { _inner.CommandText = value == null ? null : _indexesView.Replace(value, _sqliteIndexes); }
        }

        public override int CommandTimeout
        {
            get { return _inner.CommandTimeout; }
            set { _inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _inner.CommandType; }
            set { _inner.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return _inner.UpdatedRowSource; }
            set { _inner.UpdatedRowSource = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return _inner.DesignTimeVisible; }
            set { _inner.DesignTimeVisible = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (SqlCeConnection)value;
                _inner.Connection = _connection == null ? null : _connection.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set
            {
                _transaction = (SqlCeTransaction)value;
                _inner.Transaction = _transaction == null ? null : _transaction.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _inner.Parameters; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        public override void Cancel()
        {
            _inner.Cancel();
        }

        public override void Prepare()
        {
            _inner.Prepare();
        }

        public override int ExecuteNonQuery()
        {
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return _inner.ExecuteReader(behavior);
        }

        // EF clones the prototype command of a command definition for every execution.
        public object Clone()
        {
            return new SqlCeCommand((SQLiteCommand)_inner.Clone(), _connection) { _transaction = _transaction };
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
