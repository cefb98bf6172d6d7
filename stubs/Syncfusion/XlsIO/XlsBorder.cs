// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IBorder, one edge of an XlsStyle (a ClosedXML cell border).
namespace Syncfusion.XlsIO
{
    internal sealed class XlsBorder : IBorder
    {
        private readonly XlsStyle _style;
        private readonly ExcelBordersIndex _index;

        internal XlsBorder(XlsStyle style, ExcelBordersIndex index)
        {
            _style = style;
            _index = index;
        }

        public ExcelLineStyle LineStyle { set => _style.SetBorder(_index, value); }
    }
}
