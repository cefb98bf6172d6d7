// Stand-in for Syncfusion.DocIO.DLS.VerticalAlignment, written as the table cell's OpenXML vertical alignment.
namespace Syncfusion.DocIO.DLS
{
    public enum VerticalAlignment
    {
        Top,
        Middle
    }
}
