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
            table.ResetCells(items.Count + 2, 4);
            table.ApplyHorizontalMerge(0, 0, 3);

            IWParagraph titleParagraph = table[0, 0].AddParagraph();
            titleParagraph.AppendText("Danh mục tài liệu biên mục").CharacterFormat.FontSize = 14f;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            titleParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            table[1, 0].AddParagraph().AppendText("STT").CharacterFormat.FontSize = 14f;
            table[1, 1].AddParagraph().AppendText("Nhan đề").CharacterFormat.FontSize = 14f;
            table[1, 2].AddParagraph().AppendText("Tác giả").CharacterFormat.FontSize = 14f;
            table[1, 3].AddParagraph().AppendText("Thông tin xuất bản").CharacterFormat.FontSize = 14f;

            table.Rows[1].Height = 20;
            for (int j = 0; j < 4; j++)
            {
                table[1, j].CellFormat.BackColor = Syncfusion.Drawing.Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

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
            handler.DefaultConfigureWord();

            WordDocument document = handler.GetDocument();
            document.Sections.RemoveAt(0);
            WSection section = document.AddSection() as WSection;

            WParagraphStyle tableStyle = document.AddParagraphStyle("Default") as WParagraphStyle;
            tableStyle.CharacterFormat.FontName = "TimesNewRoman";
            tableStyle.CharacterFormat.FontSize = 14f;
            tableStyle.ParagraphFormat.BeforeSpacing = 0f;
            tableStyle.ParagraphFormat.AfterSpacing = 8f;
            tableStyle.ParagraphFormat.LineSpacing = 13.8f;

            IWTable table = section.AddTable();
            table.ResetCells(items.Count + 2, 3);
            table.ApplyHorizontalMerge(0, 0, 2);

            IWParagraph titleParagraph = table[0, 0].AddParagraph();
            titleParagraph.AppendText("Trích biểu ghi biên mục").CharacterFormat.FontSize = 14f;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            titleParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            table[1, 0].AddParagraph().AppendText("STT").CharacterFormat.FontSize = 14f;
            table[1, 1].AddParagraph().AppendText("Mã biểu ghi").CharacterFormat.FontSize = 14f;
            table[1, 2].AddParagraph().AppendText("Trích biểu ghi").CharacterFormat.FontSize = 14f;

            table.Rows[1].Height = 20;
            for (int j = 0; j < 3; j++)
            {
                table[1, j].CellFormat.BackColor = Syncfusion.Drawing.Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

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
        /// Joins the non-empty values with the separator.
        /// </summary>
        private static string JoinNonEmpty(string separator, params string[] values)
        {
            return string.Join(separator, values.Where(x => !string.IsNullOrEmpty(x)));
        }
    }
}
