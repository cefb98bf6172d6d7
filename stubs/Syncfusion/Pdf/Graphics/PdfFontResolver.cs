// Part of the Syncfusion stand-in: the PDFsharp font resolver. It serves the TrueType fonts given as streams
// (PdfTrueTypeFont) and, for the standard Helvetica and the unlicensed note, the system's DejaVu Sans
// (Debian package fonts-dejavu-core).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace Syncfusion.Pdf.Graphics
{
    internal sealed class PdfFontResolver : IFontResolver
    {
        internal const string SansFamily = "Helvetica";
        private const string SansFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        private const string SansBoldFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf";

        private static readonly PdfFontResolver Instance = new();
        private static readonly ConcurrentDictionary<string, byte[]> Faces = new();

        static PdfFontResolver()
        {
            GlobalFontSettings.FontResolver = Instance;
        }

        internal static XFont Font(string family, double size, XFontStyleEx style) =>
            new XFont(family, size, style, new XPdfFontOptions(PdfFontEncoding.Unicode));

        internal static XFont NoteFont(double size) => Font(SansFamily, size, XFontStyleEx.Regular);

        /// <summary>Keeps the font file under a name made from its content and returns that name as the family.</summary>
        internal static string Register(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            var bytes = copy.ToArray();
            var name = "font-" + Convert.ToHexString(SHA256.HashData(bytes));
            Faces.TryAdd(name, bytes);
            return name;
        }

        /// <summary>A registered file is used as it is; any other family is DejaVu Sans (bold, and slanted by PDFsharp when asked).</summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            if (Faces.ContainsKey(familyName))
            {
                return new FontResolverInfo(familyName);
            }
            var file = bold ? SansBoldFile : SansFile;
            Faces.GetOrAdd(file, File.ReadAllBytes);
            return new FontResolverInfo(file, false, italic);
        }

        public byte[] GetFont(string faceName) => Faces[faceName];
    }
}
