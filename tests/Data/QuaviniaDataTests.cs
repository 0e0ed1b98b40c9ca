/*
 * Checks the SQL text the data layer builds, with no server involved: select lists from tables and
 * columns, literal values for each column type, and how the connection string picks the SQL Server
 * or Access dialect. The two shared Database objects differ only in provider, and that alone
 * switches how dates and booleans are written.
 */
using Quavinia.Data;
using Xunit;

namespace Tests.Data
{
    public class QuaviniaDataTests
    {
        private static readonly Database SqlServer = new Database("Provider=SQLOLEDB;Data Source=127.0.0.1;Initial Catalog=q");
        private static readonly Database Access = new Database(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\q.mdb");

        /// <summary>
        /// Builds a column bound to table and registers it, so it shows up in the table's selector;
        /// a null alias adds no AS clause.
        /// </summary>
        private static Column AddColumn(Table table, string name, ColumnType type, string alias = null)
        {
            var column = new Column(table, new ColumnProperties(name, type) { AliasName = alias });
            table.AddColumn(column);
            return column;
        }

        [Fact]
        public void SelectListQualifiesColumnsByTableOrCorrelationName()
        {
            var table = new Table(SqlServer, "Orders");
            AddColumn(table, "Id", ColumnType.Identity);
            AddColumn(table, "Title", ColumnType.String, "OrderTitle");
            Assert.Equal("[Orders].Id,[Orders].Title AS OrderTitle", table.GetSelector());

            // Once a correlation name is set, columns are qualified by it and each one gets a
            // generated alias of C, table name and column name, which replaces the alias given for
            // Title.
            table.CorrelationName = "o";
            Assert.Equal("[o].Id AS COrdersId,[o].Title AS COrdersTitle", table.GetSelector());
        }

        [Fact]
        public void ColumnValueQuotesTextAndDatesUnderEveryTypeName()
        {
            var table = new Table(SqlServer, "T");
            foreach (var type in new[] { ColumnType.Varchar, ColumnType.VarChar, ColumnType.String, ColumnType.Memo, ColumnType.Lob })
            {
                // Reading Value back gives the SQL literal: single quotes are doubled and the
                // whole is wrapped, so O'Brien becomes 'O''Brien' under each of the five text
                // types.
                var text = new Column(table, new ColumnProperties("C", type)) { Value = "O'Brien" };
                Assert.Equal("'O''Brien'", text.Value);
                text.Value = "'Brien";
                Assert.Equal("'''Brien'", text.Value);
                text.Value = "";
                Assert.Equal("''", text.Value);
            }
            var date = new Column(table, new ColumnProperties("D", ColumnType.Date)) { Value = "2020-01-02" };
            Assert.Equal("'2020-01-02'", date.Value);
            // A null value becomes the bare keyword null, while the empty string above stays a
            // quoted empty literal.
            date.Value = null;
            Assert.Equal("null", date.Value);
            // Access wraps dates in # instead of quotes; integers stay unquoted under either
            // dialect.
            Assert.Equal("#2020-01-02#", new Column(new Table(Access, "T"), new ColumnProperties("D", ColumnType.DateTime)) { Value = "2020-01-02" }.Value);
            Assert.Equal("7", new Column(table, new ColumnProperties("I", ColumnType.Int)) { Value = "7" }.Value);
        }

        [Fact]
        public void ConnectionStringTellsSqlServerFromAccess()
        {
            Assert.True(SqlServer.IsSqlServer);
            Assert.False(SqlServer.IsAccess);
            Assert.True(Access.IsAccess);
            Assert.False(Access.IsSqlServer);
            // Booleans follow the dialect too: quoted text for SQL Server, bare for Access.
            Assert.Equal("'True'", Column.GetValue(SqlServer, true));
            Assert.Equal("False", Column.GetValue(Access, false));
        }
    }
}
