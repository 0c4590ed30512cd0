/*
 * Each report test builds an RDL object tree in memory, writes it through an XmlTextWriter into a
 * string, loads that text back as XML and checks it by XPath in the 2005 report definition
 * namespace. The first test checks where the parts land: body items, the table's header and detail
 * rows, page header and footer, data sources and data sets. The second writes under German culture
 * and checks lowercase flags, sizes with a "pt" unit and a null style value being left out. The
 * last two check PageSetup's orientation swap and that an empty item list writes nothing.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using RDLC;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class RDLReportTests
    {
        /// <summary>
        /// Every test box sits at the same position and size with a default style, so only its name
        /// and value differ.
        /// </summary>
        private static RDLTextBox TextBox(string name, string value)
        {
            return new RDLTextBox(name, value, new RDLPosition(0, 0, 72, 12), new TextboxStyle());
        }

        [Fact]
        public void Write_GivesWellFormedReportWithItsParts()
        {
            RDLBody body = new RDLBody(300);
            // Two textboxes go straight into the body; the table added below is a separate item,
            // so the body's Textbox count stays at two.
            body.ReportItems.Add(TextBox("Title", "Readings"));
            body.ReportItems.Add(TextBox("Note", "=Fields!Sample.Value"));

            TableHeaderFooter header = new TableHeaderFooter(true);
            header.TableRows.Add(new TableRow { Height = 12, TableCells = { new TableCell(TextBox("HeadAw", "aw")) } });
            TableDetails details = new TableDetails();
            details.TableRows.Add(new TableRow { Height = 12, TableCells = { new TableCell(TextBox("Aw", "=Fields!Aw.Value")) } });
            // DataSetName ties the table to the "Records" data set that is added to the report
            // further down.
            RDLTable table = new RDLTable("Readings", new RDLPosition(24, 0, 72, 24), new TableStyle(), details,
                new List<TableColumn> { new TableColumn { Width = 72 } }) { DataSetName = "Records", Header = header };
            body.ReportItems.Add(table);

            RDLReport report = new RDLReport(body, 540);
            report.Header = new PageHeaderFooter(true) { Height = 20, Style = new HeaderFooterStyle() };
            report.Header.ReportItems.Add(TextBox("Head", "AquaLink"));
            report.Footer = new PageHeaderFooter(false) { Height = 20, Style = new HeaderFooterStyle() };
            report.Footer.ReportItems.Add(TextBox("Page", "=Globals!PageNumber"));
            // Connection properties give an inline connect string; the second test uses a shared
            // DataSourceReference instead.
            report.DataSources.Add(new DataSource("Lab") { ConnectionProperties = new RDLConnectionProperties("Data Source=lab", "SQL") });
            DataSet dataSet = new DataSet("Records", new RDLQuery("SELECT Aw FROM Records", "Lab"));
            dataSet.Fields.Add(new Field("Aw"));
            report.DataSets.Add(dataSet);

            StringWriter text = new StringWriter();
            report.Write(new XmlTextWriter(text));

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // The written elements are in this default namespace, and XPath names without a prefix
            // match only elements in no namespace, so every query needs the "r" prefix.
            ns.AddNamespace("r", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
            XmlElement root = doc.DocumentElement;

            Assert.Equal(2, root.SelectNodes("r:Body/r:ReportItems/r:Textbox", ns).Count);
            Assert.Equal("Readings", root.SelectSingleNode("r:Body/r:ReportItems/r:Textbox[@Name='Title']/r:Value", ns).InnerText);
            XmlNode tableNode = root.SelectSingleNode("r:Body/r:ReportItems/r:Table[@Name='Readings']", ns);
            Assert.NotNull(tableNode.SelectSingleNode("r:Header/r:TableRows/r:TableRow/r:TableCells/r:TableCell/r:ReportItems/r:Textbox[@Name='HeadAw']", ns));
            Assert.NotNull(tableNode.SelectSingleNode("r:Details/r:TableRows/r:TableRow/r:TableCells/r:TableCell/r:ReportItems/r:Textbox[@Name='Aw']", ns));
            Assert.NotNull(root.SelectSingleNode("r:PageHeader/r:ReportItems/r:Textbox[@Name='Head']", ns));
            Assert.NotNull(root.SelectSingleNode("r:PageFooter/r:ReportItems/r:Textbox[@Name='Page']", ns));
            Assert.Equal("Data Source=lab", root.SelectSingleNode("r:DataSources/r:DataSource[@Name='Lab']/r:ConnectionProperties/r:ConnectString", ns).InnerText);
            Assert.Equal("Lab", root.SelectSingleNode("r:DataSets/r:DataSet[@Name='Records']/r:Query/r:DataSourceName", ns).InnerText);
        }

        [Fact]
        public void Write_GivesLowercaseFlagsSizesWithUnitsAndDataParts_InAnyCulture()
        {
            // FontSize is set and then cleared to null; the later null check needs a null value to
            // leave its element out entirely.
            TextboxStyle style = new TextboxStyle { FontSize = 12, LineHeight = 14, CanSort = true };
            style.FontSize = null;
            RDLBody body = new RDLBody(300);
            body.ReportItems.Add(new RDLTextBox("Aw", "x", new RDLPosition(0, 0, 72, 12), style) { HideDuplicates = true });
            body.ReportItems.Add(new RDLRectangle("Box", null, new RectangleStyle()) { PageBreakAtStart = true, PageBreakAtEnd = false });
            TableDetails details = new TableDetails();
            details.TableRows.Add(new TableRow { Height = 12.5, TableCells = { new TableCell(TextBox("Cell", "y")) } });
            body.ReportItems.Add(new RDLTable("Rows", null, new TableStyle(), details, new List<TableColumn>())
                { KeepTogether = true, PageBreakAtStart = true, PageBreakAtEnd = false });
            RDLReport report = new RDLReport(body, 540) { DeferVariableEvaluation = true };
            report.DataSources.Add(new DataSource("Lab") { DataSourceReference = "/Shared/Lab" });
            DataSet dataSet = new DataSet("Records", new RDLQuery("SELECT Sample FROM Records", "Lab"));
            dataSet.Fields.Add(new Field("Sample") { Value = "=\"***\"" });
            report.DataSets.Add(dataSet);

            StringWriter text = new StringWriter();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formats 12.5 as "12,5", so the expected "12.5pt" holds only if sizes are
            // written culture-independently.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            // The finally block restores the thread's culture, so later tests do not run under
            // de-DE.
            try { report.Write(new XmlTextWriter(text)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("r", "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
            string[] expected =
            {
                "r:DeferVariableEvaluation", "true", "//r:Textbox[@Name='Aw']/r:HideDuplicates", "true",
                "//r:Textbox[@Name='Aw']/r:Style/r:CanSort", "true", "//r:Textbox[@Name='Aw']/r:Style/r:LineHeight", "14pt",
                "//r:Rectangle/r:PageBreakAtStart", "true", "//r:Rectangle/r:PageBreakAtEnd", "false",
                "//r:Table/r:KeepTogether", "true", "//r:Table/r:PageBreakAtStart", "true", "//r:Table/r:PageBreakAtEnd", "false",
                "//r:TableRow/r:Height", "12.5pt", "r:DataSources/r:DataSource[@Name='Lab']/r:DataSourceReference", "/Shared/Lab",
                "r:DataSets/r:DataSet/r:Fields/r:Field[@Name='Sample']/r:Value", "=\"***\"",
            };
            // Expected holds pairs of path and text; putting the path on both sides names it in a
            // failure, and ?. turns a missing node into a mismatch instead of a
            // NullReferenceException.
            for (int i = 0; i < expected.Length; i += 2)
                Assert.Equal(expected[i] + " = " + expected[i + 1], expected[i] + " = " + doc.DocumentElement.SelectSingleNode(expected[i], ns)?.InnerText);
            Assert.Null(doc.SelectSingleNode("//r:Textbox[@Name='Aw']/r:Style/r:FontSize", ns));
        }

        [Fact]
        public void PageSetup_TurnsThePaperItHolds()
        {
            PageSetup a4 = new PageSetup { PageWidth = 595, PageHeight = 842, LeftMargin = 36, TopMargin = 36 };
            a4.Orientation = PageSetup.PageOrientation.Landscape;
            // Landscape swaps the A4 sides to 842 by 595; 770 and 523 are each 72 less, twice the
            // 36-point margin.
            Assert.Equal(new uint[] { 842, 595, 770, 523 }, new[] { a4.PageWidth, a4.PageHeight, a4.InnerPageWidth, a4.InnerPageHeight });
            a4.Orientation = PageSetup.PageOrientation.Portrait;
            Assert.Equal(new uint[] { 595, 842 }, new[] { a4.PageWidth, a4.PageHeight });
        }

        [Fact]
        public void EmptyReportItems_WritesNothing()
        {
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Body");
            new RDLReportItems().Write(writer);
            writer.WriteEndElement();
            writer.Flush();

            // With no items, no ReportItems element is written, so Body closes as an empty
            // element.
            Assert.Equal("<Body />", text.ToString());
        }
    }
}
