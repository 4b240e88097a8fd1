// Replaces System.Data.SqlServerCe.SqlCeTransaction of Microsoft SQL Server Compact 4.0: wraps a SQLiteTransaction so that
// its Connection is the SqlCeConnection that began it.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        private readonly SQLiteTransaction _inner;

        internal SqlCeTransaction(SqlCeConnection connection, SQLiteTransaction inner)
        {
            _connection = connection;
            _inner = inner;
        }

        internal SQLiteTransaction Inner
        {
            get { return _inner; }
        }

        public override IsolationLevel IsolationLevel
        {
            // Reports the SQLite transaction's level, which is Serializable for every transaction
            // this connection begins, whatever level was asked for. SQL Server Compact reports the
            // level that was requested.
            get { return _inner.IsolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override void Commit()
        {
            _inner.Commit();
        }

        public override void Rollback()
        {
            _inner.Rollback();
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
