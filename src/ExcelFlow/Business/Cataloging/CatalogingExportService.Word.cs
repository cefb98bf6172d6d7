using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Syncfusion.DocIO.DLS;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Cataloging
{
    /// <summary>
    /// Word builders of the cataloging exports: the catalogue list and the catalogue excerpt.
    /// </summary>
    public partial class CatalogingExportService
    {
        /// <summary>
        /// Catalogue list: a table with a merged title row, a caption row and one row per record
        /// with the title (245a 245b 245n), the authors (100a | 110a | 110b | 245c) and the
        /// publication (260a 260b 260c), as the Excel cataloging export writes them.
        /// </summary>
        private void MapDataToSheetWord(WordFileHandler handler, List<NodeFullResponseModel> items)
        {
            IWTable table = AddTitledTable(handler, "Danh mục tài liệu biên mục", items.Count, "STT", "Nhan đề", "Tác giả", "Thông tin xuất bản");

            int row = 2;
            foreach (var item in items)
            {
                var title = JoinNonEmpty(" ",
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "245a"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "245b"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "245n"));
                var author = JoinNonEmpty(" | ",
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "100a"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "110a"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "110b"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "245c"));
                var publication = JoinNonEmpty(" ",
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "260a"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "260b"),
                    ExcelHelper.GetFieldValue(item.MetadataContentObj, "260c"));

                table[row, 0].AddParagraph().AppendText($"{row - 1}");
                table[row, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
                table[row, 1].AddParagraph().AppendText(title);
                table[row, 2].AddParagraph().AppendText(author);
                table[row, 3].AddParagraph().AppendText(publication);
                row++;
            }
        }

        /// <summary>
        /// Catalogue excerpt: a table with a merged title row, a caption row and one row per record
        /// with its number, its code and its description: the main entry, the title statement,
        /// edition and publication, physical description and classification, one line each, built
        /// by GetConcatenatedMetadata with the fields' prefixes and suffixes; empty lines are left out.
        /// </summary>
        private void MapDataToSheetExcerptWord(WordFileHandler handler, List<NodeFullResponseModel> items)
        {
            IWTable table = AddTitledTable(handler, "Trích biểu ghi biên mục", items.Count, "STT", "Mã biểu ghi", "Trích biểu ghi");

            var blocks = new List<List<string>>
            {
                new() { "100a", "110a", "110b" },
                new() { "245a", "245b", "245n", "245c" },
                new() { "250a", "260a", "260b", "260c" },
                new() { "300a", "300c" },
                new() { "082a", "082b" }
            };

            int row = 2;
            foreach (var item in items)
            {
                var lines = blocks.Select(fields => GetConcatenatedMetadata(item.MetadataContentObj, fields));

                table[row, 0].AddParagraph().AppendText($"{row - 1}");
                table[row, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
                table[row, 1].AddParagraph().AppendText(item.Code);
                table[row, 2].AddParagraph().AppendText(string.Join("\n", lines.Where(x => !string.IsNullOrEmpty(x))));
                row++;
            }
        }

        /// <summary>
        /// Loads the template, replaces its first section by a new one with the "Default" paragraph
        /// style, and adds a table with room for the records: row 0 the merged title, row 1 the
        /// captions on dark blue, one column each.
        /// </summary>
        private static IWTable AddTitledTable(WordFileHandler handler, string title, int recordCount, params string[] captions)
        {
            handler.DefaultConfigureWord();

            WordDocument document = handler.GetDocument();
            // The template's first section is removed so the table goes into a fresh section.
            document.Sections.RemoveAt(0);
            WSection section = document.AddSection() as WSection;

            WParagraphStyle tableStyle = document.AddParagraphStyle("Default") as WParagraphStyle;
            tableStyle.CharacterFormat.FontName = "TimesNewRoman";
            tableStyle.CharacterFormat.FontSize = 14f;
            tableStyle.ParagraphFormat.BeforeSpacing = 0f;
            tableStyle.ParagraphFormat.AfterSpacing = 8f;
            tableStyle.ParagraphFormat.LineSpacing = 13.8f;

            IWTable table = section.AddTable();
            // Row 0 is the title, row 1 the captions; records start at row 2.
            table.ResetCells(recordCount + 2, captions.Length);
            table.ApplyHorizontalMerge(0, 0, captions.Length - 1);

            IWParagraph titleParagraph = table[0, 0].AddParagraph();
            titleParagraph.AppendText(title).CharacterFormat.FontSize = 14f;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            titleParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            table.Rows[1].Height = 20;
            for (int j = 0; j < captions.Length; j++)
            {
                table[1, j].AddParagraph().AppendText(captions[j]).CharacterFormat.FontSize = 14f;
                table[1, j].CellFormat.BackColor = Syncfusion.Drawing.Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }
            return table;
        }

        /// <summary>
        /// Joins the non-empty values with the separator.
        /// </summary>
        private static string JoinNonEmpty(string separator, params string[] values)
        {
            return string.Join(separator, values.Where(x => !string.IsNullOrEmpty(x)));
        }
    }
}
