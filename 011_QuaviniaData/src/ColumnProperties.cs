/*
 * Holds a column's definition: name and type, fixed by the constructor, plus settable size, alias
 * and id flag. Column reads all of these except Size.
 */
using System;

namespace Quavinia.Data
{
    [Serializable]
    public class ColumnProperties
    {
        #region Constructors
        public ColumnProperties()
        {

        }

        public ColumnProperties(string name, ColumnType columnType)
        {
            Name = name;
            ColumnType = columnType;
        }
        #endregion

        #region Properties
        public string Name { get; private set; }

        public ColumnType ColumnType { get; private set; }

        public int Size { get; set; }

        /// <summary>
        /// When set, Column.DataRowKey uses this instead of Name.
        /// </summary>
        public string AliasName { get; set; }

        public bool IsIdColumn { get; set; }
        #endregion
    }
}
