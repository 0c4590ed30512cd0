namespace RDLC
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// A named value.
    /// </summary>
    public class DataValue
    {
        public string Name;
        
        public string Value;
    }

    /// <summary>
    /// Describes the location of an item in a Report Definition Language document.
    /// </summary>
    public class RDLPosition
    {
        //
        // Public properties
        //

        public System.UInt32? Width
        {
            get { return this._Width; }
            set
            {
                if (!this._Width.HasValue)
                    this._Width = 0;

                // The value last assigned is what the getter returns, including null.
                this._Width = value;
            }
        }

        public System.UInt32? Height;

        public System.UInt32 Top;

        public System.UInt32 Left;

        //
        // Private members
        //

        private System.UInt32? _Width;

        //
        // Construction
        //

        /// <summary>
        /// Construct a position object
        /// Width(uint), Height(uint), Top(uint), Left(uint)
        /// </summary>
        /// <param name="width">Width in points.</param>
        /// <param name="height">Height in points.</param>
        /// <param name="top"> top of the report item from the top of the page</param>
        /// <param name="left"> left of the report item from the left of the page</param>
        public RDLPosition(uint top, uint left, uint? width, uint? height)
        {
            this.Top = top;
            this.Left = left;
            // A null width or height passed here leaves that value null, so its element is
            // omitted.
            this.Width = width;
            this.Height = height;
        }

        //
        // Public methods
        //

        public void Write(XmlTextWriter writer)
        {
            // Top and Left are always written, even at 0 ("0pt"). Width and Height appear only
            // when they hold a value.
            writer.WriteElementString("Top", this.Top + "pt");
            writer.WriteElementString("Left", this.Left + "pt");

            if (this.Width != null)
                writer.WriteElementString("Width", this.Width.Value + "pt");

            if (this.Height != null)
                writer.WriteElementString("Height", this.Height.Value + "pt");
        }
    }

    /// <summary>
    /// Possible ways to break a RDL page.
    /// </summary>
    public class RDLPageBreak
    {
        /// <summary>
        /// Where on the current page a break should be placed.
        /// </summary>
        public RDLPageBreakLocation PageBreakLocation;

        /// <summary>
        /// Where on the current page a break should be placed.
        /// </summary>
        public RDLPageBreak(RDLPageBreakLocation pageBreakLocation)
        {
            // The break location is required at construction. PageName and SetPageNumber stay
            // optional and null until set.
            this.PageBreakLocation = pageBreakLocation;
        }

        /// <summary>
        /// Friendly name of the page break.
        /// </summary>
        public string PageName;

        /// <summary>
        /// When to re-start the page numbering. Will generally begin again at 1.
        /// </summary>
        public int? SetPageNumber;
    }

    public class PageHeaderFooter
    {
        public PageHeaderFooter(bool isHeader)
        {
            // The flag cannot change after construction, so a header object always writes
            // PageHeader.
            this._IsHeader = isHeader;
        }

        /// <summary>
        /// Height of the header in points.
        /// </summary>
        public uint? Height
        {
            get { return this._Height; }
            set
            {
                if (!this._Height.HasValue)
                    this._Height = 0;

                this._Height = value;
            }
        }
        
        public bool? PrintOnFirstPage;

        public bool? PrintOnLastPage;

        public HeaderFooterStyle Style;

        /// <summary>
        /// The report items inside the header/footer.
        /// </summary>
        public RDLReportItems ReportItems = new RDLReportItems();

        //
        // Private members
        //

        private readonly bool _IsHeader;
        private uint? _Height;

        //
        // Public methods
        //

        public void Write(XmlTextWriter writer)
        {
            // One class serves both sections, and the flag chosen at construction fixes the
            // element name for the object's lifetime.
            if (this._IsHeader)
                writer.WriteStartElement("PageHeader");

            else                
                writer.WriteStartElement("PageFooter");

            // Booleans are lowercased here, so true is written as "true" rather than the "True"
            // that bool.ToString gives.
            if (this.PrintOnFirstPage != null)
                writer.WriteElementString("PrintOnFirstPage",
                    this.PrintOnFirstPage.Value.ToString().ToLower());

            if (this.PrintOnLastPage != null)
                writer.WriteElementString("PrintOnLastPage",
                    this.PrintOnLastPage.Value.ToString().ToLower());

            // Style has no null check, so a header or footer needs a Style before Write is called.
            // Style and items come before Height in the output.
            this.Style.Write(writer);
            this.ReportItems.Write(writer);

            if (this.Height != null)
                writer.WriteElementString("Height",
                    this.Height + "pt");

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Represents the formatting in a Report Definition Language rectangle.
    /// </summary>
    public class RectangleStyle : RDLStyle
    {
        public RectangleStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        public RectangleStyle()
            : base()
        {
        }

        public RDLColor? BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                if (!this._BackgroundColor.HasValue)
                    this._BackgroundColor = RDLColor.Black;

                this._BackgroundColor = value;
            }
        }


        /// <summary>
        /// Used when using an expression for the color of the rectangle
        /// </summary>
        public string BackgroundColorExpression;

        public RDLImage BackgroundImage;

        //
        // Private members
        //

        private RDLColor? _BackgroundColor;

        //
        // Public methods
        //

        /// <summary>
        /// Writes the style for this rectangle element to the writer.
        /// </summary>
        /// <param name="writer">
        /// The XML writer where the rectangle will be stored.
        /// </param>
        protected override void WriteDetails(XmlTextWriter writer)
        {
            // A concrete BackgroundColor takes precedence, and the expression is written only when
            // no color is set. Both map to the same BackgroundColor element, so at most one is
            // emitted.
            if (this.BackgroundColor != null)
                writer.WriteElementString("BackgroundColor",
                    this.BackgroundColor.Value.ToString());

            else if (this.BackgroundColorExpression != null)
                writer.WriteElementString("BackgroundColor",
                    this.BackgroundColorExpression);

            // The background image is written after the color, inside this style element.
            if (this.BackgroundImage != null)
                this.BackgroundImage.Write(writer);
        }
    }

    public class HeaderFooterStyle : RectangleStyle
    {
        public HeaderFooterStyle()
            : base()
        {
        }

        public HeaderFooterStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }
    }

    
    /// <summary>
    /// Factory for generating a Report Definition Language file.
    /// </summary>
    public class RDLReport
    {
        //
        // Layout constants
        //

        private const uint PT_PER_IN = 72;


        //
        // Public properties
        //

        /// <summary>
        /// Text string in a guaranteed non-MIME format
        /// </summary>
        public string Author;

        /// <summary>
        /// Automatic refresh interval in seconds where 0 = don't.
        /// </summary>
        public uint? AutoRefresh
        {
            get { return _AutoRefresh; }
            set
            {
                // Like the other nullable settings, the getter returns exactly the value last
                // assigned, and a null leaves the element out of the output.
                if (!this._AutoRefresh.HasValue)
                    this._AutoRefresh = 0;

                this._AutoRefresh = value;
            }
        }

        /// <summary>
        /// A report instance tree.
        /// </summary>
        public RDLBody Body;

        /// <summary>
        /// Maximum report footer height in points beyond which report text will be clipped.
        /// </summary>
        public uint? BottomMargin
        {
            get { return _BottomMargin; }
            set
            {
                if (!this._BottomMargin.HasValue)
                    this._BottomMargin = 0;

                this._BottomMargin = value;
            }
        }

        /// <summary>
        /// Optional so far to us.
        /// </summary>
        public string Code;

        /// <summary>
        /// Currently unused.
        /// </summary>
        public string DataElementName;

        /// <summary>
        /// Currently unused.
        /// </summary>
        public RDLDataElementStyle? DataElementStyle
        {
            get { return _DataElementStyle; }
            set
            {
                if (!this._DataElementStyle.HasValue)
                    this._DataElementStyle = RDLDataElementStyle.Attribute;

                this._DataElementStyle = value;
            }
        }

        /// <summary>
        /// Currently unused.
        /// </summary>
        public string DataSchema;

        /// <summary>
        /// A list of the data sets.
        /// </summary>
        public List<DataSet> DataSets =
            new List<DataSet>();

        /// <summary>
        /// A list of the data sources.
        /// </summary>
        public List<DataSource> DataSources =
            new List<DataSource>();

        /// <summary>
        /// Currently unused.
        /// </summary>
        public string DataTransform;

        /// <summary>
        /// Load variables with their initial values at runtime. Replace with a single-valued expression for conditional evaluation.
        /// </summary>
        public bool? DeferVariableEvaluation
        {
            get { return _DeferVariableEvaluation; }
            set
            {
                if (!this._DeferVariableEvaluation.HasValue)
                    this._DeferVariableEvaluation = false;

                this._DeferVariableEvaluation = value;
            }
        }

        /// <summary>
        /// Brief summary of report purpose. Without it, a run-time report might not accept headers.
        /// </summary>
        public string Description;

        /// <summary>
        /// Left margin of the report in points.
        /// </summary>
        public uint? LeftMargin
        {
            get { return _LeftMargin; }
            set
            {
                if (!this._LeftMargin.HasValue)
                    this._LeftMargin = 0;

                this._LeftMargin = value;
            }
        }

        /// <summary>
        /// Header and footer sections.
        /// </summary>
        public PageHeaderFooter Footer;
        public PageHeaderFooter Header;

        /// <summary>
        /// Overall height of report for printing, which may differ from paper size.
        /// </summary>
        public uint? PageHeight
        {
            get { return _PageHeight; }
            set
            {
                if (!this._PageHeight.HasValue)
                    this._PageHeight = 0;

                this._PageHeight = value;
            }
        }

        /// <summary>
        /// Overall width of report for printing, which may differ from paper size.
        /// </summary>
        public uint? PageWidth
        {
            get { return _PageWidth; }
            set
            {
                if (!this._PageWidth.HasValue)
                    this._PageWidth = 0;

                this._PageWidth = value;
            }
        }

        /// <summary>
        /// Minimum right-hand text area in points beyond which report text may be clipped.
        /// </summary>
        public uint? RightMargin
        {
            get { return _RightMargin; }
            set
            {
                if (!this._RightMargin.HasValue)
                    this._RightMargin = 0;

                this._RightMargin = value;
            }
        }

        /// <summary>
        /// Minimum report header height in points beyond which report text will be clipped.
        /// </summary>
        public uint? TopMargin
        {
            get { return _TopMargin; }
            set
            {
                if (!this._TopMargin.HasValue)
                    this._TopMargin = 0;

                this._TopMargin = value;
            }
        }

        /// <summary>
        /// Overall width of report for printing, which may differ from paper size.
        /// </summary>
        public uint Width;

        /// <summary>
        /// The backing field is public, so writing it directly bypasses the property setter.
        /// </summary>
        public RDLDataElementStyle? _DataElementStyle;
        
        //
        // Private members
        //

        private uint? _AutoRefresh;
        private uint? _BottomMargin;

        private uint? _LeftMargin;

        private uint? _PageHeight;
        private uint? _PageWidth;
        private uint? _RightMargin;
        private uint? _TopMargin;
        private bool? _DeferVariableEvaluation;

        //
        // Construction
        //

        /// <summary>
        /// Provides the toplevel context for a report.
        /// </summary>
        /// <param name="body">
        /// The body of the report (several pages).
        /// </param>
        /// <param name="width">
        /// Width of the report in points.
        /// </param>
        public RDLReport(RDLBody body, uint width)
        {
            // Body and Width are the only values required at construction. Every other report
            // setting is optional and omitted while null.
            this.Body = body;
            this.Width = width;
        }


        //
        // Public methods
        //

        public void Write(XmlTextWriter writer)
        {
            // Writes the declaration as a processing instruction so the document starts with it.
            // Nothing may be written to the writer before this call.
            writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
            writer.WriteStartElement("Report");
            // All child elements inherit this default namespace. The server reads the document
            // against the 2005/01 report definition schema.
            writer.WriteAttributeString("xmlns", null,
                "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");

            // Language depends on the thread, which is generally _not_ specified in the report server
            // header. Causes problems with string.Format().
            writer.WriteElementString("Language", "en-US");

            // Optional but useful

            if (this.DataSources.Count != 0)
            {
                writer.WriteStartElement("DataSources");
                foreach (DataSource dataSource in this.DataSources)
                    dataSource.Write(writer);

                writer.WriteEndElement();
            }

            if (this.DataSets.Count != 0)
            {
                writer.WriteStartElement("DataSets");
                foreach (DataSet dataSet in this.DataSets)
                    dataSet.Write(writer);

                writer.WriteEndElement();
            }


            // Specification order as follows
            if (this.Author != null)
                writer.WriteElementString("Author", this.Author);

            // AutoRefresh is written in seconds as a bare number. A value of 0 is still written,
            // because only null omits the element.
            if (this.AutoRefresh != null)
                writer.WriteElementString("AutoRefresh",
                    this.AutoRefresh.Value.ToString());

            // Margins are written in points with a "pt" suffix, so 36 becomes "36pt".
            if (this.BottomMargin != null)
                writer.WriteElementString("BottomMargin",
                    this.BottomMargin.Value + "pt");

            if (this.Code != null)
                writer.WriteElementString("Code",
                    this.Code);

            if (this.DataElementName != null)
                writer.WriteElementString("DataElementName",
                    this.DataElementName);

            if (this.DataElementStyle != null)
                writer.WriteElementString("DataElementStyle",
                     this.DataElementStyle.Value.ToString());

            if (this.DataSchema != null)
                writer.WriteElementString("DataSchema",
                    this.DataSchema);

            if (this.DataTransform != null)
                writer.WriteElementString("DataTransform",
                    this.DataTransform);

            // Lowercased, so true is written as "true".
            if (this.DeferVariableEvaluation != null)
                writer.WriteElementString("DeferVariableEvaluation",
                    this.DeferVariableEvaluation.Value.ToString().ToLower());

            if (this.Description != null)
                writer.WriteElementString("Description", this.Description);

            if (this.LeftMargin != null)
                writer.WriteElementString("LeftMargin",
                    this.LeftMargin.Value + "pt");

            if (this.PageHeight != null)
            {
                writer.WriteElementString("PageHeight",
                    this.PageHeight.Value + "pt");

                // InteractiveHeight always mirrors PageHeight, so both are written together or
                // neither is. With a PageHeight of 792, both elements carry "792pt".
                writer.WriteElementString("InteractiveHeight", this.PageHeight.Value + "pt");
            }
            if (this.PageWidth != null)
            {
                writer.WriteElementString("PageWidth",
                    this.PageWidth.Value + "pt");
                
                // InteractiveWidth always mirrors PageWidth in the same way.
                writer.WriteElementString("InteractiveWidth",
                    this.PageWidth.Value + "pt");
            }

            if (this.RightMargin != null)
                writer.WriteElementString("RightMargin",
                    this.RightMargin.Value + "pt");

            if (this.TopMargin != null)
                writer.WriteElementString("TopMargin",
                    this.TopMargin.Value + "pt");


            // Required
            writer.WriteElementString("Width", this.Width + "pt");


            // Embedded images
            if (this.EmbeddedImages.Count > 0)
            {
                writer.WriteStartElement("EmbeddedImages");
                foreach (EmbeddedImage image in this.EmbeddedImages)
                    image.Write(writer);

                writer.WriteEndElement();
            }


            // Containing elements
            if (this.Header != null)
                this.Header.Write(writer);

            // Body has no null check, so a report must be built with a body before Write is
            // called.
            this.Body.Write(writer);

            if (this.Footer != null)
                this.Footer.Write(writer);

            writer.WriteEndElement();
            // Write flushes and closes the writer it was given. The caller cannot append to that
            // writer afterwards, and one writer serves exactly one report.
            writer.Flush();
            writer.Close();
        }
        #region ImagesInReports

        public List<EmbeddedImage> EmbeddedImages =
            new List<EmbeddedImage>();

        #endregion
    }

    /// <summary>
    /// JPEG and PNG images embedded in a report.
    /// </summary>
    public class EmbeddedImage
    {
        //
        // Construction
        //

        public EmbeddedImage(
            string name, RDLStyle.ImageMimeType mimeType,string imageData)
        {
            // All three values are fixed at construction and written unchanged by Write.
            this._Name = name;
            this._ImageMimeType = mimeType;
            this._ImageData = imageData;
        }


        //
        // Public methods
        //

        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("EmbeddedImage");
            // The name is written as an attribute, and report items refer to the image by it.
            // Names should be unique within one report.
            writer.WriteAttributeString("Name", null, this._Name);
            // The MIME type is built from the enum member name, so a member named png gives
            // "image/png". Enum members must therefore be named after the image subtype.
            writer.WriteElementString("MIMEType", null, "image/" + this._ImageMimeType);
            // ImageData is written as given, so the caller supplies it already encoded as text.
            writer.WriteElementString("ImageData", null, this._ImageData);

            writer.WriteEndElement();
        }


        //
        // Private members
        //

        private readonly string _Name;
        private readonly string _ImageData;
        private readonly RDLStyle.ImageMimeType _ImageMimeType;
    }

    public class DataSet
    {
        //
        // Public properties
        // As yet, we don't use any of these.
        //

        public bool? AccentSensitivity;

        public bool? CaseSensitivity;

        /// <summary>
        /// Something like SQL_Latin1_General_CP1_CI_AS.
        /// </summary>
        public string Collation;

        public bool? KanatypeSensitivity;

        public RDLQuery Query;

        public bool? WidthSensitivity;

        //
        // Construction
        //

        public DataSet(string name, RDLQuery query)
        {
            // The name is stored once and written as the Name attribute. Fields and Query can
            // still be changed after construction.
            this._Name = name;
            this.Query = query;
        }

        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("DataSet");
            writer.WriteAttributeString("Name", null, this._Name);

            // Query has no null check, so a data set needs a query before Write is called. The
            // query is written before Fields.
            this.Query.Write(writer);

            // Fields is omitted entirely when the list is empty.
            if (this.Fields.Count != 0)
            {
                writer.WriteStartElement("Fields");

                foreach (Field field in this.Fields)
                    field.Write(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        //
        // Private members
        //

        private readonly string _Name;



        #region fields
        public List<Field> Fields = new List<Field>();
        #endregion
    }

    public class Field
    {
        //
        // Public properties
        //

        /// <summary>
        /// Only needed when the name of the column returned from SQL differs from that used in the 
        /// Report Definition Language. For most cases, leave this blank and use: Fields!Name.Value
        /// </summary>
        public string DataField;

        /// <summary>
        /// Only needed when you want to mask the field to avoid revealing customer data.
        /// </summary>
        public string Value;


        //
        // Construction
        //

        public Field(string name)
        {
            // The field name is fixed at construction. DataField is optional and set afterwards.
            this._Name = name;
        }


        //
        // Public methods
        //

        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Field");
            // The field name written here is the one expressions use, as in Fields!Name.Value.
            writer.WriteAttributeString("Name", null, this._Name);

            // DataField is written only when set. Without it, the field binds by its Name
            // attribute.
            if (this.DataField != null)
                writer.WriteElementString("DataField", null, this.DataField);

            // Value is written only when set: an expression that replaces the field's data.
            if (this.Value != null)
                writer.WriteElementString("Value", null, this.Value);

            writer.WriteEndElement();
        }

        //
        // Private members
        //

        private readonly string _Name;
    }
}
