// Stand-in for Syncfusion.XlsIO.IApplication (implemented by XlsApplication over ClosedXML).
namespace Syncfusion.XlsIO
{
    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }
}
