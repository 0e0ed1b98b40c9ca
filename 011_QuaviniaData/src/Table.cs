/*
 * Describes one table for building SQL: columns are stored by exact name but found ignoring case,
 * and GetSelector turns them into a comma-separated SELECT list, qualified by the correlation name
 * when one is set and by the table name otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quavinia.Data {
    [Serializable]
    public class Table {
        private string _correlationName = null;

        public Table() { }

			public Table(Database database, string name) {
				this.Database = database;
				this.Name = name;
			}

        Database _Database;

        public Database Database {
            get { return _Database; }
            private set { _Database = value; }
        }


        string _Name;

        public string Name {
            get { return _Name; }
            private set { _Name = value; }
        }
        
	public string SafeName { get { return string.Format ("[{0}]", Name); } }

        public string CorrelationName {
            get { return _correlationName; }
            // Setting this rewrites Properties.AliasName on columns already added, to "C" + table
            // Name + column name (table Orders, column Id gives "COrdersId"); columns added later
            // are not touched.
            set {
                _correlationName = value;
                ColumnDictionary.Values.ToList().ForEach(column => column.Properties.AliasName = "C" + Name + column.Name);
            }
        }

        public void AddColumn(Column column) {
            // The dictionary compares keys exactly, so adding a name twice throws, while "Id" and
            // "ID" can both be added.
            this.ColumnDictionary.Add(column.Name, column);
        }

        public Column GetColumn(string columnName) {
            // A linear scan returns the first key that matches ignoring case, or null when none
            // does.
            string matchingKey = ColumnDictionary.Keys.FirstOrDefault(key => key.Equals(columnName, StringComparison.OrdinalIgnoreCase));
            return matchingKey != null ? ColumnDictionary[matchingKey] : null;
        }

        Dictionary<string, Column> _columnDictionary = new Dictionary<string, Column>();
        public Dictionary<string, Column> ColumnDictionary {
            get { return _columnDictionary; }
            set { _columnDictionary = value; }
        }

        public string GetSelector() {
            return string.Join(",", ColumnDictionary.Values.Select(column => this.GetColumnToSelect(column)).ToArray());
        }

        /// <summary>
        /// Table Orders with no correlation name and column Id aliased X gives "[Orders].Id AS X";
        /// the column name itself is not bracketed.
        /// </summary>
        private string GetColumnToSelect(Column column) {
            string useAlias = string.IsNullOrEmpty(column.AliasName) ? string.Empty : " AS " + column.AliasName;
            string correlationName = string.IsNullOrEmpty(CorrelationName) ? Name : CorrelationName;
            return string.Format("[{0}].{1}{2}", correlationName, column.Name, useAlias);
        }
    }
}
