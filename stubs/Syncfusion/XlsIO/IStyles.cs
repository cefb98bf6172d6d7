// Stand-in for Syncfusion.XlsIO.IStyles (implemented by XlsWorkbook; styles are kept by the stand-in and written into ClosedXML cell styles).
namespace Syncfusion.XlsIO
{
    public interface IStyles
    {
        /// <summary>A new style; it formats the cells it is assigned to through IRange.CellStyle.</summary>
        IStyle Add(string name);
    }
}
