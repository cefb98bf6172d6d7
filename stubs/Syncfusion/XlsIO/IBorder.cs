// Stand-in for Syncfusion.XlsIO.IBorder (implemented by XlsBorder; one ClosedXML cell edge).
namespace Syncfusion.XlsIO
{
    public interface IBorder
    {
        ExcelLineStyle LineStyle { set; }
    }
}
