// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IStyle and IBorders. A style from IStyles.Add keeps
// what is set on it and writes it into the ClosedXML style of the cells it is assigned to; a range's own style
// writes each setting straight into the range's ClosedXML style.
using ClosedXML.Excel;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsStyle : IStyle, IBorders
    {
        private readonly XlsRange _range;
        private readonly XlsFont _font;
        private readonly Dictionary<ExcelBordersIndex, ExcelLineStyle> _borders = new();
        private Color? _color;
        private ExcelHAlign? _horizontal;
        private ExcelVAlign? _vertical;
        private bool? _wrapText;

        /// <summary>range: the cells the style belongs to, or null for a style that is assigned later.</summary>
        internal XlsStyle(XlsRange range)
        {
            _range = range;
            _font = new XlsFont(range);
        }

        public IFont Font => _font;
        public IBorders Borders => this;
        public IBorder this[ExcelBordersIndex index] => new XlsBorder(this, index);

        public Color Color { set { _color = value; Changed(); } }
        public ExcelHAlign HorizontalAlignment { set { _horizontal = value; Changed(); } }
        public ExcelVAlign VerticalAlignment { set { _vertical = value; Changed(); } }
        public bool WrapText { set { _wrapText = value; Changed(); } }

        internal void SetBorder(ExcelBordersIndex index, ExcelLineStyle lineStyle)
        {
            _borders[index] = lineStyle;
            Changed();
        }

        private void Changed()
        {
            if (_range != null)
            {
                Apply(_range.XL.Style);
            }
        }

        /// <summary>Formats target: with the settings of this style, or with the whole format of the range it belongs to.</summary>
        internal void ApplyTo(XlsRange target)
        {
            if (_range != null)
            {
                target.XL.Style = _range.FirstCellStyle;
                return;
            }
            Apply(target.XL.Style);
            _font.ApplyTo(target.XL.Style.Font);
        }

        private void Apply(IXLStyle style)
        {
            if (_color.HasValue)
            {
                style.Fill.PatternType = XLFillPatternValues.Solid;
                style.Fill.BackgroundColor = ToXL(_color.Value);
            }
            if (_horizontal.HasValue)
            {
                style.Alignment.Horizontal = _horizontal.Value switch
                {
                    ExcelHAlign.HAlignCenter => XLAlignmentHorizontalValues.Center,
                    ExcelHAlign.HAlignRight => XLAlignmentHorizontalValues.Right,
                    _ => XLAlignmentHorizontalValues.Left
                };
            }
            if (_vertical.HasValue)
            {
                style.Alignment.Vertical = _vertical.Value == ExcelVAlign.VAlignCenter
                    ? XLAlignmentVerticalValues.Center
                    : XLAlignmentVerticalValues.Top;
            }
            if (_wrapText.HasValue)
            {
                style.Alignment.WrapText = _wrapText.Value;
            }
            foreach (var (index, lineStyle) in _borders)
            {
                var value = ToXL(lineStyle);
                switch (index)
                {
                    case ExcelBordersIndex.EdgeLeft: style.Border.LeftBorder = value; break;
                    case ExcelBordersIndex.EdgeTop: style.Border.TopBorder = value; break;
                    case ExcelBordersIndex.EdgeBottom: style.Border.BottomBorder = value; break;
                    case ExcelBordersIndex.EdgeRight: style.Border.RightBorder = value; break;
                }
            }
        }

        internal static XLBorderStyleValues ToXL(ExcelLineStyle lineStyle) =>
            lineStyle == ExcelLineStyle.Thin ? XLBorderStyleValues.Thin : XLBorderStyleValues.None;

        internal static XLColor ToXL(Color color) => XLColor.FromArgb(color.A, color.R, color.G, color.B);
    }
}
