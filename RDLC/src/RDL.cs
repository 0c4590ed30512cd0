/*
 * Builds an in-memory tree of report definition objects and writes it out as XML through an
 * XmlTextWriter. Each node has a Write method that opens its element and writes each optional
 * child only when it is non-null. It then recurses into nested nodes and closes the element, so
 * calling Write on the outermost object writes the whole tree. ReportItem fixes the element layout
 * shared by tables and textboxes and calls the abstract WriteDetails partway through it. RDLStyle
 * does the same for style blocks. Most settings are nullable, and null means the matching element
 * is left out of the output.
 */
using System.Collections.Generic;
using System.Xml;

namespace RDLC
{
    /// <summary>
    /// Base for items written as one XML element named by the type string the subclass passes, such
    /// as Table or Textbox, with the item name as its Name attribute. Subclasses supply only their
    /// own child elements through WriteDetails; the rest of the element and its order are fixed
    /// here.
    /// </summary>
    public abstract class ReportItem
    {
        /// <summary>
        /// Written as the Name attribute of the item's element.
        /// </summary>
        protected string _Name;
        /// <summary>
        /// May be null when writing, in which case no position output appears; the Top, Left, Width
        /// and Height getters read through it, so they need it set.
        /// </summary>
        protected RDLPosition _Position;
        /// <summary>
        /// Written as a Label element after the style, only when non-null.
        /// </summary>
        public string Label;
        public RDLVisibility Visibility;
        /// <summary>
        /// Element name for the whole item, set once by the subclass constructor.
        /// </summary>
        private readonly string _Type;
        protected readonly RDLStyle _Style;
        /// <summary>
        /// Null means no ZIndex element is written.
        /// </summary>
        private uint? _ZIndex;
        /// <summary>
        /// Reads straight through the position object, so it needs a non-null position; Left, Width
        /// and Height below follow the same rule.
        /// </summary>
        public uint Top
        {
            get
            {
                return _Position.Top;
            }
        }

        public uint Left
        {
            get
            {
               return _Position.Left;
            }
        }
        public uint? Width
        {
            get
            {
                return _Position.Width;
            }
        }
        public uint? Height
        {
            get
            {
                return _Position.Height;
            }
        }
        /// <summary>
        /// After the setter runs, the stored value equals what was assigned, null included; the
        /// zero placed first on an unset value is replaced at once. Assigning null therefore drops
        /// the ZIndex element from the output.
        /// </summary>
        public uint? ZIndex
        {
            get { return _ZIndex; }
            set
            {
                if (_ZIndex == null)
                {
                    _ZIndex = 0;
                }
                _ZIndex = value;
            }
        }
        /// <summary>
        /// Stores what Write needs; position and style may be null and are then skipped when
        /// writing.
        /// </summary>
        protected ReportItem(string name, string type, RDLPosition position, RDLStyle style)
        {
            _Name = name;
            _Type = type;
            _Style = style;
            _Position = position;
        }
        /// <summary>
        /// Writes position, subclass details, visibility, style, label and z-index in that fixed
        /// order inside one element. Moving the WriteDetails call would change where subclass
        /// elements land relative to the shared ones.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement(_Type);
            // Must come straight after WriteStartElement, because an XmlWriter cannot add
            // attributes to an element once a child has been written into it.
            writer.WriteAttributeString("Name", null, _Name);

            if (_Position != null)
            {
                _Position.Write(writer);
            }

            // Subclass elements go between the position and the visibility; for a table this
            // includes its header, details, footer and columns.
            WriteDetails(writer);

            if (Visibility != null)
            {
                Visibility.Write(writer);
            }
            if (_Style != null)
            {
                _Style.Write(writer);
            }
            if (Label != null)
            {
                writer.WriteElementString("Label", Label);
            }
            // Reads the property, so any non-null value, zero included, is written as digits, e.g.
            // 3 gives <ZIndex>3</ZIndex>.
            if (ZIndex != null)
            {
                writer.WriteElementString("ZIndex", ZIndex.Value.ToString());
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Called once per Write, inside the open element, between position and visibility;
        /// implementations write child elements only and must leave the writer at the nesting depth
        /// they found it.
        /// </summary>
        protected abstract void WriteDetails(XmlTextWriter writer);
    }

