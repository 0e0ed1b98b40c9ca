/*
 * Checks the shared helpers one fact at a time: DataParser's culture-bound formatting and parsing,
 * SettingsXml writing a settings file and reading it back, with node arrays, the XML helpers'
 * fallbacks on bad input, string extensions that clip instead of throwing, and TraceForm's window.
 * Tests that change state outside themselves, such as the thread culture, a temp file or an open
 * window, undo it in a finally block so that later tests start clean.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Quavinia.Common.Diagnostics;
using Quavinia.Common.Globalization;
using Quavinia.Common.XML;
using Xunit;

namespace Tests.Build
{
    public class CommonTests
    {
        [Fact]
        public void DataParserUsesItsOwnCultureNotTheThreads()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma for decimals, so the first asserts only pass if
            // DataParser ignores the thread culture: 1234.5 formats with a point, and in "1,234.5"
            // the comma is read as a group separator.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var dp = new DataParser();
                Assert.Equal("1234.5", dp.FormatDouble(1234.5));
                Assert.Equal(1234.5, dp.GetDouble("1,234.5"));
                // Month first: 3/7/2021 is 7 March.
                Assert.Equal("3/7/2021", dp.FormatDate(new DateTime(2021, 3, 7)));
                Assert.Equal(new DateTime(2021, 3, 7), dp.GetDate("3/7/2021"));
                Assert.Equal("", dp.FormatDate((DateTime?)null));

                // Setting Culture by name does switch the parser: in de-DE 1234.5 becomes
                // "1234,5", and in "1.234,5" the point is the group separator.
                dp.Culture = "de-DE";
                Assert.Equal("1234,5", dp.FormatSingle(1234.5f));
                Assert.Equal(1234.5m, dp.GetDecimal("1.234,5"));
            }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }

        [Fact]
        public void DataParserBadInputGivesZeroOrNullAndIsInvalid()
        {
            var dp = new DataParser();
            // Unparseable text gives zero, and an unparseable date gives null, rather than an
            // exception.
            Assert.Equal(0d, dp.GetDouble("abc"));
            Assert.Null(dp.GetNullableDate("not a date"));
            Assert.False(dp.IsValidEntry("abc", TypeCode.Double));
            // The range follows the type code: 3000000000 is over Int32's limit but fits Int64,
            // and 40000 is over Int16's maximum of 32767.
            Assert.True(dp.IsValidEntry("3000000000", TypeCode.Int64));
            Assert.False(dp.IsValidEntry("40000", TypeCode.Int16));
            Assert.True(dp.IsValidEntry("anything", TypeCode.String));
            // With false, a year before 1753 is raised to 1/1/1753; with true, the date is kept as
            // it is.
            Assert.Equal("1/1/1753 12:00 AM", dp.FormatDateTimeForDatabase(new DateTime(1200, 1, 1), false));
            Assert.Equal("1/1/1200 12:00 AM", dp.FormatDateTimeForDatabase(new DateTime(1200, 1, 1), true));
        }

        [Fact]
        public void SettingsXmlWritesTheFileAndReadsItBack()
        {
            string path = Path.GetTempFileName();
            try
            {
                var w = new SettingsXml("App", path);
                // Arguments are value, name, section and attribute; SetValue reports true for each
                // stored value and false for null.
                Assert.True(w.SetValue(2.5, "Zoom", "View", "Value"));
                Assert.True(w.SetValue(true, "Grid", "View", "Value"));
                Assert.True(w.SetValue(new DateTime(2020, 12, 31), "Last", "Study", "Value"));
                Assert.False(w.SetValue(null, "None", "View", "Value"));
                w.Save();

                // A second instance on the same path reads the saved file through Init, which
                // proves Save wrote it.
                var r = new SettingsXml("App", path);
                Assert.True(r.Init());
                // Both View values share one Section node rather than one node each.
                Assert.Equal(1, r.Document.SelectNodes("/App/Settings/Section[@Name='View']").Count);
                Assert.Equal(2.5, r.GetValue(TypeCode.Double, "Zoom", "View", "Value", -1.0));
                Assert.Equal(true, r.GetValue(TypeCode.Boolean, "Grid", "View", "Value", false));
                Assert.Equal(new DateTime(2020, 12, 31), r.GetValue(TypeCode.DateTime, "Last", "Study", "Value", DateTime.MinValue));
                // A missing entry returns the default passed in; the untyped overload returns
                // empty text.
                Assert.Equal(-1.0, r.GetValue(TypeCode.Double, "Missing", "View", "Value", -1.0));
                Assert.Equal("", r.GetValue("Missing", "View"));
                // Init returns false when no file exists, here a path below a file.
                Assert.False(new SettingsXml("App", Path.Combine(path, "none.xml")).Init());
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void SettingsXmlNodeArraysAndDelete()
        {
            var s = new SettingsXml();
            s.RootNodeName = "Details";
            // An instance with no path is filled from a string once RootNodeName matches the root
            // element.
            Assert.True(s.InitXML("<Details><Group Name='A' Value='Patient'/><Group Name='B'/><List/></Details>"));

            // The spec row holds attribute, type and default triples; the result has one row per
            // Group and one column per triple, and the default "none" fills B's missing Value.
            object[,] groups = s.GetNodesArray("Group", new object[,] { { "Name", TypeCode.String, "", "Value", TypeCode.String, "none" } });
            Assert.Equal(new object[,] { { "A", "Patient" }, { "B", "none" } }, groups);
            // Both give null: the first passes a name and type with no default, and the second
            // names nodes that don't exist.
            Assert.Null(s.GetNodesArray("Group", "Name", TypeCode.String));
            Assert.Null(s.GetNodesArray("Nothing", "Name", TypeCode.String, ""));

            // Each outer entry becomes one Item under List, with each pair as an attribute name
            // and value; the XPath filter then reads the second Item back, typed.
            Assert.True(s.SetNodesArray("List", "Item", new object[,,] { { { "N", 1 }, { "W", 0.5 } }, { { "N", 2 }, { "W", 1.5 } } }));
            Assert.Equal(new object[,] { { 2, 1.5 } }, s.GetNodesArray("List/Item[@N='2']", "N", TypeCode.Int32, 0, "W", TypeCode.Double, 0.0));

            // The test expects only the first matching Group, A, to go, so B remains.
            s.DeleteNode("Group");
            Assert.Equal("B", s.GetCustomValue("//Group", "Name"));
        }

        [Fact]
        public void XmlHelpersNeverThrow()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<R><Entry Name='Size' Value='12.5'/><Entry Name='On' Value='TRUE'/><Entry Name='Bad' Value='x'/></R>");
            XmlNode root = doc.DocumentElement;

            Assert.Equal(12.5, XML.GetParamValue(root, "Size", TypeCode.Double));
            Assert.Equal(true, XML.GetParamValue(root, "On", TypeCode.Boolean));
            // Text that can't be converted gives zero boxed in the requested type, so the Int16
            // result unboxes only as short.
            Assert.Equal(0, XML.GetParamValue(root, "Bad", TypeCode.Int32));
            Assert.Equal((short)0, (short)XML.GetParamValue(root, "Bad", TypeCode.Int16));
            Assert.Equal(7, XML.GetParamValue(root, "Missing", TypeCode.Int32, 7));
            Assert.Equal("", XML.SafeAttributeValue(null, "Value"));
            // An invalid XPath gives null rather than throwing, while a valid path with no match
            // gives an empty list.
            Assert.Null(XML.SafeElementNode(root, "[[bad"));
            Assert.Null(XML.SafeElementNodeList(root, "[[bad"));
            Assert.Empty(XML.SafeElementNodeList(root, "Nothing"));
            Assert.Null(XML.SafeAttributeNode(root.FirstChild, "Missing"));
            // With an empty path, a document parsed from a string has no file to go to, so the
            // save reports false.
            Assert.False(XML.SafeSaveDocument(ref doc, "", false));

            // a document loaded from a file is saved back to it
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<R/>");
                var loaded = new XmlDocument();
                loaded.Load(path);
                loaded.DocumentElement.SetAttribute("A", "1");
                Assert.True(XML.SafeSaveDocument(ref loaded, "", false));
                Assert.Contains("A=\"1\"", File.ReadAllText(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void StringExtensionsClipInsteadOfThrowing()
        {
            // Start and length are clipped to the string: from 1 with length 5, "abc" gives "bc";
            // a start at or past the end gives empty text.
            Assert.Equal("bc", "abc".SafeSubstring(1, 5));
            Assert.Equal("b", "abc".SafeSubstring(1, 1));
            Assert.Equal("", "abc".SafeSubstring(3, 2));
            Assert.Equal("", "abc".SafeSubstring(4));
            Assert.True(((string)null).IsEmpty());
            Assert.True("x".IsNotEmpty());
            Assert.Equal("a-1", "{0}-{1}".ToFormat("a", 1));
        }

        [Fact]
        public void TraceFormShowsTracedText()
        {
            // The test expects the first trace to open the window but not to appear in its list,
            // while the second one does.
            TraceForm.AddTrace("opens the window");
            TraceForm.AddTrace("right after opening");
            Form form = null;
            // The window appears asynchronously, so the test polls 200 times at 50 ms, about ten
            // seconds, for a visible TraceForm.
            for (int i = 0; i < 200 && form == null; i++)
            {
                Thread.Sleep(50);
                form = Application.OpenForms.OfType<TraceForm>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(form);
            var list = (ListBox)form.Controls[0];
            // SelectedIndex and Close go through Invoke because the window has its own thread; the
            // finally block closes it even when an assert fails.
            try
            {
                TraceForm.AddTrace("first line");
                TraceForm.AddTrace("second line");
                Assert.Equal(new object[] { "right after opening", "first line", "second line" }, list.Items.Cast<object>().ToArray());
                // The newest line, index 2, is expected to be selected.
                Assert.Equal(2, (int)form.Invoke((Func<int>)(() => list.SelectedIndex)));
            }
            finally { form.Invoke((Action)form.Close); }
        }
    }
}
