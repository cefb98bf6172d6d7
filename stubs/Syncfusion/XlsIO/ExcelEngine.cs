// Stand-in for Syncfusion.XlsIO.ExcelEngine: the entry point that opens workbooks, which ClosedXML reads and writes.
namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new XlsApplication();

        public void Dispose()
        {
        }
    }
}
