namespace RDLC
{
    using System.Xml;

    /// <summary>
    /// Formatting for text box items.
    /// </summary>
    public class TextboxStyle : RDLStyle
    {
        //
        // Construction
        //

        public TextboxStyle()
            : base()
        {
        }

        public TextboxStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        //
        // Public properties
        //

        /// <summary>
        /// Background color for the textbox expression
        /// </summary>
        public RDLColor? BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                if (!this._BackgroundColor.HasValue)
                    this._BackgroundColor = RDLColor.Black;

                // The assigned value is what the getter returns afterwards, so assigning null
                // clears the color and omits the element.
                this._BackgroundColor = value;
            }
        }

        /// <summary>
        /// Background color for the textbox as an expression
        /// </summary>
        public string BackgroundColorExpression;

        /// <summary>
        /// Description of a background image for the textbox.
        /// </summary>
        public RDLImage BackgroundImage;

        /// <summary>
        /// Font style.
        /// </summary>
        public RDLFontStyle? FontStyle
        {
            get { return _FontStyle; }
            set
            {
                if (!this._FontStyle.HasValue)
                    this._FontStyle = RDLFontStyle.Normal;

                this._FontStyle = value;
            }
        }

        /// <summary>
        /// Font to use for the text.
        /// </summary>
        public string FontFamily;

        /// <summary>
        /// Point size for the text.
        /// </summary>
        public uint? FontSize
        {
            get { return _FontSize; }
            set
            {
                // Assigning null clears the size. A size that fails IsValidFontSize is ignored, and
                // the previous size stays.
                if (value == null || IsValidFontSize(value.Value))
                {
                    if (!this._FontSize.HasValue)
                        this._FontSize = 0;

                    // Only a size that passes validation is stored. The output appends "pt", so 12
                    // is written as "12pt".
                    this._FontSize = value;
                }
            }
        }

        /// <summary>
        /// Bold, etc. for the text.
        /// </summary>
        public RDLFontWeight? FontWeight
        {
            get { return _FontWeight; }
            set
            {
                if (!this._FontWeight.HasValue)
                    this._FontWeight = RDLFontWeight.Normal;

                this._FontWeight = value;
            }
        }

        /// <summary>
        /// How to dynamically format this textbox's value. Examples: C, P, d.
        /// </summary>
        public string Format;

        /// <summary>
        /// underline, overline, or line-through
        /// </summary>
        public RDLTextDecoration? TextDecoration
        {
            get { return _TextDecoration; }
            set
            {
                if (!this._TextDecoration.HasValue)
                    this._TextDecoration = RDLTextDecoration.None;

                this._TextDecoration = value;
            }
        }

        /// <summary>
        /// For items such as numbers that should be formatted to the right.
        /// </summary>
        public RDLTextAlign? TextAlign
        {
            get { return _TextAlign; }
            set
            {
                if (!this._TextAlign.HasValue)
                    this._TextAlign = RDLTextAlign.Left;

                this._TextAlign = value;
            }
        }

        /// <summary>
        /// For vertically row-spanned cells.
        /// </summary>
        public RDLVerticalAlign? VerticalAlign
        {
            get { return _VerticalAlign; }
            set
            {
                if (!this._VerticalAlign.HasValue)
                    this._VerticalAlign = RDLVerticalAlign.Default;

                this._VerticalAlign = value;
            }
        }

        /// <summary>
        /// Text color.
        /// </summary>
        public RDLColor? Color
        {
            get { return _Color; }
            set
            {
                if (!this._Color.HasValue)
                    this._Color = RDLColor.Black;

                this._Color = value;
            }
        }

        /// <summary>
        /// Inside buffering. Give left-only, right-only, or all four sides integers.
        /// <remarks>
        /// LeftPadding,RightPadding,TopPadding,BottomPadding
        /// </remarks>
        /// </summary>
        public RDLPadding Padding;

        /// <summary>
        /// Points for space between text rows. Integer.
        /// </summary>
        public uint? LineHeight
        {
            get { return _LineHeight; }
            set
            {
                // A line height that fails IsValidLineHeight is ignored, and the earlier value
                // stays in place.
                if (IsValidLineHeight(value))
                {
                    if (!this._LineHeight.HasValue)
                        this._LineHeight = 0;

                    this._LineHeight = value;
                }
            }
        }

        /// <summary>
        /// Whether this is a sortable header, possibly supporting matrix behavior.
        /// </summary>
        public bool? CanSort
        {
            get { return _CanSort; }
            set
            {
                if (!this._CanSort.HasValue)
                    this._CanSort = false;

                this._CanSort = value;
            }
        }

        /// <summary>
        /// Left to right or right to left. Use ltr.
        /// </summary>
        public RDLDirection? Direction
        {
            get { return _Direction; }
            set
            {
                if (!this._Direction.HasValue)
                    this._Direction = RDLDirection.Default;

                this._Direction = value;
            }
        }

        /// <summary>
        /// Supports languages written in different directions. Use bidi-override.
        /// </summary>
        public RDLUnicodeBiDi? UnicodeBiDi
        {
            get { return _UnicodeBiDi; }
            set
            {
                if (!this._UnicodeBiDi.HasValue)
                    this._UnicodeBiDi = RDLUnicodeBiDi.Default;

                this._UnicodeBiDi = value;
            }
        }
        
        /// <summary>
        /// Horizontal or Vertical.
        /// </summary>
        public RDLWritingMode? WritingMode
        {
            get { return _WritingMode; }
            set
            {
                if (!this._WritingMode.HasValue)
                    this._WritingMode = RDLWritingMode.Default;

                this._WritingMode = value;
            }
        }
        

        //
        // Public methods
        //

        /// <summary>
        /// Writes the style element for this region to the writer.
        /// </summary>
        /// <param name="writer">
        /// The XML writer where the region will be stored.
        /// </param>
        protected override void WriteDetails(XmlTextWriter writer)
        {
            // Optional fields with no defaults
            if (this.BackgroundColor != null)
                writer.WriteElementString("BackgroundColor",
                    this.BackgroundColor.Value.ToString());

            else if (this.BackgroundColorExpression != null)
                writer.WriteElementString("BackgroundColor",
                    this.BackgroundColorExpression);

            // The background image is written right after the background color, inside the same
            // style element.
            if (this.BackgroundImage != null)
                this.BackgroundImage.Write(writer);


            // Optional fields with defaults
            if (this.FontStyle != null)
                writer.WriteElementString("FontStyle",
                    this.FontStyle.Value.ToString());

            // An empty font family counts as unset and is not written.
            if (!string.IsNullOrEmpty(this.FontFamily))
                writer.WriteElementString("FontFamily",
                    this.FontFamily);

            // Font size is written with a "pt" suffix, so 10 becomes "10pt".
            if (this.FontSize != null)
                writer.WriteElementString("FontSize",
                    this.FontSize.Value + "pt");

            if (this.FontWeight != null)
                writer.WriteElementString("FontWeight",
                    this.FontWeight.Value.ToString());

            if (this.Format != null)
                writer.WriteElementString("Format",
                    this.Format);

            if (this.TextDecoration != null)
                writer.WriteElementString("TextDecoration",
                    this.TextDecoration.Value.ToString());

            if (this.TextAlign != null)
                writer.WriteElementString("TextAlign",
                    this.TextAlign.Value.ToString());

            if (this.VerticalAlign != null)
                writer.WriteElementString("VerticalAlign",
                    this.VerticalAlign.Value.ToString());

            if (this.Color != null)
                writer.WriteElementString("Color",
                    this.Color.Value.ToString());

            // Padding writes its own child elements, and it is written only when assigned.
            if (this.Padding != null)
                this.Padding.Write(writer);

            // LineHeight is a size in points, written with a "pt" suffix like FontSize.
            if (this.LineHeight != null)
                writer.WriteElementString("LineHeight",
                    this.LineHeight.Value + "pt");

            // Lowercased, so true is written as "true".
            if (this.CanSort != null)
                writer.WriteElementString("CanSort",
                    this.CanSort.Value.ToString().ToLower());

            if (this.Direction != null)
                writer.WriteElementString("Direction",
                    this.Direction.Value.ToString());

            if (this.UnicodeBiDi != null)
                writer.WriteElementString("UnicodeBiDi",
                    this.UnicodeBiDi.Value.ToString());

            if (this.WritingMode != null)
                writer.WriteElementString("WritingMode",
                    this.WritingMode.Value.ToString());
        }

        //
        // Private members
        //

        private RDLColor? _BackgroundColor;
        private RDLFontStyle? _FontStyle;
        private uint? _FontSize;
        private RDLFontWeight? _FontWeight;
        private RDLTextDecoration? _TextDecoration;
        private RDLTextAlign? _TextAlign;
        private RDLVerticalAlign? _VerticalAlign;
        private RDLColor? _Color;
        private uint? _LineHeight;
        private bool? _CanSort;
        private RDLDirection? _Direction;
        private RDLUnicodeBiDi? _UnicodeBiDi;
        private RDLWritingMode? _WritingMode;
    }

    /// <summary>
    /// Provisional solution for RDL's visibility tags. They're so nested they should almost be reports themselves.
    /// </summary>
    public class RDLVisibility
    {
        //
        // Public properties
        //

        /// <summary>
        /// Not meant to be use together with HiddenExp.
        /// </summary>
        public bool Hidden
        {
            // Hidden is write-only and simply stores "true" or "false" into HiddenExp. Setting
            // either one overwrites whatever the other set.
            set { this.HiddenExp = value ? "true" : "false"; }
        }

        /// <summary>
        /// Otherwise consider it visible.
        /// </summary>
        public string HiddenExp;

        /// <summary>
        /// A trigger to make this item visible or hidden.
        /// </summary>
        public string ToggleItem;


        //
        // Public methods
        //

        /// <summary>
        /// Writes the visibility element for this item to the writer
        /// </summary>
        /// <param name="writer">
        /// The XML writer where the element will be stored.
        /// </param>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Visibility");

            // Hidden and ToggleItem are written only when set. An empty Visibility element is
            // still emitted when neither is set.
            if (this.HiddenExp != null)
                writer.WriteElementString("Hidden", this.HiddenExp);

            if (this.ToggleItem != null)
                writer.WriteElementString("ToggleItem", this.ToggleItem);

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Represents a line on a report.
    /// </summary>
    public class RDLLine : ReportItem
    {
        //
        // Construction
        //

        /// <summary>
        /// Construct a line.
        /// </summary>
        public RDLLine(
            string name, RDLPosition position, LineStyle style)
            : base(name, "Line", position, style)
        {
        }


        //
        // Public properties
        //

        /// <summary>
        /// Something we don't care about yet.
        /// </summary>
        public string RepeatWith;


        //
        // Public methods
        //

        /// <summary>
        /// Writes the style element for this region to the writer.
        /// </summary>
        /// <param name="writer">
        /// The XML writer where the region will be stored.
        /// </param>
        protected override void WriteDetails(XmlTextWriter writer)
        {
            // RepeatWith is the only line-specific detail, and it is written only when set.
            if (this.RepeatWith != null)
                writer.WriteElementString("RepeatWith", this.RepeatWith);
        }
    }

    public class RDLImage
    {
        /// <summary>
        /// What type of file the image represents.
        /// </summary>
        public RDLStyle.ImageMimeType? MIMEType
        {
            get
            {
                return _MIMEType;
            }
            set {
                if (!this._MIMEType.HasValue)
                    this._MIMEType = RDLStyle.ImageMimeType.bmp;

                // The assigned value replaces any earlier one, so assigning null clears MIMEType
                // and drops it from the output.
                this._MIMEType = value;
            }
        }

        /// <summary>
        /// Where the image comes from.
        /// </summary>
        public RDLStyle.RDLImageSource Source;

        /// <summary>
        /// Image information.
        /// </summary>
        public string Value;

        /// <summary>
        /// Whether to stretch or tile the image to fill the total area.
        /// </summary>
        public RDLStyle.RDLBackgroundRepeat? BackgroundRepeat
        {
            get { return _BackgroundRepeat; }
            set
            {
                if (!this._BackgroundRepeat.HasValue)
                    this._BackgroundRepeat = RDLStyle.RDLBackgroundRepeat.Default;

                this._BackgroundRepeat = value;
            }
        }

        private RDLStyle.ImageMimeType? _MIMEType;
        private RDLStyle.RDLBackgroundRepeat? _BackgroundRepeat;
        private ImageType _ImageType;

        /// <summary>
        /// Whether the image is a background image.
        /// </summary>
        public enum ImageType
        {
            Background,

            Standard
        };

        //
        // Construction
        //

        public RDLImage(
            ImageType imageType, RDLStyle.RDLImageSource source, string value)
        {
            // The image kind is fixed here and cannot be changed later.
            _ImageType = imageType;
            this.Source = source;
            this.Value = value;
        }


        //
        // Public methods
        //

        public void Write(XmlTextWriter writer)
        {
            // The image kind chosen at construction decides the element name: BackgroundImage for
            // style backgrounds, Image otherwise.
            if (_ImageType == ImageType.Background)
                writer.WriteStartElement("BackgroundImage");
            else
                writer.WriteStartElement("Image");

            // BackgroundRepeat and MIMEType are written only when they hold a value, so a fresh
            // image emits neither.
            if (this.BackgroundRepeat != null)
                writer.WriteElementString("BackgroundRepeat",
                    this.BackgroundRepeat.Value.ToString());

            if (this.MIMEType != null)
                writer.WriteElementString("MIMEType",
                    this.MIMEType.Value.ToString());

            // Source and Value are always written. Value is not checked, so a null Value produces
            // an empty Value element at the writer's discretion.
            writer.WriteElementString("Source",
                this.Source.ToString());

            writer.WriteElementString("Value",
                this.Value);

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Description how to draw a line.
    /// </summary>
    public class LineStyle : RDLStyle
    {
        //
        // Construction
        //

        public LineStyle()
            : base()
        {
        }

        public LineStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        /// <summary>
        /// No details so far.
        /// </summary>
        /// <param name="writer">
        /// The XML writer where the region will be stored.
        /// </param>
        protected override void WriteDetails(XmlTextWriter writer)
        {
        }
    }

    class ImageStyle : RDLStyle
    {
        public ImageStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        public RDLPadding Padding;

        protected override void WriteDetails(XmlTextWriter writer)
        {
            if (this.Padding != null)
                this.Padding.Write(writer);
        }
    }

    class SubreportStyle : RDLStyle
    {
        public SubreportStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        protected override void WriteDetails(XmlTextWriter writer)
        {
        }
    }

    class ListStyle : RDLStyle
    {
        public ListStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        public RDLColor BackgroundColor;
        public RDLImage BackgroundImage;

        protected override void WriteDetails(XmlTextWriter writer)
        {
            writer.WriteElementString("BackgroundColor",
                this.BackgroundColor.ToString());

            if (this.BackgroundImage != null)
                this.BackgroundImage.Write(writer);
        }
    }

    /// <summary>
    /// Formatting information for a table.
    /// </summary>
    class MatrixStyle : RDLStyle
    {
        public MatrixStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        public RDLColor BackgroundColor;
        public RDLImage BackgroundImage;

        protected override void WriteDetails(XmlTextWriter writer)
        {
            writer.WriteElementString("BackgroundColor",
                this.BackgroundColor.ToString());

            if (this.BackgroundImage != null)
                this.BackgroundImage.Write(writer);
        }
    }

    class ChartStyle : RDLStyle
    {
        public ChartStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        public RDLColor BackgroundColor;
        public RDLBackgroundGradient BackgroundGradient;
        public RDLColor BackgroundGradientEndColor;

        protected override void WriteDetails(XmlTextWriter writer)
        {
            writer.WriteElementString("BackgroundColor",
                this.BackgroundColor.ToString());

            writer.WriteElementString("BackgroundGradientType",
                this.BackgroundGradient.ToString());

            writer.WriteElementString("BackgroundGradientEndColor",
                this.BackgroundGradientEndColor.ToString());
        }
    }

    class SubtotalStyle : RDLStyle
    {
        public SubtotalStyle(
            RDLBorderColor borderColor, RDLBorderStyle borderStyle, RDLBorderWidth borderWidth)
            : base(borderColor, borderStyle, borderWidth)
        {
        }

        public RDLColor BackgroundColor;
        public RDLImage BackgroundImage;
        public RDLFontStyle FontStyle;
        
        public RDLFontFamily FontFamily;
        public uint FontSize
        {
            get { return this._FontSize; }
            set
            {
                // A size that fails IsValidFontSize is ignored, leaving the previous value. That
                // is 10 unless a valid size was set earlier.
                if (IsValidFontSize(value))
                    this._FontSize = value;
            }
        }

        public RDLFontWeight FontWeight;
        public string Format;
        public RDLTextDecoration TextDecoration;
        public RDLTextAlign TextAlign;
        public RDLVerticalAlign VerticalAlign;
        public RDLColor Color;
        public uint LineHeight
        {
            get { return this._LineHeight; }
            set
            {
                // A line height that fails validation is ignored, so the previous value stays, and
                // that starts at 0.
                if (IsValidLineHeight(value))
                    this._LineHeight = value;
            }
        }

        public bool CanSort;
        public RDLDirection Direction;
        public RDLUnicodeBiDi UnicodeBiDi;
        public RDLWritingMode WritingMode;

        protected override void WriteDetails(XmlTextWriter writer)
        {
            writer.WriteElementString("BackgroundColor",
                this.BackgroundColor.ToString());

            if (this.BackgroundImage != null)
                this.BackgroundImage.Write(writer);

            writer.WriteElementString("FontStyle",
                this.FontStyle.ToString());

            writer.WriteElementString("FontFamily",
                this.FontFamily.ToString());

            writer.WriteElementString("FontSize",
                this.FontSize + "pt");

            writer.WriteElementString("FontWeight",
                this.FontWeight.ToString());

            if (this.Format != null)
                writer.WriteElementString("Format",
                    this.Format);

            writer.WriteElementString("TextDecoration",
                this.TextDecoration.ToString());

            writer.WriteElementString("TextAlign",
                this.TextAlign.ToString());

            writer.WriteElementString("VerticalAlign",
                this.VerticalAlign.ToString());

            writer.WriteElementString("Color",
                this.Color.ToString());

            writer.WriteElementString("LineHeight",
                this.LineHeight + "pt");

            writer.WriteElementString("CanSort",
                this.CanSort.ToString().ToLower());

            writer.WriteElementString("Direction",
                this.Direction.ToString());

            writer.WriteElementString("UnicodeBiDi",
                this.UnicodeBiDi.ToString());

            writer.WriteElementString("WritingMode",
                this.WritingMode.ToString());
        }

        /// <summary>
        /// Subtotal text starts at 10 points when no valid size is ever assigned.
        /// </summary>
        private uint _FontSize = DefaultFontSize;
        private uint _LineHeight;
    }
}
