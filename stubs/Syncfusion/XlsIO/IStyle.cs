// Stand-in for Syncfusion.XlsIO.IStyle (implemented by XlsStyle, written into ClosedXML cell styles).
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO
{
    public interface IStyle
    {
        IFont Font { get; }
        /// <summary>Solid fill colour.</summary>
        Color Color { set; }
        ExcelHAlign HorizontalAlignment { set; }
        ExcelVAlign VerticalAlignment { set; }
        bool WrapText { set; }
        IBorders Borders { get; }
    }
}
