// Stand-in for Syncfusion.Pdf.Graphics.PdfGraphics: draws on a page through PDFsharp's XGraphics (points, y down).
using PdfSharp.Drawing;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        internal PdfGraphics(XGraphics graphics)
        {
            XGraphics = graphics;
        }

        internal XGraphics XGraphics { get; }

        /// <summary>Draws the text with its top left corner at the point.</summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point) =>
            XGraphics.DrawString(s, font.XFont, brush.XBrush, new XPoint(point.X, point.Y), XStringFormats.TopLeft);

        public void DrawImage(PdfBitmap image, float x, float y, float width, float height) =>
            XGraphics.DrawImage(image.XImage, x, y, width, height);

        public void DrawImage(PdfBitmap image, RectangleF rectangle) =>
            DrawImage(image, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        public void DrawRectangle(PdfBrush brush, RectangleF rectangle) =>
            XGraphics.DrawRectangle(brush.XBrush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        public void DrawRectangle(PdfPen pen, RectangleF rectangle) =>
            XGraphics.DrawRectangle(pen.XPen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        /// <summary>Turns what is drawn afterwards clockwise by the angle in degrees, around the origin.</summary>
        public void RotateTransform(float angle) => XGraphics.RotateTransform(angle);

        public void Save() => XGraphics.Save();

        public void Restore() => XGraphics.Restore();
    }
}
