// Stand-in for Syncfusion.XlsIO.IBorders (implemented by XlsStyle; ClosedXML cell borders).
namespace Syncfusion.XlsIO
{
    public interface IBorders
    {
        IBorder this[ExcelBordersIndex index] { get; }
    }
}
