// Stand-in for Syncfusion.DocIO.DLS.CellFormat: table cell formatting, written as OpenXML cell properties by DocxWriter.
using Syncfusion.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class CellFormat
    {
        internal CellFormat()
        {
        }

        public VerticalAlignment VerticalAlignment { set => Vertical = value; }
        public Color BackColor { set => Back = value; }

        internal VerticalAlignment Vertical { get; private set; }
        internal Color? Back { get; private set; }
    }
}
