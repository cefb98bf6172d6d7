// Stand-in for Syncfusion.Pdf.Barcode.PdfCode39Barcode: Code 39 bars (from the Code 39 encoding table) drawn as
// PDFsharp rectangles on the page's graphics, so they follow its current rotation.
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Barcode
{
    public class PdfCode39Barcode
    {
        /// <summary>Wide elements are three narrow ones.</summary>
        private const int Wide = 3;

        /// <summary>Each character: 9 elements, bar and space by turns from a bar; true = wide.</summary>
        private static readonly Dictionary<char, bool[]> Patterns = BuildPatterns();

        public string Text { get; set; }
        public TextLocation TextDisplayLocation { get; set; }
        public Color TextColor { get; set; }

        /// <summary>Draws "*Text*" in black bars filling the rectangle x, y, width, height (points).</summary>
        public void Draw(PdfPage page, float x, float y, float width, float height)
        {
            var code = "*" + Text.ToUpperInvariant() + "*";
            var units = code.Length * (6 + 3 * Wide) + (code.Length - 1);
            var narrow = width / units;
            var position = x;
            var black = PdfBrushes.Black;
            foreach (var character in code)
            {
                var pattern = Patterns[character];
                for (var i = 0; i < pattern.Length; i++)
                {
                    var elementWidth = pattern[i] ? narrow * Wide : narrow;
                    if (i % 2 == 0)
                    {
                        page.Graphics.DrawRectangle(black, new RectangleF(position, y, elementWidth, height));
                    }
                    position += elementWidth;
                }
                position += narrow;
            }
        }

        /// <summary>
        /// The Code 39 table. Most characters have two wide bars (one of ten pairs, in the table's order) and one
        /// wide space (the group of ten sets which); "$ / + %" have three wide spaces and no wide bar.
        /// </summary>
        private static Dictionary<char, bool[]> BuildPatterns()
        {
            int[][] barPairs = { new[] { 0, 8 }, new[] { 2, 8 }, new[] { 0, 2 }, new[] { 4, 8 }, new[] { 0, 4 },
                new[] { 2, 4 }, new[] { 6, 8 }, new[] { 0, 6 }, new[] { 2, 6 }, new[] { 4, 6 } };
            var groups = new[] { ("1234567890", 3), ("ABCDEFGHIJ", 5), ("KLMNOPQRST", 7), ("UVWXYZ-. *", 1) };
            var patterns = new Dictionary<char, bool[]>();
            foreach (var (characters, space) in groups)
            {
                for (var i = 0; i < characters.Length; i++)
                {
                    patterns[characters[i]] = Pattern(barPairs[i][0], barPairs[i][1], space);
                }
            }
            patterns['$'] = Pattern(1, 3, 5);
            patterns['/'] = Pattern(1, 3, 7);
            patterns['+'] = Pattern(1, 5, 7);
            patterns['%'] = Pattern(3, 5, 7);
            return patterns;
        }

        private static bool[] Pattern(params int[] wideElements)
        {
            var pattern = new bool[9];
            foreach (var element in wideElements)
            {
                pattern[element] = true;
            }
            return pattern;
        }
    }
}
