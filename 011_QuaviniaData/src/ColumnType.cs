/*
 * The type of a table column. 011 and 008 name the types in two vocabularies; names that mean one
 * type share one value, so Column.Value quotes them alike.
 */
namespace Quavinia.Data
{
    public enum ColumnType
    {
        Identity,
        AutoInt = Identity,
        Integer,
        Int = Integer,
        Varchar,
        VarChar = Varchar,
        String = Varchar,
        Memo,
        Lob = Memo,
        DateTime,
        Date = DateTime,
        Blob,
        LongVarBinary = Blob
    }
}
