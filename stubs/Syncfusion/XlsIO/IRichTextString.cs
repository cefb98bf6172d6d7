// Stand-in for Syncfusion.XlsIO.IRichTextString (implemented by XlsRange over ClosedXML rich text).
namespace Syncfusion.XlsIO
{
    public interface IRichTextString
    {
        /// <summary>Formats the characters from start to end (both included) of the first cell's text.</summary>
        void SetFont(int startIndex, int endIndex, IFont font);
    }
}
