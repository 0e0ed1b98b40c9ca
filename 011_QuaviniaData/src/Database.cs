/*
 * The database the tables belong to: owns the connection string, tells SQL Server from Access by
 * it, and opens connections through ADO.NET's common classes. SQL Server comes from the stand-in
 * in stubs/SqlServer; anything else is an Access file reached through OLE DB.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using SqlServer;

namespace Quavinia.Data
{
    [Serializable]
    public class Database
    {
        #region Constructors
        public Database()
        {

        }

        public Database(string connectionString)
        {
            ConnectionString = new ConnectionString(connectionString);
        }
        #endregion

        #region Properties
        public ConnectionString ConnectionString { get; set; }

        public bool IsSqlServer
        {
            get { return ConnectionString.IsSqlServer; }
        }

        public bool IsAccess
        {
            get { return ConnectionString.IsAccess; }
        }

        public DbProviderFactory ProviderFactory
        {
            get { return IsSqlServer ? (DbProviderFactory)SqlServerFactory.Instance : OleDbFactory.Instance; }
        }
        #endregion

        #region Methods
        public DbConnection OpenConnection()
        {
            DbConnection connection = ProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString.Value;
            connection.Open();
            return connection;
        }
        #endregion
    }
}
