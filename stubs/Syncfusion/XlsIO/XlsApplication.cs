// Part of the Syncfusion stand-in: implements Syncfusion.XlsIO.IApplication and IWorkbooks by opening workbooks with ClosedXML.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    internal sealed class XlsApplication : IApplication, IWorkbooks
    {
        public IWorkbooks Workbooks => this;

        public IWorkbook Open(Stream stream) => new XlsWorkbook(new XLWorkbook(stream));
    }
}
