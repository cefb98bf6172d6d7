// Stand-in for Syncfusion.Pdf.PageSize: page sizes in points, used by the PDFsharp pages the stand-in adds.
using Syncfusion.Drawing;

namespace Syncfusion.Pdf
{
    public static class PageSize
    {
        public static SizeF A4 => new SizeF(595f, 842f);
    }
}
