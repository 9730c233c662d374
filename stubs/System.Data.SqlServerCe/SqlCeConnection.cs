// Stands in for SQL Server Compact's SqlCeConnection: the connection 003 DapperContext opens for Dapper's counts,
// handed on to a SQLiteConnection on the same connection string (the local database is a SQLite file).
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private readonly SQLiteConnection _connection;

        public SqlCeConnection(string connectionString)
        {
            _connection = new SQLiteConnection(connectionString);
        }

        public override string ConnectionString { get => _connection.ConnectionString; set => _connection.ConnectionString = value; }
        public override string Database => _connection.Database;
        public override string DataSource => _connection.DataSource;
        public override string ServerVersion => _connection.ServerVersion;
        public override ConnectionState State => _connection.State;

        public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);
        public override void Open() => _connection.Open();
        public override void Close() => _connection.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => _connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
