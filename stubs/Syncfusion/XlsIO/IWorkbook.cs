// Stand-in for Syncfusion.XlsIO.IWorkbook (implemented by XlsWorkbook over a ClosedXML XLWorkbook).
namespace Syncfusion.XlsIO
{
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IStyles Styles { get; }

        /// <summary>A font to hand to IRichTextString.SetFont.</summary>
        IFont CreateFont();

        /// <summary>Writes the workbook as .xlsx, with a last worksheet noting that it was made unlicensed.</summary>
        void SaveAs(Stream stream);

        void Close();
    }
}
