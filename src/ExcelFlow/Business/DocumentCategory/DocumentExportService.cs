/*
 * Builds Excel reports as in-memory streams by filling copies of .xlsx templates kept in the
 * ExportFile folder under the application base directory. Each public method fetches rows: the
 * first report reads them from the stock inventory line repository, and the rest read them from
 * the library statistic service. It then copies its template to a path made unique by a new Guid
 * and opens the copy through ExcelFileHandler. A private builder writes one row per item, starting
 * at row 2 of the first worksheet, and the method returns the saved stream. The copy is disposed
 * and deleted in finally, and a failure inside the try reaches the caller as ArgumentException.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBDanhMucSo;
using GALREVAN.SLibrary.ExtendBusiness.Models.DKCBTheoKho;
using GALREVAN.SWarehouse.Business.Stock.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Entities;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public class DocumentExportService : IDocumentExportService
    {
        private readonly IStockInventoryLineRepository _stockInventoryLineRepository;
        private readonly ILibraryStatisticService _libraryStatisticService;
        /// <summary>
        /// Holds both the templates and the temporary copies, so each method's named template must
        /// exist here at run time. If it is missing, File.Copy throws FileNotFoundException, which
        /// the catch rewraps as ArgumentException.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public DocumentExportService(
           IStockInventoryLineRepository stockInventoryLineRepository,
           ILibraryStatisticService libraryStatisticService
          )
        {
            _stockInventoryLineRepository = stockInventoryLineRepository;
            _libraryStatisticService = libraryStatisticService;
        }

        /// <summary>
        /// Exports stock inventory lines that match the query, and is the only export here that
        /// returns the bare template when there is nothing to write.
        /// </summary>
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, StockInventoryLineQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentExport.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentExport.xlsx");
        

            // Overwrites the caller's paging so one request fetches the first page of up to 999
            // lines, and lines beyond that are not exported. Because queryModel is the caller's
            // object, the caller sees these values changed after the call.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;

            // This call sits outside the try, so its exceptions reach the caller unwrapped.
            var documents = await _stockInventoryLineRepository.GetFilterAsync(applicationId, queryModel);
            // A null result or an empty Content skips the copy and the builder, and returns the
            // template as ExcelHelper.GetFileTemplate gives it.
            if (documents == null || !documents.Content.Any())
            {
                return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateDocumentExport.xlsx");
            }

            ExcelFileHandler? handler = null;
            try
            {
                // Edits go to a copy so the stored template is never changed. The copy path carries
                // a new Guid, so each call has its own.
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);



                // Only the Content items of the fetched page are written.
                BuildWorkSheet(handler, workSheet, documents.Content.ToList());
                // SaveMemoryStream runs inside the try and before finally disposes the handler, so
                // the stream is taken while the workbook is still open. Task.FromResult wraps a
                // value that is already computed, so the await adds no waiting.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Every exception from the copy, open, build or save steps is rethrown as
                // ArgumentException with the same message and the original as InnerException.
                // Callers therefore can't tell failure kinds apart by exception type.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before the copy is deleted, releasing the file it
                // opened. If File.Copy failed, handler is still null, and File.Delete does not
                // throw for a copy that was never created.
                handler?.Dispose();
                File.Delete(virtualFile);
            }
        }
        
        
        /// <summary>
        /// Writes one row per line in columns A to F, all centered with one shared style. Item i
        /// goes to row i + 2, so item 0 lands on row 2, and the template's rows above that are left
        /// as they are.
        /// </summary>
        private void BuildWorkSheet(ExcelFileHandler handler, IWorksheet workSheet, List<StockInventoryLine> stockInventory)
        {
            var style = handler.CreateStyleTableRowCenter();
            for (int i = 0;i< stockInventory.Count;i++)
            {
                // The voucher date here and the archive type in E come from the line's metadata,
                // looked up by field name through ExcelHepler.
                workSheet.Range[$"A{i + 2}"].Text = ExcelHepler.GetFieldValue(stockInventory[i].MetadataContentObjs,"VoucherDate");
                workSheet.Range[$"A{i + 2}"].CellStyle = style;
                
                workSheet.Range[$"B{i + 2}"].Text = stockInventory[i].ObjectCode;
                workSheet.Range[$"B{i + 2}"].CellStyle = style;
                
                workSheet.Range[$"C{i + 2}"].Text = stockInventory[i].ObjectCode;
                workSheet.Range[$"C{i + 2}"].CellStyle = style;
                
                workSheet.Range[$"D{i + 2}"].Text = stockInventory[i].ObjectName;
                workSheet.Range[$"D{i + 2}"].CellStyle = style;
                
                workSheet.Range[$"E{i + 2}"].Text = ExcelHepler.GetFieldValueTexts(stockInventory[i].MetadataContentObjs, "ArchiveTypeId");
                workSheet.Range[$"E{i + 2}"].CellStyle = style;
                
                // Convert.ToUInt32 accepts only values from 0 to UInt32.MaxValue. A negative
                // quantity throws OverflowException, which GetFileExcel rewraps as
                // ArgumentException.
                workSheet.Range[$"F{i + 2}"].Text = Convert.ToUInt32(stockInventory[i].ProductQuantity).ToString();
                workSheet.Range[$"F{i + 2}"].CellStyle = style;
            }
            // Row heights are refitted over the whole used range, template rows included, after
            // all text is written.
            workSheet.UsedRange.AutofitRows();
        }

        

        /// <summary>
        /// Has no early return, so an empty list gives the template copy with no rows added.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelDeliveredExport(Guid applicationId, ThongKeSoGiaoNhanHoSoTaiLieuQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentDelivered.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentDelivered.xlsx");

            var documents = await _libraryStatisticService.GetListThongKeSoGiaoNhanHoSoTaiLieu(applicationId, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                // A null list from the service makes ToList throw inside the try, so that failure
                // also reaches the caller as ArgumentException.
                BuildWorkSheetDeliveredExport(handler, workSheet, documents.ToList());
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
        /// Writes the borrow date in A and the quantity in B, one row per item from row 2.
        /// </summary>
        private void BuildWorkSheetDeliveredExport(ExcelFileHandler handler, IWorksheet workSheet, List<ThongKeSoGiaoNhanHoSoTaiLieuResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < response.Count; i++)
            {
                // The date is turned into text and parsed back with DateTime.TryParse under the
                // current culture, and text that doesn't parse leaves A empty instead of throwing.
                // A parsed value is written day first with a two-digit day and month, so day 5 of
                // month 3 starts as 05/03, followed by the four-digit year.
                if (DateTime.TryParse(response[i].BorrowDate.ToString(), out DateTime date))
                {
                    workSheet.Range[$"A{i + 2}"].Text = date.ToString("dd/MM/yyyy");
                    workSheet.Range[$"A{i + 2}"].CellStyle = leftStyle;
                } else
                {
                    workSheet.Range[$"A{i + 2}"].Text = "";
                }
                
                // This runs after either branch, so A carries the centered style whether or not a
                // date was written.
                workSheet.Range[$"A{i + 2}"].CellStyle = centerStyle;

                workSheet.Range[$"B{i + 2}"].Text = response[i].Quantity.ToString();
                workSheet.Range[$"B{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Runs the same copy, fill, save and cleanup steps as the other exports, over the list
        /// from GetListThongKeTongSoDKCBDangChoMuon.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelReaderBorrow(Guid applicationId, ThongKeTongSoDKCBDangChoMuonQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentReaderBorrow.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentReaderBorrow.xlsx");

            var documents = await _libraryStatisticService.GetListThongKeTongSoDKCBDangChoMuon(applicationId, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheetReaderBorrow(handler, workSheet, documents.ToList());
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
        /// Puts item names left-aligned in A and quantities centered in B, one row per item from
        /// row 2.
        /// </summary>
        private void BuildWorkSheetReaderBorrow(ExcelFileHandler handler, IWorksheet workSheet, List<ThongKeTongSoDKCBDangChoMuonResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].ItemName.ToString();
                workSheet.Range[$"A{i + 2}"].CellStyle = leftStyle;
                
                workSheet.Range[$"B{i + 2}"].Text = response[i].Quantity.ToString();
                workSheet.Range[$"B{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }

        public async Task<MemoryStream> GetFileExcelReaderTypedocs(Guid applicationId, DKCBDanhMucSoQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentReaderTypedocs.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentReaderTypedocs.xlsx");
        
            var documents = await _libraryStatisticService.GetListThongKeDBCKDanhMucSo(applicationId, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheetReaderTypedocs(handler, workSheet, documents.ToList());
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
        /// A null LoaiTaiLieu or SoLuongTaiLieu gives an empty cell, and other values are
        /// upper-cased, which leaves digits unchanged.
        /// </summary>
        private void BuildWorkSheetReaderTypedocs(ExcelFileHandler handler, IWorksheet workSheet, List<DKCBDanhMucSoResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].LoaiTaiLieu != null ? response[i].LoaiTaiLieu.ToString().ToUpper() : string.Empty;
                workSheet.Range[$"A{i + 2}"].CellStyle = leftStyle;
                
                workSheet.Range[$"B{i + 2}"].Text = response[i].SoLuongTaiLieu != null ? response[i].SoLuongTaiLieu.ToString().ToUpper() : string.Empty;
                workSheet.Range[$"B{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }

        public async Task<MemoryStream> GetFileExcelReaderWarehouse(Guid applicationId, DKCBTheoKhoQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentReaderWarehouse.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentReaderWarehouse.xlsx");

            var documents = await _libraryStatisticService.GetListThongKeDBCKTheoKho(applicationId, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheetReaderWarehouse(handler, workSheet, documents.ToList());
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
        /// Puts KhoTaiLieu left-aligned in A and SoLuongTaiLieu centered in B, one row per item
        /// from row 2.
        /// </summary>
        private void BuildWorkSheetReaderWarehouse(ExcelFileHandler handler, IWorksheet workSheet, List<DKCBTheoKhoResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].KhoTaiLieu.ToString();
                workSheet.Range[$"A{i + 2}"].CellStyle = leftStyle;
                
                workSheet.Range[$"B{i + 2}"].Text = response[i].SoLuongTaiLieu.ToString();
                workSheet.Range[$"B{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Takes no query model, so the whole list returned by
        /// GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat is written.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelMostCirculated(Guid applicationId)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentMostCirculated.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentMostCirculated.xlsx");

            var documents = await _libraryStatisticService.GetListBaoCaoDanhSachTaiLieuLuuThongNhieuNhat(applicationId);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheetMostCirculated(handler, workSheet, documents.ToList());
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
        /// Writes five columns. Identifier, archive type and quantity are centered; name and author
        /// are left-aligned. Each null field becomes an empty cell.
        /// </summary>
        private void BuildWorkSheetMostCirculated(ExcelFileHandler handler, IWorksheet workSheet, List<BaoCaoDanhSachTaiLieuLuuThongNhieuNhatResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].ItemId != null ? response[i].ItemId.ToString() : string.Empty;
                workSheet.Range[$"A{i + 2}"].CellStyle = centerStyle;

                workSheet.Range[$"B{i + 2}"].Text = response[i].ItemName != null ? response[i].ItemName.ToString() : string.Empty;
                workSheet.Range[$"B{i + 2}"].CellStyle = leftStyle;

                workSheet.Range[$"C{i + 2}"].Text = response[i].ArchiveTypeName != null ? response[i].ArchiveTypeName.ToString() : string.Empty;
                workSheet.Range[$"C{i + 2}"].CellStyle = centerStyle;

                workSheet.Range[$"D{i + 2}"].Text = response[i].AuthorName != null ? response[i].AuthorName.ToString() : string.Empty;
                workSheet.Range[$"D{i + 2}"].CellStyle = leftStyle;

                workSheet.Range[$"E{i + 2}"].Text = response[i].Quantity != null ? response[i].Quantity.ToString() : string.Empty;
                workSheet.Range[$"E{i + 2}"].CellStyle = centerStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Only the Content of the service result is written. queryModel is passed as given, with
        /// no paging set here as GetFileExcel does.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelNotCirculated(Guid applicationId, ThongKeTaiLieuKhongLuuThongQueryModel queryModel)
        {
            string templateFile = Path.Combine(_folderPath, "TemplateDocumentNotCirculated.xlsx");
            string virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateDocumentNotCirculated.xlsx");

            var documents = await _libraryStatisticService.GetListThongKeTaiLieuKhongLuuThong(applicationId, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                var workSheet = handler.GetWorksheet(0);

                BuildWorkSheetNotCirculated(handler, workSheet, documents.Content.ToList());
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
        /// Writes code and type centered in A and B and the name left-aligned in C, and each null
        /// becomes an empty cell.
        /// </summary>
        private void BuildWorkSheetNotCirculated(ExcelFileHandler handler, IWorksheet workSheet, List<ThongKeTaiLieuKhongLuuThongResponseModel> response)
        {
            var leftStyle = handler.CreateStyleTableRowLeft();
            var centerStyle = handler.CreateStyleTableRowCenter();
            for (int i = 0; i < response.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = response[i].MaTaiLieu != null ? response[i].MaTaiLieu.ToString() : string.Empty;
                workSheet.Range[$"A{i + 2}"].CellStyle = centerStyle;
                
                workSheet.Range[$"B{i + 2}"].Text = response[i].LoaiTaiLieu != null ? response[i].LoaiTaiLieu.ToString() : string.Empty;
                workSheet.Range[$"B{i + 2}"].CellStyle = centerStyle;

                workSheet.Range[$"C{i + 2}"].Text = response[i].TenTaiLieu != null ? response[i].TenTaiLieu.ToString() : string.Empty;
                workSheet.Range[$"C{i + 2}"].CellStyle = leftStyle;
            }
            workSheet.UsedRange.AutofitRows();
        }
    }
}
