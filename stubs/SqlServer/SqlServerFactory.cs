// Stand-in for Microsoft SQL Server reached through OLE DB (provider=sqloledb), which can't be had here:
// the provider factory Quavinia.Data.Database uses when its connection string names SQL Server. Its
// connections and commands hand the work on to a PostgreSQL server through Npgsql.
using System.Data.Common;
using Npgsql;

namespace SqlServer
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerCommand(new NpgsqlCommand());
        }

        public override DbParameter CreateParameter()
        {
            return new NpgsqlParameter();
        }
    }
}
