// Stand-in for the worksheet pictures of Syncfusion XlsIO (implemented by XlsWorksheet; ClosedXML pictures).
namespace Syncfusion.XlsIO.Interfaces
{
    public interface IPictures
    {
        /// <summary>
        /// Places the picture at url over rows top..bottom and columns left..right (1-based). ClosedXML cannot
        /// link pictures: a local file that exists is embedded, any other url is left out.
        /// </summary>
        void AddPictureAsLink(int topRow, int leftColumn, int bottomRow, int rightColumn, string url);
    }
}
