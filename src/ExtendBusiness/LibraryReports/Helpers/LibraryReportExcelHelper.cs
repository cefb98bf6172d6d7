/*
 * Fills a copy of a named .xlsx template through a caller's callback and returns the saved
 * workbook as a new in-memory stream, with one count in its styles part corrected. Export opens
 * the template and lets the callback write the first worksheet. It then saves the workbook and
 * passes the saved stream to NormalizeExcelStyleCounts. That method opens the workbook as a zip
 * package and rewrites xl/styles.xml.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using Syncfusion.XlsIO;
using System.IO.Compression;
using System.Xml.Linq;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Helpers;

public static class LibraryReportExcelHelper
{
    public static MemoryStream Export(string templateName, Action<IWorksheet> fillWorksheet)
    {
        var filePath = Path.Combine(ExcelFlowConstants.FolderPath, $"{templateName}.xlsx");
        using var excel = new ExcelFileHandler(filePath, FileMode.Open);
        excel.DefaultConfigureExcel();
        fillWorksheet(excel.GetWorksheet(0));
        using var workbookStream = excel.SaveMemoryStream();
        // The saved stream is disposed when Export returns, after its bytes have been copied into
        // the returned stream, which the caller owns and must dispose.
        return NormalizeExcelStyleCounts(workbookStream);
    }

    /// <summary>
    /// Rewrites the count attribute of cellStyleXfs in xl/styles.xml so that it
    /// matches the number of xf elements it holds; all other content is kept.
    /// </summary>
    private static MemoryStream NormalizeExcelStyleCounts(MemoryStream workbookStream)
    {
        workbookStream.Position = 0;
        var normalizedStream = new MemoryStream((int)workbookStream.Length + 4096);
        workbookStream.CopyTo(normalizedStream);
        normalizedStream.Position = 0;

        // leaveOpen keeps normalizedStream usable after the archive is disposed. Disposing the
        // archive is what writes the changed entries, so Position is reset only after this block.
        using (var archive = new ZipArchive(normalizedStream, ZipArchiveMode.Update, leaveOpen: true))
        {
            var stylesEntry = archive.GetEntry("xl/styles.xml")
                ?? throw new InvalidDataException("The exported workbook does not contain xl/styles.xml.");
            XDocument styles;
            using (var stylesContent = stylesEntry.Open())
            {
                styles = XDocument.Load(stylesContent);
            }

            XNamespace main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            var styleStructure = styles.Root?.Element(main + "cellStyleXfs") ?? throw new InvalidDataException(
                "The exported workbook does not contain cellStyleXfs.");
            // For example, cellStyleXfs with count="1" and three xf children ends up with
            // count="3".
            styleStructure.SetAttributeValue("count", styleStructure.Elements(main + "xf").Count());

            // The entry is deleted and created again, so the new XML replaces the old part whole
            // instead of being written over its bytes.
            stylesEntry.Delete();
            using var destination = archive
                .CreateEntry("xl/styles.xml", CompressionLevel.Optimal)
                .Open();
            styles.Save(destination, SaveOptions.DisableFormatting);
        }

        normalizedStream.Position = 0;
        return normalizedStream;
    }
}
