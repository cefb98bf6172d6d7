// Stand-in for Syncfusion.Drawing.PointF: a point in PDF points, handed on to PDFsharp as an XPoint.
namespace Syncfusion.Drawing
{
    public struct PointF
    {
        internal float X { get; }
        internal float Y { get; }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
