// Stand-in for a SQL Server OLE DB command: rewrites its T-SQL text into PostgreSQL's (see TSql)
// when it runs, and runs it through Npgsql. Parameters are Npgsql's.
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;

namespace SqlServer
{
    public sealed class SqlServerCommand : DbCommand
    {
        private readonly NpgsqlCommand _command;
        private SqlServerConnection _connection;

        public SqlServerCommand(NpgsqlCommand command)
        {
            _command = command;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get { return _command.CommandTimeout; }
            set { _command.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _command.CommandType; }
            set { _command.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return _command.UpdatedRowSource; }
            set { _command.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (SqlServerConnection)value;
                _command.Connection = _connection == null ? null : _connection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _command.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return _command.Transaction; }
            set { _command.Transaction = (NpgsqlTransaction)value; }
        }

        public override void Cancel()
        {
            _command.Cancel();
        }

        public override void Prepare()
        {
            Rewrite();
            _command.Prepare();
        }

        protected override DbParameter CreateDbParameter()
        {
            return _command.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            Rewrite();
            return _command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Rewrite();
            return _command.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Rewrite();
            return _command.ExecuteReader(behavior);
        }

        private void Rewrite()
        {
            // Positional ? markers take the parameters' names in order; unnamed ones get @p<n>.
            for (int i = 0; i < _command.Parameters.Count; i++)
            {
                // The generated name stays on the parameter after the command runs. OleDbCommand
                // binds ? markers by position and leaves parameter names as they are.
                if (string.IsNullOrEmpty(_command.Parameters[i].ParameterName)) _command.Parameters[i].ParameterName = "@p" + i;
            }
            string[] names = _command.Parameters.Select(p => p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName).ToArray();
            _command.CommandText = TSql.ToPostgreSql(CommandText, names);
        }
    }
}
