// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IFont. It keeps what is set on it and writes it into
// ClosedXML fonts (of a style's cells) or rich text runs; a range's own font writes each setting straight into the range.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsFont : IFont
    {
        private readonly XlsRange _range;
        private bool? _bold;
        private bool? _italic;
        private double? _size;
        private string _name;
        private ExcelKnownColors? _color;
        private ExcelUnderline? _underline;

        /// <summary>range: the cells whose font this is, or null for a font that is applied later.</summary>
        internal XlsFont(XlsRange range)
        {
            _range = range;
        }

        public bool Bold { set { _bold = value; Changed(); } }
        public bool Italic { set { _italic = value; Changed(); } }
        public double Size { set { _size = value; Changed(); } }
        public string FontName { set { _name = value; Changed(); } }
        public ExcelKnownColors Color { set { _color = value; Changed(); } }
        public ExcelUnderline Underline { set { _underline = value; Changed(); } }

        private void Changed()
        {
            if (_range != null)
            {
                ApplyTo(_range.XL.Style.Font);
            }
        }

        internal void ApplyTo(IXLFont font)
        {
            if (_bold.HasValue) font.Bold = _bold.Value;
            if (_italic.HasValue) font.Italic = _italic.Value;
            if (_size.HasValue) font.FontSize = _size.Value;
            if (_name != null) font.FontName = _name;
            if (_color.HasValue) font.FontColor = ToXL(_color.Value);
            if (_underline.HasValue) font.Underline = XLFontUnderlineValues.Single;
        }

        internal void ApplyTo(IXLFormattedText<IXLRichText> text)
        {
            if (_bold.HasValue) text.SetBold(_bold.Value);
            if (_italic.HasValue) text.SetItalic(_italic.Value);
            if (_size.HasValue) text.SetFontSize(_size.Value);
            if (_name != null) text.SetFontName(_name);
            if (_color.HasValue) text.SetFontColor(ToXL(_color.Value));
            if (_underline.HasValue) text.SetUnderline(XLFontUnderlineValues.Single);
        }

        private static XLColor ToXL(ExcelKnownColors color) => color == ExcelKnownColors.White ? XLColor.White : XLColor.Blue;
    }
}
