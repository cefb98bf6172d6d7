// Stand-in for Syncfusion.DocIO.DLS.MarginsF: page margins in points, written as OpenXML page margins by DocxWriter.
namespace Syncfusion.DocIO.DLS
{
    public class MarginsF
    {
        internal MarginsF()
        {
        }

        public float Top { get; set; } = 72f;
        public float Bottom { get; set; } = 72f;
        public float Left { get; set; } = 72f;
        public float Right { get; set; } = 72f;
    }
}
