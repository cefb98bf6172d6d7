// Stand-in for Syncfusion.Drawing.SizeF: a size in points (PDF pages, Word pages, measured text).
namespace Syncfusion.Drawing
{
    public struct SizeF
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }
}
