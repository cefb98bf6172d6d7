// Stand-in for Syncfusion.XlsIO.IFont (implemented by XlsFont, written into ClosedXML fonts and rich text).
namespace Syncfusion.XlsIO
{
    public interface IFont
    {
        bool Bold { set; }
        bool Italic { set; }
        double Size { set; }
        string FontName { set; }
        ExcelKnownColors Color { set; }
        ExcelUnderline Underline { set; }
    }
}
