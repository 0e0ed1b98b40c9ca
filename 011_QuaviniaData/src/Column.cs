/*
 * Builds SQL text fragments for one column of a table from its ColumnProperties and owning Table.
 * It produces qualified names, parameter names, ordering clauses and literal values. The Value
 * setter turns raw text into a literal whose quoting depends on the column type and, for dates, on
 * whether the table's database is Access. Name, Type and the other pass-through members read
 * Properties, which the parameterless constructor leaves null. Members that reach Table need Table
 * set first.
 */
using System;
using System.Linq;

namespace Quavinia.Data
{
    [Serializable]
    public class Column
    {
        #region Constructors
        public Column()
        {

        }

        public Column(Table table, ColumnProperties columnProperties)
        {
            Table = table;
            Properties = columnProperties;
        }
        #endregion

        #region Properties
        public Table Table { get; set; }

        public ColumnProperties Properties { get; private set; }

        public string Name
        {
            get { return Properties.Name; }
        }

        public ColumnType Type
        {
            get { return Properties.ColumnType; }
        }

        public string UniqueName
        {
            // With table "Users" and column "Id" this yields "[Users].Id".
            get { return string.Format("[{0}].{1}", Table.Name, Name); }
        }

        public string AliasName
        {
            get { return Properties.AliasName; }
        }

        public bool IsIdColumn
        {
            get { return Properties.IsIdColumn; }
        }

        public string DataRowKey
        {
            // Only a null alias falls back to Name; an empty alias is returned as is.
            get { return AliasName ?? Name; }
        }

        public string ParameterKey
        {
            get { return string.Format("@{0}", Name); }
        }

        public string SafeName
        {
            get
            {
                // The match is exact and case-sensitive, so "Note" becomes "[Note]" while "note"
                // is returned unbracketed.
                string[] reservedColumnNames = {"Password", "Privileges", "Note"};
                return reservedColumnNames.ToList().Exists(columnName => string.Equals(columnName, Name))
                    ? string.Format("[{0}]", Name)
                    : Name;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Values for any other column type are stored exactly as given, with no quoting or
                // escaping.
                if (Type == ColumnType.Varchar || Type == ColumnType.DateTime || Type == ColumnType.Memo)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // Empty date input becomes the bare keyword null, while empty text becomes
                        // an empty quoted string.
                        value = Type == ColumnType.DateTime ? "null" : "''";
                    }
                    else
                    {
                        // Quotes are doubled before wrapping, so O'Neil becomes 'O''Neil', and on
                        // Access a date becomes #2020-01-01#.
                        value = GetSafeString(value);

                        if (Type == ColumnType.DateTime && IsAccess)
                        {
                            value = "#" + value + "#";
                        }
                        else
                        {
                            value = string.Format("'{0}'", value);
                        }
                    }
                }

                _value = value;
            }
        }

        public bool IsAccess
        {
            get
            {
                // Reading this with Table or its Database null throws NullReferenceException.
                return Table.Database.IsAccess;
            }
        }

        public string Descending { get { return GetOrderingString(false); } }

        public string Ascending { get { return GetOrderingString(true); } }
        #endregion

        #region Methods
        private string GetOrderingString(bool isAscending)
        {
            // For example "[Users].Id DESC".
            return string.Format("{0} {1}", UniqueName, isAscending ? "ASC" : "DESC");
        }

        public static string GetSafeString(string value)
        {
            // Null and empty input are returned unchanged.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }
        #endregion

        #region Public Static Methods
        public static string GetValue(Database database, bool value)
        {
            var result = value ? "True" : "False";
            // SQL Server gets the quoted text 'True' or 'False'; other databases get it bare.
            if (database.IsSqlServer) result = string.Format("'{0}'", result);

            return result;
        }
        #endregion

        #region Private Fields
        private string _value;
        #endregion
    }
}
