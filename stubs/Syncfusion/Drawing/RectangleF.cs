// Stand-in for Syncfusion.Drawing.RectangleF: a rectangle in PDF points, handed on to PDFsharp as an XRect.
namespace Syncfusion.Drawing
{
    public struct RectangleF
    {
        internal float X { get; }
        internal float Y { get; }
        internal float Width { get; }
        internal float Height { get; }

        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
