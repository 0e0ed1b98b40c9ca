/*
 * Base of the table classes: a Quavinia.Data.Table whose typed getters read a DataRow by a
 * column's alias, or its name when it has none, and map DBNull to null (0 for numbers and
 * DateTime.MinValue for dates that can't be null).
 */
using System;
using System.Data;
using Quavinia.Data;

namespace Quavinia.Common.Logic.Entity.Tables
{
    [Serializable]
    public class BaseTable : Table
    {
        #region Constructors
        public BaseTable()
        {

        }

        public BaseTable(Database database, string name) : base(database, name)
        {

        }
        #endregion

        #region Methods
        protected int GetInt(DataRow dataRow, Column column)
        {
            object value = GetValue(dataRow, column);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        protected string GetString(DataRow dataRow, Column column)
        {
            object value = GetValue(dataRow, column);
            return value == null ? null : Convert.ToString(value);
        }

        protected DateTime GetDateTime(DataRow dataRow, Column column)
        {
            return GetNullableDateTime(dataRow, column) ?? DateTime.MinValue;
        }

        protected DateTime? GetNullableDateTime(DataRow dataRow, Column column)
        {
            object value = GetValue(dataRow, column);
            return value == null ? (DateTime?)null : Convert.ToDateTime(value);
        }

        public byte[] GetBinary(DataRow dataRow, Column column)
        {
            return (byte[])GetValue(dataRow, column);
        }

        private static object GetValue(DataRow dataRow, Column column)
        {
            object value = dataRow[column.DataRowKey];
            return value == DBNull.Value ? null : value;
        }
        #endregion
    }
}
