// Stand-in for Syncfusion.DocIO.FormatType: the one file format the stand-in reads and writes (through DocumentFormat.OpenXml).
namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Docx
    }
}
