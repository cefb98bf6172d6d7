// Stand-in for Syncfusion.DocIO.DLS.WCharacterFormat: run formatting, written as OpenXML run properties by DocxWriter.
using Syncfusion.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class WCharacterFormat
    {
        internal WCharacterFormat()
        {
        }

        /// <summary>Points.</summary>
        public float FontSize { set => Size = value; }
        /// <summary>
        /// These properties can only be set here, while Syncfusion's WCharacterFormat also lets
        /// them be read.
        /// </summary>
        public string FontName { set => Name = value; }
        public bool Bold { set => IsBold = value; }
        public Color TextColor { set => Color = value; }

        internal float? Size { get; private set; }
        internal string Name { get; private set; }
        internal bool? IsBold { get; private set; }
        internal Color? Color { get; private set; }
    }
}
