/*
 * Base of the managers: the Database they share (set by the program before the first manager is
 * made), the Study table on it, and reading and updating through the Database's provider.
 */
using System;
using System.Data;
using System.Data.Common;
using Quavinia.Common.Logic.Entity.Tables;
using Quavinia.Data;
using Quavinia.Framework.Common.Errors;

namespace Quavinia.Common.Logic.Manager
{
    public class BaseManager
    {
        #region Private Fields
        private static StudyTable _studyTable;
        #endregion

        #region Properties
        public static Database Database { get; set; }

        protected BaseTable BaseTable { get; set; }

        protected StudyTable StudyTable
        {
            get
            {
                if (_studyTable == null || _studyTable.Database != Database)
                    _studyTable = new StudyTable(Database);

                return _studyTable;
            }
        }

        protected bool IsAccess
        {
            get { return Database.IsAccess; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the first row the select gives, or null when it gives none.
        /// </summary>
        protected DataRow Read(string select)
        {
            using (DbConnection connection = Database.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = select;

                var table = new DataTable();
                using (DbDataReader reader = command.ExecuteReader())
                    table.Load(reader);

                return table.Rows.Count > 0 ? table.Rows[0] : null;
            }
        }

        protected Result Update(string sql)
        {
            return Update(sql, null);
        }

        /// <summary>
        /// Runs the statement with the parameter, if any, for its ? marker; a failure is returned
        /// in the Result, not thrown.
        /// </summary>
        protected Result Update(string sql, DbParameter parameter)
        {
            var result = new Result(true);

            try
            {
                using (DbConnection connection = Database.OpenConnection())
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (parameter != null)
                        command.Parameters.Add(parameter);

                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                result.Exception = exception;
            }

            return result;
        }

        /// <summary>
        /// A binary parameter of the Database's provider (OLE DB's, or the SQL Server stand-in's).
        /// </summary>
        protected DbParameter GetBinaryOleDbParameter(Column column, byte[] bytes)
        {
            DbParameter parameter = Database.ProviderFactory.CreateParameter();
            parameter.ParameterName = column.ParameterKey;
            parameter.DbType = DbType.Binary;
            parameter.Value = bytes;

            return parameter;
        }
        #endregion
    }
}
