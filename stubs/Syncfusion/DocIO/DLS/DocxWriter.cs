// Part of the Syncfusion stand-in: writes the DocIO model (WordDocument and its sections, tables, paragraphs and
// styles) as a .docx with DocumentFormat.OpenXml. Sizes in the model are points; OpenXML takes twentieths of a point.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.Licensing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO.DLS
{
    internal static class DocxWriter
    {
        internal static void Write(WordDocument document, Stream stream)
        {
            using var buffer = new MemoryStream();
            using (var package = Open(document, buffer))
            {
                var main = package.MainDocumentPart;
                var body = main.Document.Body;
                body.RemoveAllChildren();
                var sections = document.Sections;
                for (var i = 0; i < sections.Count; i++)
                {
                    var section = sections[i];
                    if (section.LoadedContent != null)
                    {
                        body.Append(section.LoadedContent.Select(e => e.CloneNode(true)));
                    }
                    body.Append(Build(section.Body));
                    var properties = section.LoadedProperties != null
                        ? (W.SectionProperties)section.LoadedProperties.CloneNode(true)
                        : Build(section.PageSetup);
                    if (i < sections.Count - 1)
                    {
                        body.Append(new W.Paragraph(new W.ParagraphProperties(properties)));
                    }
                    else
                    {
                        body.Append(Note(), properties);
                    }
                }
                if (sections.Count == 0)
                {
                    body.Append(Note(), Build(new WPageSetup()));
                }
                WriteStyles(main, document.ParagraphStyles);
                main.Document.Save();
            }
            var bytes = buffer.ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        private static WordprocessingDocument Open(WordDocument document, MemoryStream buffer)
        {
            if (document.Source != null)
            {
                buffer.Write(document.Source, 0, document.Source.Length);
                buffer.Position = 0;
                return WordprocessingDocument.Open(buffer, true);
            }
            var package = WordprocessingDocument.Create(buffer, WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new W.Document(new W.Body());
            return package;
        }

        private static W.Paragraph Note() => new W.Paragraph(new W.Run(new W.Text(UnlicensedNote.Text)));

        private static string Twips(float points) => ((int)Math.Round(points * 20)).ToString();

        private static IEnumerable<OpenXmlElement> Build(WTextBody body) =>
            body.Items.Select(item => item is WTable table ? (OpenXmlElement)Build(table) : Build((WParagraph)item));

        private static W.Paragraph Build(WParagraph paragraph)
        {
            var result = new W.Paragraph();
            var properties = Properties(paragraph.ParagraphFormat).ToList();
            if (properties.Count > 0)
            {
                result.Append(new W.ParagraphProperties(properties));
            }
            foreach (var range in paragraph.Ranges)
            {
                var run = new W.Run();
                var runProperties = Properties(range.CharacterFormat).ToList();
                if (runProperties.Count > 0)
                {
                    run.Append(new W.RunProperties(runProperties));
                }
                var lines = (range.Text ?? "").Split('\n');
                for (var i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                    {
                        run.Append(new W.Break());
                    }
                    run.Append(new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
                result.Append(run);
            }
            return result;
        }

        private static IEnumerable<OpenXmlElement> Properties(WParagraphFormat format)
        {
            if (format.Before.HasValue || format.After.HasValue || format.Line.HasValue)
            {
                var spacing = new W.SpacingBetweenLines();
                if (format.Before.HasValue) spacing.Before = Twips(format.Before.Value);
                if (format.After.HasValue) spacing.After = Twips(format.After.Value);
                if (format.Line.HasValue)
                {
                    // 12 points is single spacing, which OpenXML writes as 240 with the "auto" rule.
                    spacing.Line = Twips(format.Line.Value);
                    spacing.LineRule = W.LineSpacingRuleValues.Auto;
                }
                yield return spacing;
            }
            if (format.Alignment.HasValue)
            {
                yield return new W.Justification
                {
                    Val = format.Alignment.Value switch
                    {
                        HorizontalAlignment.Center => W.JustificationValues.Center,
                        HorizontalAlignment.Right => W.JustificationValues.Right,
                        _ => W.JustificationValues.Left
                    }
                };
            }
        }

        private static IEnumerable<OpenXmlElement> Properties(WCharacterFormat format)
        {
            if (format.Name != null)
            {
                yield return new W.RunFonts { Ascii = format.Name, HighAnsi = format.Name, ComplexScript = format.Name, EastAsia = format.Name };
            }
            if (format.IsBold.HasValue)
            {
                yield return new W.Bold { Val = format.IsBold.Value };
            }
            if (format.Color.HasValue)
            {
                yield return new W.Color { Val = format.Color.Value.ToHex() };
            }
            if (format.Size.HasValue)
            {
                var halfPoints = ((int)Math.Round(format.Size.Value * 2)).ToString();
                yield return new W.FontSize { Val = halfPoints };
                yield return new W.FontSizeComplexScript { Val = halfPoints };
            }
        }

        private static W.Table Build(WTable table)
        {
            var columns = table.Rows.Count == 0 ? 0 : table.Rows[0].Cells.Count;
            // A column's width is taken from the first row where that cell is not merged.
            var widths = Enumerable.Range(0, columns)
                .Select(c => (table.Rows.FirstOrDefault(r => r.Cells[c].Span == 1) ?? table.Rows[0]).Cells[c].Width)
                .ToList();
            var result = new W.Table(
                new W.TableProperties(
                    new W.TableWidth { Type = W.TableWidthUnitValues.Dxa, Width = Twips(widths.Sum()) },
                    new W.TableBorders(
                        Border(new W.TopBorder()), Border(new W.LeftBorder()), Border(new W.BottomBorder()),
                        Border(new W.RightBorder()), Border(new W.InsideHorizontalBorder()), Border(new W.InsideVerticalBorder())),
                    new W.TableLayout { Type = W.TableLayoutValues.Fixed }),
                new W.TableGrid(widths.Select(w => new W.GridColumn { Width = Twips(w) })));
            foreach (var row in table.Rows)
            {
                var tableRow = new W.TableRow();
                if (row.LeastHeight > 0)
                {
                    tableRow.Append(new W.TableRowProperties(
                        new W.TableRowHeight { Val = (uint)Math.Round(row.LeastHeight * 20), HeightType = W.HeightRuleValues.AtLeast }));
                }
                for (var c = 0; c < row.Cells.Count; c++)
                {
                    var cell = row.Cells[c];
                    if (cell.Span == 0)
                    {
                        continue;
                    }
                    var properties = new W.TableCellProperties(new W.TableCellWidth
                    {
                        Type = W.TableWidthUnitValues.Dxa,
                        Width = Twips(row.Cells.Skip(c).Take(cell.Span).Sum(x => x.Width))
                    });
                    if (cell.Span > 1)
                    {
                        properties.Append(new W.GridSpan { Val = cell.Span });
                    }
                    if (cell.CellFormat.Back.HasValue)
                    {
                        properties.Append(new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = cell.CellFormat.Back.Value.ToHex() });
                    }
                    if (cell.CellFormat.Vertical == VerticalAlignment.Middle)
                    {
                        properties.Append(new W.TableCellVerticalAlignment { Val = W.TableVerticalAlignmentValues.Center });
                    }
                    var tableCell = new W.TableCell(properties);
                    tableCell.Append(Build(cell));
                    // A cell must end with a paragraph.
                    if (!(tableCell.LastChild is W.Paragraph))
                    {
                        tableCell.Append(new W.Paragraph());
                    }
                    tableRow.Append(tableCell);
                }
                result.Append(tableRow);
            }
            return result;
        }

        /// <summary>A thin single black line.</summary>
        private static T Border<T>(T border) where T : W.BorderType
        {
            border.Val = W.BorderValues.Single;
            border.Size = 4;
            border.Color = "000000";
            return border;
        }

        private static W.SectionProperties Build(WPageSetup setup)
        {
            // Header and footer distances are always written as 720 twips (36 points) here,
            // whereas Syncfusion's WPageSetup takes them from its HeaderDistance and
            // FooterDistance properties.
            return new W.SectionProperties(
                new W.PageSize
                {
                    Width = (uint)Math.Round(setup.PageSize.Width * 20),
                    Height = (uint)Math.Round(setup.PageSize.Height * 20),
                    Orient = setup.Orientation == PageOrientation.Landscape ? W.PageOrientationValues.Landscape : W.PageOrientationValues.Portrait
                },
                new W.PageMargin
                {
                    Top = (int)Math.Round(setup.Margins.Top * 20),
                    Bottom = (int)Math.Round(setup.Margins.Bottom * 20),
                    Left = (uint)Math.Round(setup.Margins.Left * 20),
                    Right = (uint)Math.Round(setup.Margins.Right * 20),
                    Header = 720,
                    Footer = 720,
                    Gutter = 0
                });
        }

        /// <summary>Adds the styles to the styles part, replacing styles of the same id.</summary>
        private static void WriteStyles(MainDocumentPart main, List<WParagraphStyle> styles)
        {
            if (styles.Count == 0)
            {
                return;
            }
            var part = main.StyleDefinitionsPart ?? main.AddNewPart<StyleDefinitionsPart>();
            part.Styles ??= new W.Styles();
            foreach (var style in styles)
            {
                var id = new string(style.Name.Where(char.IsLetterOrDigit).ToArray());
                foreach (var old in part.Styles.Elements<W.Style>().Where(s => s.StyleId == id).ToList())
                {
                    old.Remove();
                }
                part.Styles.Append(new W.Style(
                    new W.StyleName { Val = style.Name },
                    new W.StyleParagraphProperties(Properties(style.ParagraphFormat)),
                    new W.StyleRunProperties(Properties(style.CharacterFormat)))
                {
                    Type = W.StyleValues.Paragraph,
                    StyleId = id,
                    CustomStyle = true
                });
            }
            part.Styles.Save();
        }
    }
}
