// Part of the Syncfusion stand-in: the note that every workbook, Word document and PDF it saves carries
// (a last worksheet, a last paragraph, a line on the first page). Nothing turns it off.
namespace Syncfusion.Licensing
{
    internal static class UnlicensedNote
    {
        internal const string Text = "Made unlicensed: this file was created without a Syncfusion licence.";

        /// <summary>Name of the extra worksheet that holds the note in workbooks.</summary>
        internal const string SheetName = "Unlicensed";
    }
}
