// Stand-in for Syncfusion.XlsIO.IPageSetup (implemented by XlsWorksheet over ClosedXML's page setup). Margins are in inches.
namespace Syncfusion.XlsIO
{
    public interface IPageSetup
    {
        double LeftMargin { set; }
        double RightMargin { set; }
        double TopMargin { set; }
        double BottomMargin { set; }
        double HeaderMargin { set; }
        double FooterMargin { set; }
        bool CenterHorizontally { set; }
        bool CenterVertically { set; }
        /// <summary>An address such as "A1:L40".</summary>
        string PrintArea { set; }
        /// <summary>Pages across to fit the print on (0 = no limit).</summary>
        int FitToPagesWide { set; }
        /// <summary>Pages down to fit the print on (0 = no limit).</summary>
        int FitToPagesTall { set; }
        ExcelPaperSize PaperSize { set; }
        ExcelPageOrientation Orientation { set; }
    }
}
