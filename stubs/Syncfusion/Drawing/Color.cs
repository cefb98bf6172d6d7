// Stand-in for Syncfusion.Drawing.Color: a plain ARGB value, turned into ClosedXML, OpenXML and PDFsharp colours by the other stand-ins.
namespace Syncfusion.Drawing
{
    /// <summary>An opaque RGB colour.</summary>
    public struct Color
    {
        internal byte A { get; }
        internal byte R { get; }
        internal byte G { get; }
        internal byte B { get; }

        private Color(int r, int g, int b)
        {
            A = 255;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color DarkBlue => new Color(0, 0, 139);
        public static Color Yellow => new Color(255, 255, 0);

        public static Color FromArgb(int red, int green, int blue) => new Color(red, green, blue);

        /// <summary>"RRGGBB", as OpenXML writes colours.</summary>
        internal string ToHex() => $"{R:X2}{G:X2}{B:X2}";
    }
}
