/*
 * Builds downloadable borrowing reports from order line items: an Excel list with money totals, a
 * Word table, and an Excel statistic grouped by store and borrow date. Each public export asks the
 * injected repository for one page of line items, copying the caller's filters into a new query
 * model. If nothing comes back, it returns the unfilled template. Otherwise it copies the template
 * to a file with a unique name, opens the copy through a handler, fills it with one of the builder
 * methods, and saves it to a memory stream. It then disposes the handler and deletes the copy in a
 * finally block, so the template file itself is never written to.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.Identity.Entities;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.Models;
using GALREVAN.SLibrary.Models.Const;
using Syncfusion.DocIO.DLS;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Color = Syncfusion.Drawing.Color;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate
{
    /// <summary>
    /// Turns line items from the order repository into spreadsheet and document exports; it keeps
    /// no state besides the repository.
    /// </summary>
    public class BorrowExcelService : IBorrowExcelService
    {
        /// <summary>
        /// Line item source shared by all three exports. Each export makes one GetAllAsync call per
        /// request.
        /// </summary>
        private readonly IOrderLineItemRepository _orderLineItemRepository;

        public BorrowExcelService(IOrderLineItemRepository orderLineItemRepository)
        {
            _orderLineItemRepository = orderLineItemRepository;
        }

        /// <summary>
        /// Returns the borrowing list as an Excel stream built on TemplateBorrowExcel.xlsx. Only
        /// the page named by queryModel.CurrentPage is fetched, sorted by item id.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, string rootPath, string fileName, OrderLineItemQueryModel queryModel)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateBorrowExcel.xlsx");
            // The GUID in the name makes the working copy unique per call, so concurrent exports
            // never open or delete each other's file.
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowExcel.xlsx");
            // This writes into the caller's query model, not just the copy sent to the repository,
            // so the caller sees PageSize set to 500 afterwards. Each export therefore holds at
            // most 500 rows.
            queryModel.PageSize = 500;
            var result = await this._orderLineItemRepository.GetAllAsync(applicationId, new OrderLineItemQueryModel()
            {
                CurrentPage = queryModel.CurrentPage,
                PageSize = queryModel.PageSize,
                MetaDataQueries = queryModel.MetaDataQueries,
                ListTextSearch = queryModel.ListTextSearch,
                OrderStatusObj = queryModel.OrderStatusObj,
                Sort = "+itemId",
                OrigLineItemId = queryModel.OrigLineItemId,
                ListOrderStatusObj = queryModel.ListOrderStatusObj,
                ListItemId = queryModel.ListItemId,
            }) ;

            // With no items, the template is returned as it stands rather than building an empty
            // sheet.
            if (result == null || !result.Content.Any())
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateBorrowExcel.xlsx");
            }
            ExcelFileHandler handler = null;
            try
            {
                // Copy Template file
                File.Copy(templateFile, virtualFile);
                // The handler opens the copy, not the template, so everything written below
                // changes only the temporary file.
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0); // lấy trang đầu tiên
                // Build Create Worksheet
                BuildWorkSheet(handler, workSheet, result.Content.ToList());
                // Save file excel
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure while copying, building or saving reaches the caller as an
                // ArgumentException carrying the original message, with the original exception
                // kept as its inner exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // Disposal comes before the delete so the handler has released the copy before
                // File.Delete runs. The delete runs whether the build succeeded or threw.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        /// <summary>
        /// Returns the borrowing list as a Word stream. The template and working copy live under
        /// the ExportFile folder of the application base directory, not
        /// ExcelFlowConstants.FolderPath. The page size forced onto the caller's model is 999.
        /// </summary>
        public async Task<MemoryStream> GetFileWord(Guid applicationId, string rootPath, string fileName, OrderLineItemQueryModel queryModel)
        {
            var templateFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateBorrowWord.docx");
            var virtualFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"virtual_{Guid.NewGuid()}_TemplateBorrowWord.docx");
            queryModel.PageSize = 999;
            var result = await this._orderLineItemRepository.GetAllAsync(applicationId, new OrderLineItemQueryModel()
            {
                CurrentPage = queryModel.CurrentPage,
                PageSize = queryModel.PageSize,
                MetaDataQueries = queryModel.MetaDataQueries,
                ListTextSearch = queryModel.ListTextSearch,
                OrderStatusObj = queryModel.OrderStatusObj,
                Sort = "+itemId",
                OrigLineItemId = queryModel.OrigLineItemId,
                ListOrderStatusObj = queryModel.ListOrderStatusObj,
                ListItemId = queryModel.ListItemId,
            });

            // Here only a null Content falls back to the template. An empty list goes on to build
            // a table that has just its title and header rows.
            if (result.Content == null)
            {
                return await ExcelHepler.GetFileTemplate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateBorrowWord.docx");
            }
            WordFileHandler handler = null;
            try
            {
                // Copy Template file
                File.Copy(templateFile, virtualFile, true);
                handler = new WordFileHandler(virtualFile, FileMode.Open);
                // Build document
                await BuildWordOrder(handler, result.Content.ToList());
                // Save file word
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        /// <summary>
        /// Rebuilds the document body as one seven-column table. Row 0 is a merged title, row 1
        /// holds the headers, and each line item gets one row from row 2 on.
        /// </summary>
        public virtual async Task BuildWordOrder(WordFileHandler handler, List<BaseOrderLineItemEntity> lineItems)
        {
            handler.DefaultConfigureWord();
            WordDocument document = handler.GetDocument();
            // Removing the template's first section and adding a new one discards whatever body
            // that section held, so the table starts on a blank section.
            document.Sections.RemoveAt(0);
            IWSection wSection = document.AddSection() as WSection;
            IWParagraphStyle defaultStyle = document.AddParagraphStyle("Default") as WParagraphStyle;
            defaultStyle.CharacterFormat.FontName = "TimesNewRoman";
            defaultStyle.CharacterFormat.FontSize = 14f;
            defaultStyle.ParagraphFormat.BeforeSpacing = 0;
            defaultStyle.ParagraphFormat.AfterSpacing = 8;
            defaultStyle.ParagraphFormat.LineSpacing = 13.8f;
            IWTable table = wSection.AddTable();

            // Two rows are reserved above the data. With 3 line items the table gets 5 rows:
            // title, headers, and rows 2 to 4.
            table.ResetCells(lineItems.Count + 2, 7);
            // Merges columns 0 to 6 of row 0, so the title spans the full table width.
            table.ApplyHorizontalMerge(0, 0, 6);
            IWParagraph p = table[0, 0].AddParagraph();
            p.AppendText("Danh sách bộ sưu tập").CharacterFormat.FontSize = 14f;
            table[0, 0].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
            p.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
            table[1, 0].AddParagraph().AppendText("Số ĐKCB").CharacterFormat.FontSize = 14f;
            table[1, 1].AddParagraph().AppendText("Nhan đề").CharacterFormat.FontSize = 14f;
            table[1, 2].AddParagraph().AppendText("Năm xuất bản").CharacterFormat.FontSize = 14f;
            table[1, 3].AddParagraph().AppendText("Nhà xuát bản").CharacterFormat.FontSize = 14f;
            table[1, 4].AddParagraph().AppendText("KH phân loại").CharacterFormat.FontSize = 14f;
            table[1, 5].AddParagraph().AppendText("Kiểu tài liệu").CharacterFormat.FontSize = 14f;
            table[1, 6].AddParagraph().AppendText("Trạng thái").CharacterFormat.FontSize = 14f;
            table.Rows[1].Height = 20;
            // Styles the seven header cells. Each cell already has the paragraph added above, so
            // Paragraphs[0] exists.
            for (int i = 0; i < 7; i++)
            {
                table[1, i].CellFormat.BackColor = Color.DarkBlue;
                table[1, i].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                table[1, i].Paragraphs[0].ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
            }
            // Data rows start under the title and header rows, and count moves down one row per
            // item.
            int count = 2;
            foreach (var item in lineItems)
            {
                table[count, 0].AddParagraph().AppendText(item.ItemId);
                table[count, 1].AddParagraph().AppendText(item.ItemName);
                table[count, 2].AddParagraph().AppendText(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "260c"));
                table[count, 3].AddParagraph().AppendText(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "260b"));
                // The classification cell joins fields 082a and 082b with a slash. If both are
                // empty, the cell shows just "/".
                table[count, 4].AddParagraph().AppendText(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "082a") + "/" + ExcelHepler.GetFieldValue(item.MetadataContentObjs, "082b"));
                table[count, 5].AddParagraph().AppendText(ExcelHepler.GetFieldValueTexts(item.MetadataContentObjs, "952y"));
                // Only the exact text "true" in field 9520 marks an item as available. Any other
                // value, including an empty one, shows the not-available text.
                table[count, 6].AddParagraph().AppendText(ExcelHepler.GetFieldValue(item.MetadataContentObjs, "9520") == "true" ? "Tài liệu sẵn sàng cho mượn" : "Tài liệu không sẵn sàng cho mượn");
                count++;
            }
        }

        /// <summary>
        /// Returns the statistic sheet built on TemplateBorrowExcel2.xlsx. Unlike the other
        /// exports, it always asks for page 1 with up to 9999 items, uses the caller's sort, and
        /// leaves the caller's model untouched.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelStatistic(Guid applicationId, string rootPath, string fileName, OrderLineItemQueryModel queryModel)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateBorrowExcel2.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowExcel2.xlsx");
            var result = await this._orderLineItemRepository.GetAllAsync(applicationId, new OrderLineItemQueryModel()
            {
                CurrentPage = 1,
                PageSize = 9999,
                MetaDataQueries = queryModel.MetaDataQueries,
                ListTextSearch = queryModel.ListTextSearch,
                OrderStatusObj = queryModel.OrderStatusObj,
                Sort = queryModel.Sort,
                OrigLineItemId = queryModel.OrigLineItemId,
                ListOrderStatusObj = queryModel.ListOrderStatusObj,
                ListItemId = queryModel.ListItemId,
            });

            // With no data this returns the statistic template, TemplateBorrowExcel2.
            if (result == null || !result.Content.Any())
            {
                return await ExcelHepler.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateBorrowExcel2.xlsx");
            }
            ExcelFileHandler handler = null;
            try
            {
                // Copy Template file
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0); // lấy trang đầu tiên
                // Build Create Worksheet
                BuildWorkSheet2(handler, workSheet, result.Content.ToList());
                // Save file excel
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Fills the borrowing list from row 6 down, one row per item in columns A to H. It then
        /// writes a totals block: the money sum, title and copy counts, the sum in Vietnamese
        /// words, a place line, and the receiver and giver labels.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<BaseOrderLineItemEntity> lineItems)
        {
            var normalCenterStyle = handler.CreateStyleTableRowCenter();
            var normalLeftStyle = handler.CreateStyleTableRowLeft();
            // Data rows sit at rowIndex + i + 2, so item 0 lands on row 6. The rows above belong
            // to the template's heading.
            int rowIndex = 4;
            decimal totalValue = 0;
            for (int i = 0; i < lineItems.Count; i++)
            {
                // Center style is set on B to H first. Cells E and H then keep or get their own
                // style below.
                for (int j = 2; j <= 8; j++)
                {
                    workSheet.Range[rowIndex + i + 2, j].CellStyle = normalCenterStyle;
                }
                // NgayMuon must match this exact format or ParseExact throws, which stops the
                // whole export. The 'Z' is quoted as a literal, so no time zone conversion happens
                // and the stored calendar day is shown.
                var ngayMuon = DateTime.ParseExact(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "NgayMuon"), "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                string formattedNgayMuon = ngayMuon.ToString("dd'/'MM'/'yyyy");
                var customTermEndDate = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "customTermEndDate");
                // STT
                workSheet.Range[$"A{rowIndex + i + 2}"].Text = $"{i + 1}".ToUpper();
                workSheet.Range[$"A{rowIndex + i + 2}"].CellStyle = normalCenterStyle;
                // Mã tài liệu
                workSheet.Range[$"B{rowIndex + i + 2}"].Text = lineItems[i].ItemId;
                workSheet.Range[$"B{rowIndex + i + 2}"].CellStyle = normalCenterStyle;
                // Ngày mượn
                workSheet.Range[$"C{rowIndex + i + 2}"].Text = formattedNgayMuon;
                workSheet.Range[$"C{rowIndex + i + 2}"].CellStyle = normalCenterStyle;
                // Ngày phải trả
                if (DateTime.TryParseExact(customTermEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date1))
                {
                    workSheet.Range[$"D{rowIndex + i + 2}"].Text = date1.ToString("dd'/'MM'/'yyyy");
                }
                else if (DateTime.TryParseExact(customTermEndDate, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date2))
                {
                    workSheet.Range[$"D{rowIndex + i + 2}"].Text = date2.ToString("dd'/'MM'/'yyyy");
                }
                else
                {
                    workSheet.Range[$"D{rowIndex + i + 2}"].Text = "Invalid Date";
                }
                workSheet.Range[$"D{rowIndex + i + 2}"].CellStyle = normalCenterStyle;
                // Nhan đề
                workSheet.Range[$"E{rowIndex + i + 2}"].Text = lineItems[i].ItemName;
                workSheet.Range[$"E{rowIndex + i + 2}"].CellStyle = normalLeftStyle;
                // KHPhanLoai
                var valueKHPhanLoai = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "082a");
                // Field 082a is preferred, with KHPhanLoai as the fallback. Either is reduced to
                // its first three digits, and "0" is shown when the chosen field is empty.
                var cleanValueKHPhanLoai = string.IsNullOrEmpty(valueKHPhanLoai) ? ExtractNumbers(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "KHPhanLoai")) : ExtractNumbers(valueKHPhanLoai);
                workSheet.Range[$"F{rowIndex + i + 2}"].Text = cleanValueKHPhanLoai;
                workSheet.Range[$"F{rowIndex + i + 2}"].CellStyle = normalCenterStyle;
                // GiaTien
                var giaTien = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "020c");
                // An empty price shows "0đ". Otherwise FormatCurrency keeps only the digits and
                // regroups them.
                var formattedAmount = string.IsNullOrEmpty(giaTien) ? "0đ" : FormatCurrency(giaTien);
                workSheet.Range[$"G{rowIndex + i + 2}"].Text = formattedAmount;
                workSheet.Range[$"G{rowIndex + i + 2}"].CellStyle = normalCenterStyle;
                // The total is summed from the displayed text, so it matches what each row shows.
                // Text that does not parse back as a number, such as a price with no digits that
                // FormatCurrency returned unchanged, adds zero.
                totalValue += decimal.TryParse(formattedAmount.Replace("đ", "").Trim(), out decimal d) ? d : decimal.Zero;
                // Tình trạng
                workSheet.Range[$"H{rowIndex + i + 2}"].Text = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "952z");

                // Every fifth data row (items 5, 10, 15, and so on) is bolded across columns A to
                // H.
                if ((i + 1) % 5 == 0)
                {
                    for (int j = 1; j <= 8; j++)
                    {
                        workSheet.Range[rowIndex + i + 2, j].CellStyle.Font.Bold = true;
                    }
                }
            }
            // Grouping uses the current culture. For example, a sum of 1250000 under a
            // comma-grouping culture becomes "1,250,000đ".
            var totalAmount = string.Format("{0:#,##0}", totalValue) + "đ";
            // Cộng: 
            var rowSum = rowIndex + lineItems.Count;
            workSheet.Range[$"A{rowSum + 2}:F{rowSum + 2}"].Merge();
            workSheet.Range[$"A{rowSum + 2}:F{rowSum + 2}"].Text = "Cộng:";
            workSheet.Range[$"A{rowSum + 2}:F{rowSum + 2}"].CellStyle = normalCenterStyle;
            workSheet.Range[$"A{rowSum + 2}:F{rowSum + 2}"].CellStyle.Font.Bold = true;
            workSheet.Range[$"G{rowSum + 2}"].Text = totalAmount;
            workSheet.Range[$"G{rowSum + 2}:H{rowSum + 2}"].CellStyle = normalCenterStyle;
            workSheet.Range[$"G{rowSum + 2}:H{rowSum + 2}"].CellStyle.Font.Bold = true;
            // Tổng số tên sách: 
            workSheet.Range[$"A{rowSum + 3}:F{rowSum + 3}"].Merge();
            // The title count and the copy count are both the number of line items, so these two
            // rows always show the same figure.
            workSheet.Range[$"A{rowSum + 3}:F{rowSum + 3}"].Text = $"Tổng số tên sách: {lineItems.Count} tên sách";
            // Tổng số bản sách: 
            workSheet.Range[$"A{rowSum + 4}:F{rowSum + 4}"].Merge();
            workSheet.Range[$"A{rowSum + 4}:F{rowSum + 4}"].Text = $"Tổng số bản sách: {lineItems.Count} bản sách";
            // Trị giá:
            workSheet.Range[$"A{rowSum + 5}:F{rowSum + 5}"].Merge();
            workSheet.Range[$"A{rowSum + 5}:F{rowSum + 5}"].Text = $"Trị giá: " + totalAmount;
            // The total, stripped of the culture's group separators, must fit in an int. A total
            // above int.MaxValue makes Convert.ToInt32 throw and aborts the export.
            var amountInWords = NumberToVietnameseWord(Convert.ToInt32(totalAmount.Replace("đ", "").Replace(NumberFormatInfo.CurrentInfo.NumberGroupSeparator, "").Trim()));
            workSheet.Range[$"A{rowSum + 6}:F{rowSum + 6}"].Merge();
            workSheet.Range[$"A{rowSum + 6}:F{rowSum + 6}"].Text = $"(Trị giá: " + amountInWords + " đồng)";
            workSheet.Range[$"A{rowSum + 6}:F{rowSum + 6}"].CellStyle.Font.Italic = true;
            // Địa điểm, ngày tháng
            workSheet.Range[$"D{rowSum + 7}:F{rowSum + 7}"].Merge();
            // The place line spans D to F, the same columns as the giver label two cells below it.
            workSheet.Range[$"D{rowSum + 7}:F{rowSum + 7}"].Text = $"        Lạng Sơn, ngày       tháng      năm 2023";
            workSheet.Range[$"D{rowSum + 7}:F{rowSum + 7}"].CellStyle.Font.Italic = true;
            // Bên nhận 
            var receiverRange = workSheet.Range[$"B{rowSum + 8}:C{rowSum + 8}"];
            receiverRange.Merge();
            receiverRange.Text = $"Bên nhận";
            receiverRange.CellStyle.Font.Bold = true;
            receiverRange.CellStyle.Font.Italic = true;
            // Bên giao 
            var giverRange = workSheet.Range[$"D{rowSum + 8}:F{rowSum + 8}"];
            giverRange.Merge();
            giverRange.Text = $"Bên giao";
            giverRange.CellStyle.Font.Bold = true;
            giverRange.CellStyle.Font.Italic = true;

            // Autofit
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Writes one row from row 2 down per group of borrowing. Column B holds the store, C the
        /// borrow date, D the number of distinct slips and E the number of line items. A blue bold
        /// totals row follows the groups.
        /// </summary>
        private void BuildWorkSheet2(ExcelFileHandler handler, IWorksheet workSheet, List<BaseOrderLineItemEntity> lineItems)
        {
            var normalCenterStyle = handler.CreateStyleTableRowCenter();
            var normalLeftStyle = handler.CreateStyleTableRowLeft();

            // Dictionary để lưu trữ các mã phiếu theo kho và ngày mượn
            var ngayMuonSachDict = new Dictionary<string, HashSet<string>>();
            // Dictionary để lưu trữ tổng số lượng theo ngày mượn cho tất cả các trường hợp
            var tongSoLuotMuonDict = new Dictionary<string, int>();

            // Xử lý dữ liệu
            for (int i = 0; i < lineItems.Count; i++)
            {
                // Styles B to F on rows 2 onward, one per line item. There are at least as many
                // line items as the group rows written later.
                for (int j = 2; j <= 6; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = normalCenterStyle;
                }
                var khoTaiLieu = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "KhoTaiLieu");
                var maKhoTaiLieu = ExcelHepler.GetFieldValueTexts(lineItems[i].MetadataContentObjs, "952b");

                // As in the list export, a NgayMuon value outside this exact format throws and
                // aborts the statistic.
                var ngayMuon = DateTime.ParseExact(ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "NgayMuon"), "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
                string formattedNgayMuon = ngayMuon.ToString("dd'/'MM'/'yyyy");
                var maPhieu = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "MaPhieu");

                // Kiểm tra xem trường 952b có giá trị hay không
                if (ExcelHepler.GetFieldValueTexts(lineItems[i].MetadataContentObjs, "952b") == "")
                {
                    // Sử dụng khóa kết hợp giữa tên kho và ngày mượn
                    var key = khoTaiLieu + "*" + formattedNgayMuon;

                    // Cập nhật hoặc thêm mới số lượng vào dictionary theo khóa kết hợp
                    if (!ngayMuonSachDict.ContainsKey(key))
                    {
                        ngayMuonSachDict[key] = new HashSet<string>();
                    }
                    ngayMuonSachDict[key].Add(maPhieu); // Thêm mã phiếu vào danh sách

                    if (tongSoLuotMuonDict.ContainsKey(key))
                    {
                        tongSoLuotMuonDict[key]++;
                    }
                    else
                    {
                        tongSoLuotMuonDict[key] = 1;
                    }
                }
                else
                {
                    // Sử dụng khóa kết hợp giữa mã kho tài liệu và ngày mượn
                    var key = maKhoTaiLieu + "*" + formattedNgayMuon;

                    // Cập nhật hoặc thêm mới số lượng vào dictionary theo khóa kết hợp
                    if (!ngayMuonSachDict.ContainsKey(key))
                    {
                        ngayMuonSachDict[key] = new HashSet<string>();
                    }
                    ngayMuonSachDict[key].Add(maPhieu); // Thêm mã phiếu vào danh sách

                    if (tongSoLuotMuonDict.ContainsKey(key))
                    {
                        tongSoLuotMuonDict[key]++;
                    }
                    else
                    {
                        tongSoLuotMuonDict[key] = 1;
                    }
                }
            }
            // Thêm dòng thứ tự
            int stt = 1;
            int totalSlips = 0;
            int writtenRows = 0;
            // Rows come out in the dictionary's enumeration order. The store and date are
            // recovered by splitting the key at the asterisk.
            foreach (var entry in ngayMuonSachDict)
            {
                var keyParts = entry.Key.Split('*');
                var khoTaiLieu = keyParts[0];
                var formattedDate = keyParts[1];
                var soLuotMuon = entry.Value.Count; // Đếm số lượng mã phiếu duy nhất
                totalSlips += soLuotMuon;
                workSheet.Range[$"A{stt + 1}"].Text = $"{stt}".ToUpper();
                workSheet.Range[$"A{stt + 1}"].CellStyle = normalCenterStyle;
                workSheet.Range[$"B{stt + 1}"].Text = khoTaiLieu ?? "";
                workSheet.Range[$"B{stt + 1}"].CellStyle = normalLeftStyle;
                workSheet.Range[$"C{stt + 1}"].Text = formattedDate ?? "";
                workSheet.Range[$"D{stt + 1}"].Text = $"{soLuotMuon}";

                // This runs on the 1st, 6th, 11th and later entries. It bolds columns A to F of
                // row stt.
                if (writtenRows % 5 == 0)
                {
                    workSheet.Range[stt, 1, stt, 6].CellStyle.Font.Bold = true;
                }

                writtenRows++;

                stt++;
            }

            int itemsStt = 1;
            int totalItems = 0;
            // Both dictionaries gain each key in the same step, so they hold the same keys. Column
            // E lines up with the rows written above only because the two enumerate those keys in
            // the same order.
            foreach (var entry in tongSoLuotMuonDict)
            {
                var soLuotMuon = entry.Value;
                totalItems += soLuotMuon;
                workSheet.Range[$"E{itemsStt + 1}"].Text = $"{soLuotMuon}";
                itemsStt++;
            }

            // The totals row sits at stt + 2, which leaves one blank row under the last data row.
            workSheet.Range[$"C{stt + 2}"].Text = "Tổng: ";
            workSheet.Range[$"C{stt + 2}"].CellStyle.Font.Color = Syncfusion.XlsIO.ExcelKnownColors.Blue;
            workSheet.Range[$"C{stt + 2}"].CellStyle.Font.Bold = true;

            // totalSlips sums the distinct slip counts per group. A slip that appears under two
            // different keys is counted once in each.
            workSheet.Range[$"D{stt + 2}"].Text = $"{totalSlips}";
            workSheet.Range[$"D{stt + 2}"].CellStyle.Font.Color = Syncfusion.XlsIO.ExcelKnownColors.Blue;
            workSheet.Range[$"D{stt + 2}"].CellStyle.Font.Bold = true;


            workSheet.Range[$"E{stt + 2}"].Text = $"{totalItems}";
            workSheet.Range[$"E{stt + 2}"].CellStyle.Font.Color = Syncfusion.XlsIO.ExcelKnownColors.Blue;
            workSheet.Range[$"E{stt + 2}"].CellStyle.Font.Bold = true;


        }

        /// <summary>
        /// Keeps the digits of the input in order and returns at most the first three, e.g. "895.9
        /// ABC" gives "895". Null or empty input gives "0", and input with no digits gives an empty
        /// string.
        /// </summary>
        private string ExtractNumbers(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Lọc chuỗi và chỉ giữ lại các số
                string numbersOnly = new string(input.Where(char.IsDigit).ToArray());

                // Kiểm tra độ dài của chuỗi và chỉ giữ lại tối đa 3 số đầu
                if (numbersOnly.Length <= 3)
                {
                    return numbersOnly; // Trả về nguyên chuỗi nếu độ dài là 3 hoặc ít hơn
                }
                return numbersOnly.Substring(0, 3); // Trả về 3 số đầu tiên nếu chuỗi dài hơn 3
            }
            return "0";
        }
        /// <summary>
        /// Drops every non-digit, including any decimal mark, then regroups the result with "#,##0"
        /// in the current culture and appends "đ". For example, "120000" gives "120,000đ" under a
        /// comma-grouping culture. If there are no digits, the input is returned unchanged.
        /// </summary>
        private string FormatCurrency(string value)
        {

            if (decimal.TryParse(new string(value.Where(char.IsDigit).ToArray()), out decimal numericValue))
            {
                return string.Format("{0:#,##0}", numericValue) + "đ";
            }
            return value;
        }
        /// <summary>
        /// Spells a non-negative int in Vietnamese by splitting it into millions, thousands and a
        /// last group below 1000. Millions and thousands are spelled by recursive calls, so values
        /// above 999 million recurse twice. Negative input yields an empty string, because every
        /// group test needs a positive value.
        /// </summary>
        private string NumberToVietnameseWord(int number)
        {
            // Zero is handled only at the top level. The recursive calls below are made only with
            // positive groups.
            if (number == 0)
                return "không";

            string[] units = { "", "một", "hai", "ba", "bốn", "năm", "sáu", "bảy", "tám", "chín" };
            string[] tens = { "", "mười", "hai mươi", "ba mươi", "bốn mươi", "năm mươi", "sáu mươi", "bảy mươi", "tám mươi", "chín mươi" };

            string result = "";

            int millions = number / 1000000;
            int thousands = (number % 1000000) / 1000;
            // For 1250000 this gives millions 1, thousands 250 and hundreds 0, so no words are
            // added for the last group.
            int hundreds = number % 1000;

            if (millions > 0)
            {
                result += NumberToVietnameseWord(millions) + " triệu ";
            }

            if (thousands > 0)
            {
                result += NumberToVietnameseWord(thousands) + " nghìn ";
            }

            if (hundreds > 0)
            {
                if (hundreds >= 100)
                {
                    result += units[hundreds / 100] + " trăm ";
                    hundreds = hundreds % 100;
                }

                // A lone unit after a hundreds digit or a higher group is read after "linh", so
                // 105 becomes "một trăm linh năm".
                if (hundreds > 0 && hundreds < 10 && number >= 100)
                {
                    result += "linh ";
                }

                if (hundreds >= 10)
                {
                    if (hundreds >= 20)
                    {
                        // For 250 within a group, "hai trăm" is written first, leaving 50. That
                        // yields "năm mươi" and leaves 0, so no unit word follows.
                        result += tens[hundreds / 10] + " ";
                        hundreds = hundreds % 10;
                    }
                    else
                    {
                        // For 10 to 19, "mười" is written and 10 is subtracted.
                        result += tens[1] + " ";
                        hundreds -= 10;
                    }
                }

                if (hundreds > 0)
                {
                    // After a tens word 5 reads "lăm", and from twenty on 1 reads "mốt", so 15
                    // becomes "mười lăm" and 21 "hai mươi mốt".
                    result += number % 100 >= 10 && hundreds == 5 ? "lăm" : number % 100 >= 20 && hundreds == 1 ? "mốt" : units[hundreds];
                }
            }

            // Each part appends a trailing space, so the final Trim removes the one left after the
            // last word.
            return result.Trim(); // Đảm bảo xóa khoảng trắng không cần thiết
        }
    }
}
