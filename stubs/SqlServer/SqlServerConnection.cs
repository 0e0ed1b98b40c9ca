// Stand-in for a SQL Server OLE DB connection (provider=sqloledb): takes the OLE DB connection string
// (Data Source=host[,port]; Initial Catalog; User ID; Password) and opens a PostgreSQL connection
// with the same settings through Npgsql.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServer
{
    public sealed class SqlServerConnection : DbConnection
    {
        private readonly NpgsqlConnection _connection = new NpgsqlConnection();
        private string _connectionString;

        public SqlServerConnection() { }

        public SqlServerConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            // Gives back the string as it was set, password included, even after Open.
            // OleDbConnection drops the password from this string once the connection is opened,
            // unless Persist Security Info is true.
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                _connection.ConnectionString = ToNpgsql(value);
            }
        }

        /// <summary>
        /// Maps the OLE DB keywords onto Npgsql's; "Data Source=host,port" gives the port. The
        /// provider and any other keyword are left out.
        /// </summary>
        public static string ToNpgsql(string oleDbConnectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = oleDbConnectionString ?? string.Empty };
            var target = new NpgsqlConnectionStringBuilder();
            foreach (string key in source.Keys)
            {
                string value = (string)source[key];
                switch (key.ToLowerInvariant())
                {
                    case "data source":
                    case "server":
                        string[] hostAndPort = value.Split(',');
                        target.Host = hostAndPort[0].Trim();
                        if (hostAndPort.Length > 1) target.Port = int.Parse(hostAndPort[1].Trim());
                        break;
                    case "initial catalog":
                    case "database":
                        target.Database = value;
                        break;
                    case "user id":
                    case "uid":
                        target.Username = value;
                        break;
                    case "password":
                    case "pwd":
                        target.Password = value;
                        break;
                }
            }
            return target.ConnectionString;
        }

        public override string Database { get { return _connection.Database; } }

        public override string DataSource { get { return _connection.DataSource; } }

        public override string ServerVersion { get { return _connection.ServerVersion; } }

        public override ConnectionState State { get { return _connection.State; } }

        internal NpgsqlConnection Inner { get { return _connection; } }

        public override void ChangeDatabase(string databaseName)
        {
            _connection.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            _connection.Open();
        }

        public override void Close()
        {
            _connection.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // Hands back Npgsql's own transaction, so its Connection is the inner NpgsqlConnection
            // rather than this object. OleDbConnection's transactions name the OleDbConnection
            // that began them.
            return _connection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand(_connection.CreateCommand()) { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _connection.Dispose();
            base.Dispose(disposing);
        }
    }
}