    /// <summary>
    /// The report items of a body, rectangle, cell or page section. Nothing is written when empty.
    /// </summary>
    public class RDLReportItems : List<ReportItem>
    {
        /// <summary>
        /// Each item writes its own complete element, so the items appear in list order inside a
        /// single ReportItems wrapper.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            if (Count != 0)
            {
                writer.WriteStartElement("ReportItems");
                foreach (ReportItem item in this)
                {
                    item.Write(writer);
                }
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Table report item holding dataset and detail settings, then header, detail rows, footer and
    /// columns, all nested inside the Table element opened by the base Write.
    /// </summary>
    public class RDLTable : ReportItem
    {
        public string DataSetName;
        public string DetailDataCollectionName;
        public string DetailDataElementName;
        /// <summary>
        /// Null means the DetailDataElementOutput element is left out.
        /// </summary>
        private RDLDataElementOutput? _DetailDataElementOutput;
        /// <summary>
        /// As with the other nullable flags, the stored value ends up as the assigned one; the
        /// Output placed first on an unset value does not survive the assignment.
        /// </summary>
        public RDLDataElementOutput? DetailDataElementOutput
        {
            get
            {
                return _DetailDataElementOutput;
            }
            set
            {
                if(_DetailDataElementOutput==null)
                {
                    _DetailDataElementOutput = RDLDataElementOutput.Output;
                }
                _DetailDataElementOutput = value;
            }
        }
        
        /// <summary>
        /// Written by WriteDetails without a null check, so it must be set before Write.
        /// </summary>
        public TableDetails Details;
        /// <summary>
        /// Optional; written before the details when set, while Footer is written after them.
        /// </summary>
        public TableHeaderFooter Header;
        public TableHeaderFooter Footer;
        private bool? _KeepTogether;
        /// <summary>
        /// The stored flag equals the value assigned; null leaves KeepTogether out of the output.
        /// </summary>
        public bool? KeepTogether
        {
            get
            {
                return _KeepTogether;
            }
            set
            {
                if(_KeepTogether==null)
                {
                    _KeepTogether = false;
                }
                _KeepTogether = value;
            }
        }

        /// <summary>
        /// Only null is skipped, so an empty string still produces an empty NoRowsMessage element.
        /// </summary>
        public string NoRowsMessage;
        private bool? _PageBreakAtEnd;
        
        /// <summary>
        /// Written lowercased when set; null omits it, and the false placed first on an unset value
        /// is replaced by the assigned one.
        /// </summary>
        public bool? PageBreakAtEnd
        {
            get
            {
                return _PageBreakAtEnd;
            }
            set
            {
                if(_PageBreakAtEnd==null)
                {
                    _PageBreakAtEnd = false;
                }
                _PageBreakAtEnd = value;
            }
        }

        private bool? _PageBreakAtStart;
        /// <summary>
        /// Same handling as PageBreakAtEnd: the assigned value, null included, is what WriteDetails
        /// sees.
        /// </summary>
        public bool? PageBreakAtStart
        {
            get
            {
                return _PageBreakAtStart;
            }
            set
            {
                if(_PageBreakAtStart==null)
                {
                    _PageBreakAtStart = false;
                }
                _PageBreakAtStart = value;
            }
        }

        /// <summary>
        /// Written only when neither null nor empty, unlike the textbox tooltip, which is written
        /// for any non-null string including an empty one.
        /// </summary>
        public string ToolTip;

        /// <summary>
        /// The initial empty list is replaced by the constructor argument, so the list passed in is
        /// the one written, and later changes made through it show up in the output.
        /// </summary>
        public List<TableColumn> TableColumns = new List<TableColumn>();

        /// <summary>
        /// The style is typed TableStyle, so the base gets a style that can carry a table
        /// background and padding. details and tableColumns are stored as given; WriteDetails
        /// dereferences both, so neither may be null when writing.
        /// </summary>
        public RDLTable(string name, RDLPosition position, TableStyle style, TableDetails details,
            List<TableColumn> tableColumns) : base(name, "Table", position, style)
        {
            Details = details;
            TableColumns = tableColumns;
        }
        /// <summary>
        /// Writes the scalar settings first, each only when set, then the structural parts in the
        /// order header, details, footer and columns.
        /// </summary>
        protected override void WriteDetails(XmlTextWriter writer)
        {
            if (DataSetName != null)
            {
                writer.WriteElementString("DataSetName", DataSetName);
            }
            if (DetailDataCollectionName != null)
            {
                writer.WriteElementString("DetailDataCollectionName", DetailDataCollectionName);
            }
            if (DetailDataElementName != null)
            {
                writer.WriteElementString("DetailDataElementName", DetailDataElementName);
            }
            if (DetailDataElementOutput != null)
            {
                // ToString on the nullable enum yields the member name as the element text.
                writer.WriteElementString("DetailDataElementOutput", DetailDataElementOutput.ToString());
            }
            if (KeepTogether != null)
            {
                // Lowercased to "true" or "false", like the header, footer and textbox flags.
                writer.WriteElementString("KeepTogether", KeepTogether.Value.ToString().ToLower());
            }
            if (NoRowsMessage != null)
            {
                writer.WriteElementString("NoRowsMessage", NoRowsMessage);
            }
            if (PageBreakAtEnd != null)
            {
                writer.WriteElementString("PageBreakAtEnd", PageBreakAtEnd.Value.ToString().ToLower());
            }
            if (PageBreakAtStart != null)
            {
                writer.WriteElementString("PageBreakAtStart", PageBreakAtStart.Value.ToString().ToLower());
            }
            if (!string.IsNullOrEmpty(ToolTip))
            {
                writer.WriteElementString("ToolTip", ToolTip);
            }

            if (Header != null)
            {
                Header.Write(writer);
            }

            // A null Details throws NullReferenceException here, after the Table element and its
            // earlier children have already been written.
            Details.Write(writer);

            if (Footer != null)
            {
                Footer.Write(writer);
            }

            // The TableColumns wrapper is written even when the list is empty, giving an empty
            // element.
            writer.WriteStartElement("TableColumns");
            foreach (var tableColumn in TableColumns)
            {
                tableColumn.Write(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One class serves as both table header and footer; the flag given at construction picks the
    /// element name and cannot change afterwards.
    /// </summary>
    public class TableHeaderFooter
    {
        private readonly bool _IsHeader;
        /// <summary>
        /// Plain nullable field; null leaves the element out, otherwise it is written lowercased.
        /// </summary>
        public bool? RepeatOnNewPage;
        public List<TableRow> TableRows = new List<TableRow>();

        public TableHeaderFooter(bool isHeader)
        {
            _IsHeader = isHeader;
        }

        /// <summary>
        /// Writes RepeatOnNewPage first, then a TableRows wrapper holding each row in list order;
        /// the wrapper appears even with no rows. The two end calls close TableRows and then the
        /// Header or Footer element, in that order.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement(_IsHeader ? "Header" : "Footer");
            if (RepeatOnNewPage != null)
            {
                writer.WriteElementString("RepeatOnNewPage", RepeatOnNewPage.Value.ToString().ToLower());
            }
            writer.WriteStartElement("TableRows");
            foreach (var tableRow in TableRows)
            {
                tableRow.Write(writer);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One table column with an optional width in points and optional visibility.
    /// </summary>
    public class TableColumn
    {
        private bool? _FixedHeader;
        public bool? FixedHeader
        {
            get
            {
                return _FixedHeader;
            }
            set
            {
                if(_FixedHeader==null)
                {
                    _FixedHeader = false;
                }
                _FixedHeader = value;
            }
        }
        public RDLVisibility Visibility;
        
        private uint? _Width;
        /// <summary>
        /// Whole points only, since the type is uint; null leaves the Width element out, and the
        /// assigned value, null included, is what ends up stored.
        /// </summary>
        public uint? Width
        {
            get
            {
                return _Width;
            }
            set
            {
                if(_Width==null)
                {
                    _Width = 0;
                }
                _Width = value;
            }
        }

        /// <summary>
        /// Writes Width and then Visibility inside a TableColumn element; a column with neither set
        /// still yields an empty TableColumn element, so the written column count matches the list
        /// length.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("TableColumn");

            if (Width != null)
            {
                // The nullable uint is concatenated with a unit suffix, e.g. 72 gives "72pt".
                writer.WriteElementString("Width", Width + "pt");
            }
            if (Visibility != null)
            {
                Visibility.Write(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Base of the style blocks: holds the border settings shared by every style and nests the
    /// enums and helper classes that style subclasses use. Write emits one Style element with the
    /// border elements first and the subclass settings after them.
    /// </summary>
    public abstract class RDLStyle
    {
        /// <summary>
        /// Falls inside the 1 to 200 range that IsValidFontSize accepts.
        /// </summary>
        public const uint DefaultFontSize = 10;
        /// <summary>
        /// Default is an alias with the same underlying value as None, so the two compare equal;
        /// the other enums here with a Default member alias a value in the same way.
        /// </summary>
        public enum RDLBackgroundGradient
        {
            None = 0,
            LeftRight = 1,
            TopBottom = 2,
            Center = 3,
            DiagonalLeft = 4,
            DiagonalRight = 5,
            HorizontalCenter = 6,
            VerticalCenter = 7,
            Default = None
        }

        public enum RDLImageSource
        {
            External = 0,
            Embedded = 1,
            DataBase = 2
        }

        public enum RDLMIMEType
        {
            BMP = 0,
            JPEG = 1,
            GIF = 2,
            PNG = 3,
            X_PNG = 4
        }

        public enum RDLBackgroundRepeat
        {
            Default = 0,
            Repeat = 1,
            NoRepeat = 2,
            RepeatX = 3,
            RepeatY = 4
        }
        public enum ImageMimeType
        {
            bmp = 0,
            jpg = 1,
            gif = 2,
            png = 3,
            jpe = 4
        }
        /// <summary>
        /// Colors are written by member name through ToString, e.g. RDLColor.Blue becomes Blue.
        /// </summary>
        public enum RDLColor
        {
            Black = 0,
            Blue = 1,
            Red = 2,
            Yellow = 3,
            Green = 4,
            Default = Black
        }

        public enum RDLFontFamily
        {
            Arial = 0,
            Default = Arial
        }

        public enum RDLFontStyle
        {
            Normal = 0,
            Italic = 1,
            Default = Normal
        }

        /// <summary>
        /// The numbered members carry their weight as the underlying value, e.g. W700 is 700, while
        /// the named members use 0 to 3.
        /// </summary>
        public enum RDLFontWeight
        {
            Normal = 0,
            Lighter = 1,
            Bold = 2,
            Bolder = 3,
            W100 = 100,
            W200 = 200,
            W300 = 300,
            W400 = 400,
            W500 = 500,
            W600 = 600,
            W700 = 700,
            W800 = 800,
            W900 = 900,
            Default = Normal
        }

        public enum RDLTextAlign
        {
            Left = 0,
            Center = 1,
            Right = 2,
            General = 3,
            Default = Left
        }

        public enum RDLTextDecoration
        {
            None = 0,
            Underline = 1,
            Overline = 2,
            LineThrough = 3,
            Default = None
        }

        public enum RDLUnicodeBiDi
        {
            Default = 0,
            Normal = 1,
            Embed = 2,
            BiDi_Override = 3
        }

        public enum RDLVerticalAlign
        {
            Default = 0,
            Top = 1,
            Middle = 2,
            Bottom = 3,
        }

        public enum RDLWritingMode
        {
            Default = 0,
            Lr_tb = 1,
            Tb_rl = 2
        }

        /// <summary>
        /// Null returns false, unlike the padding and border width checks, which accept null. For a
        /// uint the lower bound always holds, so only values above 1000 throw and every other
        /// non-null value returns true, e.g. 1000 passes and 1001 throws.
        /// </summary>
        public static bool IsValidLineHeight(uint? lineHeight)
        {
            if (lineHeight == null)
            {
                return false;
            }
            bool isValid = lineHeight <= 1000 && lineHeight >= 0;
            if(!isValid)
            {
                throw new System.Exception("Line height must be between 0 and 200");
            }
            return isValid;
        }

        /// <summary>
        /// Never returns false: values from 1 to 200 return true, and anything else, including 0,
        /// throws.
        /// </summary>
        public static bool IsValidFontSize(uint fontSize)
        {
            bool isValid = fontSize >=1 &&  fontSize <= 200;
            if(!isValid)
            {
                throw new System.Exception("Font size must be from 1 to 200.");
            }
            return isValid;
        }
        /// <summary>
        /// Border colors for a default plus the four sides. Each constructor leaves the properties
        /// it does not take as null, and Write leaves those out of the BorderColor element.
        /// </summary>
        public class RDLBorderColor
        {
            /// <summary>
            /// Sets only the default color, e.g. passing RDLColor.Red writes just a Default element
            /// containing Red.
            /// </summary>
            public RDLBorderColor(RDLColor? color)
            {
                Default = color;
            }

            public RDLBorderColor(RDLColor? left, RDLColor? right, RDLColor? top, RDLColor? bottom)
            {
                Left = left;
                Right = right;
                Top = top;
                Bottom = bottom;
            }

            /// <summary>
            /// Always writes the BorderColor wrapper, even when every color is null, then the set
            /// values in the order default, left, right, top, bottom.
            /// </summary>
            public void Write(XmlTextWriter writer)
            {
                writer.WriteStartElement("BorderColor");
                if (Default != null)
                {
                    writer.WriteElementString("Default", Default.ToString());
                }
                if (Left != null)
                {
                    writer.WriteElementString("Left", Left.ToString());
                }
                if (Right != null)
                {
                    writer.WriteElementString("Right", Right.ToString());
                }
                if (Top != null)
                {
                    writer.WriteElementString("Top", Top.ToString());
                }
                if (Bottom != null)
                {
                    writer.WriteElementString("Bottom", Bottom.ToString());
                }
                writer.WriteEndElement();
            }

            private RDLColor? _Default;
            /// <summary>
            /// The assigned value, null included, is what remains stored; null leaves the Default
            /// child out of BorderColor.
            /// </summary>
            public RDLColor? Default
            {
                get
                {
                    return _Default;
                }
                set
                {
                    if(_Default==null)
                    {
                        _Default = RDLColor.Black;
                    }
                    _Default = value;
                }
            }

            /// <summary>
            /// Public backing field, so callers can set it directly as well as through Left; either
            /// way the value is what Write reads through Left.
            /// </summary>
            public RDLColor? _Left;
            public RDLColor? Left
            {
                get
                {
                    return _Left;
                }
                set
                {
                    if(_Left==null)
                    {
                        _Left = RDLColor.Black;
                    }
                    _Left = value;
                }
            }

            public RDLColor? _Right;
            public RDLColor? Right
            {
                get
                {
                    return _Right;
                }
                set
                {
                    if(_Right==null)
                    {
                        _Right = RDLColor.Black;
                    }
                    _Right = value;
                }
            }
            public RDLColor? _Top;
            public RDLColor? Top
            {
                get
                {
                    return _Top;
                }
                set
                {
                    if(_Top==null)
                    {
                        _Top = RDLColor.Black;
                    }
                    _Top = value;
                }
            }
            public RDLColor? _Bottom;
            public RDLColor? Bottom
            {
                get
                {
                    return _Bottom;
                }
                set
                {
                    if(_Bottom==null)
                    {
                        _Bottom = RDLColor.Black;
                    }
                    _Bottom = value;
                }
            }
        }

        /// <summary>
        /// Same layout as the border color class, but holding line styles instead of colors and
        /// written as a BorderStyle element.
        /// </summary>
        public class RDLBorderStyle
        {
            public enum Style
            {
                None = 0,
                Dotted = 1,
                Dashed = 2,
                Solid = 3,
                Double = 4,
                Groove = 5,
                Ridge = 6,
                Inset = 7,
                WindowInset = 8,
                Outset = 9,
                Default = None
            }

            /// <summary>
            /// Sets only the default style; the four sides stay null and are not written.
            /// </summary>
            public RDLBorderStyle(Style? style)
            {
                Default = style;
            }

            public RDLBorderStyle(Style? left, Style? right, Style? top, Style? bottom)
            {
                Left = left;
                Right = right;
                Top = top;
                Bottom = bottom;
            }

            /// <summary>
            /// Writes the wrapper even when empty, then the set styles by member name in the order
            /// default, left, right, top, bottom.
            /// </summary>
            public void Write(XmlTextWriter writer)
            {
                writer.WriteStartElement("BorderStyle");
                if (Default != null)
                {
                    writer.WriteElementString("Default", Default.ToString());
                }
                if (Left != null)
                {
                    writer.WriteElementString("Left", Left.ToString());
                }
                if (Right != null)
                {
                    writer.WriteElementString("Right", Right.ToString());
                }
                if (Top != null)
                {
                    writer.WriteElementString("Top", Top.ToString());
                }
                if (Bottom != null)
                {
                    writer.WriteElementString("Bottom", Bottom.ToString());
                }
                writer.WriteEndElement();
            }
            private Style? _Default;
            /// <summary>
            /// The assigned style, null included, ends up stored; the None placed first on an unset
            /// value is replaced at once.
            /// </summary>
            public Style? Default
            {
                get
                {
                    return _Default;
                }
                set
                {
                    if(_Default==null)
                    {
                        _Default = Style.None;
                    }
                    _Default = value;
                }
            }

            public Style? _Left;
            public Style? Left
            {
                get
                {
                    return _Left;
                }
                set
                {
                    if(_Left==null)
                    {
                        _Left = Style.None;
                    }
                    _Left = value;
                }
            }

            public Style? _Right;
            public Style? Right
            {
                get
                {
                    return _Right;
                }
                set
                {
                    if(_Right==null)
                    {
                        _Right = Style.None;
                    }
                    _Right = value;
                }
            }
            public Style? _Top;
            public Style? Top
            {
                get
                {
                    return _Top;
                }
                set
                {
                    if(_Top==null)
                    {
                        _Top = Style.None;
                    }
                    _Top = value;
                }
            }
            public Style? _Bottom;
            public Style? Bottom
            {
                get
                {
                    return _Bottom;
                }
                set
                {
                    if(_Bottom==null)
                    {
                        _Bottom = Style.None;
                    }
                    _Bottom = value;
                }
            }
        }

        /// <summary>
        /// Border widths in whole points for a default and the four sides, each checked by
        /// IsValidWidth when set through its property.
        /// </summary>
        public class RDLBorderWidth
        {
            public const uint DefaultValue = 1;
            public RDLBorderWidth(uint? width)
            {
                Default = width;
            }

            public RDLBorderWidth(uint? left, uint? right, uint? top, uint? bottom)
            {
                Left = left;
                Right = right;
                Top = top;
                Bottom = bottom;
            }

            /// <summary>
            /// Null passes, so a width can be cleared. Comparing a uint with 0.25 makes 1 the
            /// smallest accepted value: 0 and anything above 20 throw an Exception with no message,
            /// while 1 to 20 return true.
            /// </summary>
            internal static bool IsValidWidth(uint? width)
            {
                if (width == null)
                {
                    return true;
                }
                bool isValid = width.Value >= 0.25 && width.Value <= 20;
                if(!isValid)
                {
                    throw new System.Exception();
                }
                return isValid;
            }

            /// <summary>
            /// Each set width gets a pt suffix, e.g. 2 gives "2pt"; the BorderWidth wrapper is
            /// written even when every width is null.
            /// </summary>
            public void Write(XmlTextWriter writer)
            {
                writer.WriteStartElement("BorderWidth");
                if (Default != null)
                {
                    writer.WriteElementString("Default", Default + "pt");
                }
                if (Left != null)
                {
                    writer.WriteElementString("Left", Left + "pt");
                }
                if (Right != null)
                {
                    writer.WriteElementString("Right", Right + "pt");
                }
                if (Top != null)
                {
                    writer.WriteElementString("Top", Top + "pt");
                }
                if (Bottom != null)
                {
                    writer.WriteElementString("Bottom", Bottom + "pt");
                }
                writer.WriteEndElement();
            }

            private uint? _Default;
            /// <summary>
            /// IsValidWidth either returns true or throws, so an out-of-range value throws before
            /// assignment and the previous width stays.
            /// </summary>
            public uint? Default
            {
                get
                {
                    return _Default;
                }
                set
                {
                    if (IsValidWidth(value))
                    {
                        _Default = value;
                    }
                }
            }

            public uint? _Left;
            public uint? Left
            {
                get
                {
                    return _Left;
                }
                set
                {
                    if (IsValidWidth(value))
                    {
                        _Left = value;
                    }
                }
            }

            public uint? _Right;
            public uint? Right
            {
                get
                {
                    return _Right;
                }
                set
                {
                    if (IsValidWidth(value))
                    {
                        _Right = value;
                    }
                }
            }
            public uint? _Top;
            public uint? Top
            {
                get
                {
                    return _Top;
                }
                set
                {
                    if (IsValidWidth(value))
                    {
                        _Top = value;
                    }
                }
            }
            public uint? _Bottom;
            public uint? Bottom
            {
                get
                {
                    return _Bottom;
                }
                set
                {
                    if (IsValidWidth(value))
                    {
                        _Bottom = value;
                    }
                }
            }
        }

        /// <summary>
        /// Padding in whole points per side, written as separate PaddingLeft, PaddingRight,
        /// PaddingTop and PaddingBottom elements with no wrapper, so they sit directly inside the
        /// enclosing Style element.
        /// </summary>
        public class RDLPadding
        {
            public const uint DefaultValue = 0;
            /// <summary>
            /// Passes one value to all four sides through their setters, so each side is
            /// range-checked; null leaves every side unset and nothing is written.
            /// </summary>
            public RDLPadding(uint? padding)
            {
                Left = padding;
                Right = padding;
                Top = padding;
                Bottom = padding;
            }

            public RDLPadding(uint? left, uint? right, uint? top, uint? bottom)
            {
                Left = left;
                Right = right;
                Top = top;
                Bottom = bottom;
            }

            /// <summary>
            /// Null passes. For a uint the lower bound always holds, so only values above 1000
            /// throw, e.g. 1000 returns true and 1001 throws.
            /// </summary>
            public static bool IsValidPadding(uint? padding)
            {
                if (padding == null)
                {
                    return true;
                }
                bool isValid = padding <= 1000 && padding >= 0;

                if (!isValid)
                {
                    throw new System.Exception("Padding value must be between 0 and 200");
                }
                return isValid;
            }

            /// <summary>
            /// Writes the set sides in the order left, right, top, bottom, e.g. a left padding of 4
            /// gives a PaddingLeft element containing 4pt.
            /// </summary>
            public void Write(XmlTextWriter writer)
            {
                if (Left != null)
                {
                    writer.WriteElementString("PaddingLeft", Left + "pt");
                }
                if (Right != null)
                {
                    writer.WriteElementString("PaddingRight", Right + "pt");
                }
                if (Top != null)
                {
                    writer.WriteElementString("PaddingTop", Top + "pt");
                }
                if (Bottom != null)
                {
                    writer.WriteElementString("PaddingBottom", Bottom + "pt");
                }
            }

            /// <summary>
            /// The range check runs before the field is touched, so a rejected value throws and
            /// keeps the old one; after a valid assignment the side equals the value given, null
            /// included.
            /// </summary>
            public uint? Left
            {
                get
                {
                    return _Left;
                }
                set
                {
                    if (IsValidPadding(value))
                    {
                        if (_Left == null)
                        {
                            _Left = 0;
                        }
                        _Left = value;
                    }
                }
            }

            public uint? Right
            {
                get
                {
                    return _Right;
                }
                set
                {
                    if (IsValidPadding(value))
                    {
                        if (_Right == null)
                        {
                            _Right = 0;
                        }
                        _Right = value;
                    }
                }
            }
            public uint? Top
            {
                get
                {
                    return _Top;
                }
                set
                {
                    if (IsValidPadding(value))
                    {

                        if (_Top == null)
                        {
                            _Top = 0;
                        }
                        _Top = value;
                    }
                }
            }
            public uint? Bottom
            {
                get
                {
                    return _Bottom;
                }
                set
                {
                    if (IsValidPadding(value))
                    {
                        if (_Bottom == null)
                        {
                            _Bottom = 0;
                        }
                        _Bottom = value;
                    }
                }
            }
            /// <summary>
            /// Public backing fields read by the side properties and so by Write.
            /// </summary>
            public uint? _Left;

            public uint? _Right;

            public uint? _Top;

            public uint? _Bottom;
        }

        /// <summary>
        /// Each border part is optional; Write skips a null one.
        /// </summary>
        public RDLBorderColor BorderColor;
        public RDLBorderStyle BorderStyle;
        public RDLBorderWidth BorderWidth;

        protected RDLStyle(RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
        {
            BorderColor = borderColor;
            BorderStyle = borderStyle;
            BorderWidth = borderWidth;
        }
        /// <summary>
        /// Leaves all three border parts null, so Write emits only the subclass settings inside
        /// Style.
        /// </summary>
        protected RDLStyle()
        {
        }

        /// <summary>
        /// Writes the border parts in the order style, color, width, which differs from the
        /// constructor's argument order, then the subclass settings. The Style element is written
        /// even when everything inside it is null.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Style");
            if (BorderStyle != null)
            {
                BorderStyle.Write(writer);
            }
            if (BorderColor != null)
            {
                BorderColor.Write(writer);
            }
            if (BorderWidth != null)
            {
                BorderWidth.Write(writer);
            }
            WriteDetails(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Called inside the open Style element after the borders; implementations add child
        /// elements only.
        /// </summary>
        protected abstract void WriteDetails(XmlTextWriter writer);
    }

    /// <summary>
    /// Table style that adds a background color, a background image and padding after the border
    /// elements.
    /// </summary>
    public class TableStyle : RDLStyle
    {
        private RDLColor? _BackgroundColor;
        /// <summary>
        /// The assigned color, null included, is what remains stored; null leaves BackgroundColor
        /// out of the output.
        /// </summary>
        public RDLColor? BackgroundColor
        {
            get
            {
                return _BackgroundColor;
            }
            set
            {
                if(_BackgroundColor==null)
                {
                    _BackgroundColor = RDLColor.Black;
                }
                _BackgroundColor = value;
            }
        }
        public RDLImage BackgroundImage;
        public RDLPadding Padding;
        /// <summary>
        /// Creates a style with no borders, for use with the optional table settings only.
        /// </summary>
        public TableStyle() { }
        public TableStyle(RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth) : base(borderColor, borderStyle, borderWidth)
        {
        }

        /// <summary>
        /// Writes background color, background image and padding in that order, with the padding
        /// elements placed directly in Style rather than in a wrapper.
        /// </summary>
        protected override void WriteDetails(XmlTextWriter writer)
        {
            if (BackgroundColor != null)
            {
                writer.WriteElementString("BackgroundColor", BackgroundColor.ToString());
            }
            if (BackgroundImage != null)
            {
                BackgroundImage.Write(writer);
            }
            if (Padding != null)
            {
                Padding.Write(writer);
            }
        }
    }

    /// <summary>
    /// Detail rows of a table, written as a Details element.
    /// </summary>
    public class TableDetails
    {
        public RDLGrouping Grouping;
        public List<TableRow> TableRows = new List<TableRow>();
        public RDLVisibility Visibility;

        /// <summary>
        /// The TableRows wrapper is written even with no rows, and Visibility follows it inside
        /// Details.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Details");
            writer.WriteStartElement("TableRows");
            foreach (TableRow tableRow in TableRows)
            {
                tableRow.Write(writer);
            }
            writer.WriteEndElement();
            if (Visibility != null)
            {
                Visibility.Write(writer);
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One table row, made of its cells, optional visibility and a height in points that is always
    /// written.
    /// </summary>
    public class TableRow
    {
        /// <summary>
        /// Has no null case, so an unset height of 0 is written as "0pt".
        /// </summary>
        public double Height;
        public List<TableCell> TableCells = new List<TableCell>();
        public RDLVisibility Visibility;
        /// <summary>
        /// Writes the cells in a TableCells wrapper first, then visibility, then height, all inside
        /// TableRow.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("TableRow");
            writer.WriteStartElement("TableCells");
            foreach (TableCell tableCell in TableCells)
            {
                tableCell.Write(writer);
            }
            writer.WriteEndElement();
            if (Visibility != null)
            {
                Visibility.Write(writer);
            }
            // A double keeps its fraction, e.g. 12.5 gives "12.5pt" in any culture.
            writer.WriteElementString("Height", Height.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt");
            writer.WriteEndElement();
        }
    }

    public class TableCell
    {
        private uint? _ColSpan;

        /// <summary>
        /// Null leaves ColSpan out; a set value is written as digits, e.g. 2 gives
        /// &lt;ColSpan&gt;2&lt;/ColSpan&gt;.
        /// </summary>
        public uint? ColSpan
        {
            get
            {
                return _ColSpan;
            }
            set
            {
                if(_ColSpan==null)
                {
                    _ColSpan = 0;
                }
                _ColSpan = value;
            }
        }
        /// <summary>
        /// Starts with the item given to the constructor; more items can be added, and all are
        /// written in list order.
        /// </summary>
        public RDLReportItems ReportItems = new RDLReportItems();

        /// <summary>
        /// Every cell starts with exactly one item, the one passed here.
        /// </summary>
        public TableCell(ReportItem item)
        {
            ReportItems.Add(item);
        }

        /// <summary>
        /// An empty item list writes no ReportItems element at all, leaving only the TableCell
        /// element and its optional ColSpan.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("TableCell");
            if (ColSpan != null)
            {
                writer.WriteElementString("ColSpan", ColSpan.Value.ToString());
            }
            ReportItems.Write(writer);
            writer.WriteEndElement();
        }

    }

    /// <summary>
    /// Plain holder for grouping settings, with public fields and no Write method of its own.
    /// </summary>
    public class RDLGrouping
    {
        public string DataCollectionName;
        public string DataElementName;
        public RDLDataElementOutput? DataElementOutput;
        public bool? PageBreakAtEnd;
        public bool? PageBreakAtStart;
        public string Parent;
    }

    /// <summary>
    /// Text report item written as a Textbox element; its text is fixed at construction and is
    /// always the last of its details.
    /// </summary>
    public class RDLTextBox : ReportItem
    {
        private bool? _CanGrow;
        /// <summary>
        /// The assigned flag, null included, is what remains stored; null leaves CanGrow out of the
        /// output.
        /// </summary>
        public bool? CanGrow
        {
            get { return _CanGrow; }
            set
            {

                if (_CanGrow == null)
                {
                    _CanGrow = false;
                }
                _CanGrow = value;
            }
        }

        private bool? _CanShrink;

        /// <summary>
        /// Same handling as CanGrow: a set value is written lowercased and null omits the element.
        /// </summary>
        public bool? CanShrink
        {
            get
            {
                return _CanShrink;
            }
            set
            {
                if(_CanShrink==null)
                {
                    _CanShrink = false;
                }
                _CanShrink = value;
            }
        }

        private bool? _HideDuplicates;
        /// <summary>
        /// Written lowercased when set; null omits HideDuplicates.
        /// </summary>
        public bool? HideDuplicates
        {
            get
            {
                return _HideDuplicates;
            }
            set
            {
                if(_HideDuplicates==null)
                {
                    _HideDuplicates = false;
                }
                _HideDuplicates = value;
            }
        }

        /// <summary>
        /// Written as given whenever it is non-null.
        /// </summary>
        public string RepeatWith;
        /// <summary>
        /// Only null is skipped, so an empty tooltip still produces an empty ToolTip element.
        /// </summary>
        public string ToolTip;
        /// <summary>
        /// Readonly: set once by the constructor and never changed afterwards.
        /// </summary>
        private readonly string _Value;

        /// <summary>
        /// The style must be a TextboxStyle, which the base writes as this item's Style block after
        /// the textbox details.
        /// </summary>
        public RDLTextBox(string name, string value, RDLPosition position, TextboxStyle style)
            : base(name, "Textbox", position, style)
        {
            _Value = value;
        }

        /// <summary>
        /// Writes the three lowercased flags, then RepeatWith and ToolTip when set, and finally the
        /// Value.
        /// </summary>
        protected override void WriteDetails(XmlTextWriter writer)
        {
            if (CanGrow != null)
            {
                // The flags are lowercased to "true" or "false".
                writer.WriteElementString("CanGrow", CanGrow.Value.ToString().ToLower());
            }
            if (CanShrink != null)
            {
                writer.WriteElementString("CanShrink", CanShrink.Value.ToString().ToLower());
            }
            if (HideDuplicates != null)
            {
                writer.WriteElementString("HideDuplicates", HideDuplicates.Value.ToString().ToLower());
            }
            if (RepeatWith != null)
            {
                writer.WriteElementString("RepeatWith", RepeatWith);
            }
            if (ToolTip != null)
            {
                writer.WriteElementString("ToolTip", ToolTip);
            }

            // Written without a null check, so every textbox gets a Value element.
            writer.WriteElementString("Value", _Value);
        }

    }
}
