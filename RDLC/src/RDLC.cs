/*
 * Models parts of an RDL report definition and writes them as XML through an XmlTextWriter. Each
 * class holds its settings, and its Write method opens an element, writes the children and closes
 * it. Containers call their children's Write in turn, so RDLBody and RDLRectangle pass the writer
 * on to their ReportItems. Fields that are null or nullable and unset are left out of the output.
 * PageSetup keeps page size and margins in points, keeps the inner width, height and center in
 * step as margins or orientation change, and converts to and from the printing PageSettings type.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Drawing.Printing;

namespace RDLC
{
    public enum RDLDirection
    {
        Default,
        LTR,
        RTL
    }
    public enum RDLUnit
    {
        CM,
        MM,
        IN,
        PT,
        PC
    }
    public enum RDLDataType
    {
        Boolean,
        DateTime,
        Integer,
        Float,
        String
    }

    public enum RDLDataElementStyle
    {
        Attribute,
        Element
    }

    public enum RDLDataElementOutput
    {
        Output,
        NoOutput,
        ContentsOnly
    }

    public enum RDLPageBreakLocation
    {
        Start,
        End,
        StartAndEnd,
        Between
    }

    public enum CommandTypeT
    {
        Text,
        StoredProcedure,
        TableDirect
    }

    internal enum RDLReportItem
    {
        Line,
        Rectangle,
        TextBox,
        Image,
        Subreport,
        List,
        Matrix,
        Table,
        Chart,
        Body,
        Subtotal

    }

    /// <summary>
    /// Holds the data-retrieval part of a data set: the command to run and the name of the data
    /// source it runs against.
    /// </summary>
    public class RDLQuery
    {
        // necessary
        /// <summary>
        /// Name of DataSource in same report with data to be retreived
        /// </summary>
        public string DataSourceName;
        public string CommandText;

        // unnecessary
        public CommandTypeT? CommandType;
        public uint? Timeout;

        public RDLQuery(string commandText, string dataSourceName)
        {
            CommandText = commandText;
            DataSourceName = dataSourceName;
        }

        /// <summary>
        /// Writes a Query element with DataSourceName first, then CommandText, as child elements.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Query");
            writer.WriteElementString("DataSourceName", DataSourceName);
            writer.WriteElementString("CommandText", CommandText);
            writer.WriteEndElement();
        }
    }

    public class DataSource
    {
        // Necessary
        private readonly string _Name;

        // Unecessary
        public RDLConnectionProperties ConnectionProperties;
        public string DataSourceReference;
        public bool? Transaction;

        public DataSource(string name)
        {
            _Name = name;
        }

        /// <summary>
        /// The Name is an attribute of the DataSource element. The ConnectionProperties and
        /// DataSourceReference children appear only when assigned.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("DataSource");
            writer.WriteAttributeString("Name", null, _Name);
            if (ConnectionProperties != null)
            {
                ConnectionProperties.Write(writer);
            }
            if (DataSourceReference != null)
            {
                writer.WriteElementString("DataSourceReference", DataSourceReference);
            }
            writer.WriteEndElement();
        }


    }

    /// <summary>
    /// Connection details that a DataSource writes as its ConnectionProperties child.
    /// </summary>
    public class RDLConnectionProperties
    {
        //Necessary
        public string ConnectString; // String Expression

        // Unecessary
        public string DataProvider;
        public bool? IntegratedSecurity;
        public string Prompt;           // String Expression

        public RDLConnectionProperties(string connectString, string dataProvider)
        {
            ConnectString = connectString;
            DataProvider = dataProvider;
        }


        /// <summary>
        /// Writes DataProvider and then ConnectString with no null check, so both child elements
        /// are emitted every time.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("ConnectionProperties");
            writer.WriteElementString("DataProvider", DataProvider);
            writer.WriteElementString("ConnectString", ConnectString);
            writer.WriteEndElement();
        }
    }


    /// <summary>
    /// The report body. Height and ColumnSpacing are kept as whole points and written with a "pt"
    /// suffix.
    /// </summary>
    public class RDLBody
    {
        //Necessary
        public uint Height;     // in points [pt]

        //unnecessary
        public int? _Columns;
        public uint? _ColumnSpacing;// in points [pt]
        /// <summary>
        /// Assigning null leaves Columns unset, and Write then leaves out the Columns element.
        /// </summary>
        public int? Columns
        {
            get
            {
                return _Columns;
            }
            set
            {
                if (_Columns == null) _Columns = 0;
                _Columns = value;
            }
        }

        public uint? ColumnSpacing
        {
            get
            {
                return _ColumnSpacing;
            }
            set
            {
                if (_ColumnSpacing == null) _ColumnSpacing = 0;
                _ColumnSpacing = value;
            }
        }
        public RDLReportItems ReportItems = new RDLReportItems();
        public BodyStyle Style;

        public RDLBody(uint height)
        {
            Height = height;

        }

        /// <summary>
        /// Writes the report items first, then the optional layout elements, then Height, then
        /// Style. For example, ColumnSpacing 12 and Height 300 are written as "12pt" and "300pt".
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Body");

            ReportItems.Write(writer);
            if (Columns != null) writer.WriteElementString("Columns", Columns.Value.ToString());
            if (ColumnSpacing != null) writer.WriteElementString("ColumnSpacing", ColumnSpacing.Value.ToString() + "pt");
            writer.WriteElementString("Height", Height + "pt");


            if (Style != null)
            {
                Style.Write(writer);
            }


            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Adds a background color and image to the shared style. When they are set, its WriteDetails
    /// writes them in that order.
    /// </summary>
    public class BodyStyle : RDLStyle
    {
        // unnecessary
        private RDLColor? _BackgroundColor;
        public RDLImage BackgroundImage;

        /// <summary>
        /// A null value leaves the color unset, and no BackgroundColor element is written.
        /// </summary>
        public RDLColor? BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                if (_BackgroundColor == null) _BackgroundColor = RDLColor.Black;
                _BackgroundColor = value;
            }
        }

        public BodyStyle()
        { }

        public BodyStyle(RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        protected override void WriteDetails(XmlTextWriter writer)
        {
            if (BackgroundColor != null) writer.WriteElementString("BackgroundColor", BackgroundColor.ToString());
            if (BackgroundImage != null) BackgroundImage.Write(writer);

        }
    }

    /// <summary>
    /// Page geometry in points, at 72 points per inch. The Letter defaults of 612 by 792 are 8.5 by
    /// 11 inches.
    /// </summary>
    public class PageSetup
    {
        /// <summary>
        /// Width of Letter paper in points
        /// </summary>
        public const uint LetterPageWidth = 612;
        /// <summary>
        /// PageWidth and PageHeight are plain fields. Changing them directly does not refresh the
        /// inner values until a margin or Orientation is set.
        /// </summary>
        public uint PageWidth = LetterPageWidth;
        /// <summary>
        /// Height of Letter paper in points
        /// </summary>
        public const uint LetterPageHeight = 792;
        public uint PageHeight = LetterPageHeight;
        public const uint HALF_INCH = 36;
        public const uint ONE_INCH = 72;

        private uint _LeftMargin = HALF_INCH;
        private uint _RightMargin = HALF_INCH;
        private uint _TopMargin = HALF_INCH;
        private uint _BottomMargin = HALF_INCH;

        /// <summary>
        /// Starting inner values for Letter with half-inch margins: width 612-36-36=540, height
        /// 792-72=720, center 540/2=270.
        /// </summary>
        private uint _InnerPageWidth = LetterPageWidth - HALF_INCH - HALF_INCH;
        private uint _InnerPageHeight = LetterPageHeight - HALF_INCH - HALF_INCH;
        private uint _InnerPageCenter = (LetterPageWidth - HALF_INCH - HALF_INCH) / 2;


        /// <summary>
        /// Recomputes the inner width and its center from the current PageWidth. For example,
        /// LeftMargin 72 on Letter gives 612-72-36=504 and a center of 252. Left plus right margin
        /// must stay within PageWidth, because the values are unsigned.
        /// </summary>
        public uint LeftMargin
        {
            get { return _LeftMargin; }

            set
            {
                _LeftMargin = value;
                _InnerPageWidth = PageWidth - _LeftMargin - _RightMargin;
                _InnerPageCenter = _InnerPageWidth / 2;
            }
        }

        /// <summary>
        /// Mirrors LeftMargin: it refreshes the inner width and center.
        /// </summary>
        public uint RightMargin
        {
            get { return _RightMargin; }

            set
            {
                _RightMargin = value;
                _InnerPageWidth = PageWidth - _LeftMargin - _RightMargin;
                _InnerPageCenter = _InnerPageWidth / 2;
            }
        }

        /// <summary>
        /// Only the inner height is refreshed. There is no vertical center to keep.
        /// </summary>
        public uint TopMargin
        {
            get { return _TopMargin; }
            set
            {
                _TopMargin = value;
                _InnerPageHeight = PageHeight - _BottomMargin - _TopMargin;
            }
        }

        /// <summary>
        /// Mirrors TopMargin: top plus bottom margin must stay within PageHeight, because the
        /// values are unsigned.
        /// </summary>
        public uint BottomMargin
        {
            get { return _BottomMargin; }
            set
            {
                _BottomMargin = value;
                _InnerPageHeight = PageHeight - _BottomMargin - _TopMargin;
            }
        }

        public uint InnerPageWidth
        {
            get
            {
                return _InnerPageWidth;
            }
        }

        public uint InnerPageHeight
        {
            get
            {
                return _InnerPageHeight;
            }
        }

        /// <summary>
        /// Half the inner width, measured from the left margin rather than from the page edge.
        /// Integer division drops an odd half point.
        /// </summary>
        public uint InnerPageCenter
        {
            get
            {
                return _InnerPageCenter;
            }
        }

        /// <summary>
        /// Starts as Portrait, the enum's first value, even though the fields are never checked
        /// against it.
        /// </summary>
        private PageOrientation _Orientation;

        /// <summary>
        /// Setting this to a new value turns the page: PageWidth and PageHeight keep their sizes
        /// and swap where needed, so the longer side runs across in Landscape and down in
        /// Portrait. Setting the current value again changes nothing.
        /// </summary>
        public PageOrientation Orientation
        {
            get { return _Orientation; }
            set
            {
                if (_Orientation == value) return;

                _Orientation = value;
                if (_Orientation == PageOrientation.Landscape)
                {
                    if (PageWidth < PageHeight) (PageWidth, PageHeight) = (PageHeight, PageWidth);
                }
                else
                {
                    if (PageWidth > PageHeight) (PageWidth, PageHeight) = (PageHeight, PageWidth);
                }
                // Recomputes all three derived values after a possible swap. For example, Letter
                // turned to Landscape becomes 792 by 612, giving inner width 720, center 360 and
                // inner height 540.
                _InnerPageWidth = PageWidth - _LeftMargin - _RightMargin;
                _InnerPageHeight = PageHeight - _TopMargin - _BottomMargin;
                _InnerPageCenter = _InnerPageWidth / 2;
            }
        }

        /// <summary>
        /// Carries over only Landscape and the margins. Dividing by 0.72 turns points into the
        /// hundredths of an inch that Margins uses, so 36pt becomes 50. The int cast truncates any
        /// fraction.
        /// </summary>
        public static implicit operator PageSettings(PageSetup pageSetup)
        {
            PageSettings p = new PageSettings();
            p.Landscape = pageSetup.Orientation == PageOrientation.Landscape;
            p.Margins = new Margins((int)(pageSetup.LeftMargin / 0.72), (int)(pageSetup.RightMargin / 0.72), (int)(pageSetup.TopMargin / 0.72), (int)(pageSetup.BottomMargin / 0.72));
            return p;
        }

        /// <summary>
        /// Multiplying by 0.72 turns hundredths of an inch back into points. For example, a paper
        /// size of 850 by 1100 becomes 612 by 792, and a margin of 100 becomes 72.
        /// </summary>
        public static explicit operator PageSetup(PageSettings pageSettings)
        {
            // The initializer runs in the listed order. BottomMargin and LeftMargin are computed
            // against the default Letter size. The page sizes are assigned next, and then
            // TopMargin and RightMargin recompute the inner values from the new size. Orientation
            // goes last: Landscape swaps and recomputes if needed, while Portrait matches the
            // default and returns without recomputing.
            return new PageSetup
            {
                BottomMargin = (uint)(pageSettings.Margins.Bottom * 0.72),
                LeftMargin = (uint)(pageSettings.Margins.Left * 0.72),
                PageHeight = (uint)(pageSettings.PaperSize.Height * 0.72),
                PageWidth = (uint)(pageSettings.PaperSize.Width * 0.72),
                TopMargin = (uint)(pageSettings.Margins.Top * 0.72),
                RightMargin = (uint)(pageSettings.Margins.Right * 0.72),

                Orientation = pageSettings.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait,
            };
        }

        /// <summary>
        /// Nested inside PageSetup, so callers refer to it as PageSetup.PageOrientation.
        /// </summary>
        public enum PageOrientation
        {
            Portrait,
            Landscape
        }
    }

    /// <summary>
    /// A container item written as a "Rectangle" element through the ReportItem base. It holds its
    /// own nested ReportItems.
    /// </summary>
    public class RDLRectangle : ReportItem
    {
        // unnecessary
        private bool? _PageBreakAtStart;
        private bool? _PageBreakAtEnd;

        public string Bookmark;
        public string LinkToChild;
        public string RepeatWith;
        public string ToolTip;
        public RDLReportItems ReportItems = new RDLReportItems();

        /// <summary>
        /// Null means unset, and no PageBreakAtStart element is written. Both true and false are
        /// written once assigned.
        /// </summary>
        public bool? PageBreakAtStart
        {
            get { return _PageBreakAtStart; }
            set
            {
                if (_PageBreakAtStart == null) _PageBreakAtStart = false;
                _PageBreakAtStart = value;
            }
        }

        /// <summary>
        /// Works the same way as PageBreakAtStart. The two are independent, so a rectangle can
        /// break both before and after.
        /// </summary>
        public bool? PageBreakAtEnd
        {
            get { return _PageBreakAtEnd; }
            set
            {
                if (_PageBreakAtEnd == null) _PageBreakAtEnd = false;
                _PageBreakAtEnd = value;

            }
        }

        public RDLRectangle(string name, RDLPosition position,
                                                RDLStyle style)
            : base(name, "Rectangle", position, style)
        {
        }

        protected override void WriteDetails(XmlTextWriter writer)
        {
            // Lowercased to "true" or "false". Null leaves the element out.
            if (PageBreakAtEnd != null) writer.WriteElementString("PageBreakAtEnd", PageBreakAtEnd.ToString().ToLower());
            if (PageBreakAtStart != null) writer.WriteElementString("PageBreakAtStart", PageBreakAtStart.ToString().ToLower());
            // Nested items come between the page-break flags and the text settings. The string
            // settings are left out when they are null or empty, unlike the nullable flags, which
            // are written whenever they are not null.
            ReportItems.Write(writer);
            if (!String.IsNullOrEmpty(ToolTip)) writer.WriteElementString("ToolTip", ToolTip);
            if (!String.IsNullOrEmpty(Bookmark)) writer.WriteElementString("Bookmark", Bookmark);
            if (!String.IsNullOrEmpty(LinkToChild)) writer.WriteElementString("LinkToChild", LinkToChild);
            if (!String.IsNullOrEmpty(RepeatWith)) writer.WriteElementString("RepeatWith", RepeatWith);
        }
    }
}
