/*
 * Produces three Excel reports from the library report service: borrowings grouped by reader type,
 * the individual tracking log and the magazine tracking log. Each public GetFileExcelBy… method
 * gathers every matching record through its paged Get… method and opens its own template. It then
 * fills the first worksheet through the MapDataToSheet overload chosen by the record type and
 * returns the saved workbook as a memory stream. The paged methods overwrite PageSize and
 * CurrentPage on the caller's query model, and every failure reaches the caller as an
 * ArgumentException wrapping the original.
 */
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExtendBusiness;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;
using GALREVAN.SWarehouse.Entities;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business.TrackingLog
{
    public class TrackingLogService : ITrackingLogService
    {
        /// <summary>
        /// This is the source of all three report queries and is set once by the constructor.
        /// </summary>
        public ILibraryReportService _libraryReportService;

        public TrackingLogService(ILibraryReportService libraryReportService)
        {
            _libraryReportService = libraryReportService;
        }

        /// <summary>
        /// Records are fetched before the try block. If the query fails, the exception comes from
        /// GetTrackingLogReaderTypes and the finally block does not run.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelByReaderTypes(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateTrackingLogReaderType.xlsx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateTrackingLogReaderType.xlsx");
            // Lấy danh sách sổ mượn theo kiểu bạn đọc
            List<BaoCaoSoMuonTheoKieuBanDocResponseModel> trackingLogReaderTypes = await GetTrackingLogReaderTypes(applicationId, queryModel);
            ExcelFileHandler handler = null;
            try
            {
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                MapDataToSheet(handler, trackingLogReaderTypes);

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

        public async Task<MemoryStream> GetFileExcelByIndividual(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateTrackingLogIndividual.xlsx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateTrackingLogIndividual.xlsx");
            // Lấy danh sách sổ theo dõi cá biệt
            List<SoTheoDoiCaBietETL> trackingLogIndividuals = await GetTrackingLogIndividual(applicationId, queryModel);
            ExcelFileHandler handler = null;
            try
            {
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                // This call resolves to the SoTheoDoiCaBietETL overload, which writes data rows
                // starting at row 3.
                MapDataToSheet(handler, trackingLogIndividuals);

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

        public async Task<MemoryStream> GetFileExcelByMagazine(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel)
        {
            string templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateTrackingLogMagazine.xlsx");
            string virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, "Virtual_TemplateTrackingLogMagazine.xlsx");
            // Lấy danh sách sổ theo dõi báo tạp chí
            List<SoTheoDoiBaoTapChiResponseModel> trackingLogMagazines = await GetTrackingLogMagazine(applicationId, queryModel);
            ExcelFileHandler handler = null;
            try
            {
                handler = new ExcelFileHandler(templateFile, FileMode.Open);
                handler.DefaultConfigureExcel();

                // This call resolves to the magazine overload, which writes data rows starting at
                // row 2.
                MapDataToSheet(handler, trackingLogMagazines);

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

        public async Task<List<SoTheoDoiBaoTapChiResponseModel>> GetTrackingLogMagazine(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel)
        {
            // Pages of 1000 are requested starting from page 1, whatever the caller had set.
            // Afterwards the model keeps the last page number that was read.
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            List<SoTheoDoiBaoTapChiResponseModel> trackingLogMagazines = new List<SoTheoDoiBaoTapChiResponseModel>();
            int totalPages = 1;

            for (int page = 1; page <= totalPages; page++)
            {
                // Any exception on a page, including a null response reaching TotalPages, fails
                // the export.
                try
                {
                    queryModel.CurrentPage = page;
                    var pagination = await _libraryReportService.GetListThongKeSoTheoDoiBaoTapChi(applicationId, queryModel);
                    if (pagination != null)
                    {
                        trackingLogMagazines.AddRange(pagination.Content);
                    }

                    // totalPages is set only from the first response. If it reports 4 pages, pages
                    // 2 to 4 follow and none of them change the count; a first response reporting
                    // 0 pages ends the loop after page 1.
                    if (totalPages == 1)
                    {
                        totalPages = pagination.TotalPages;
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(ex.Message, ex);
                }
            }

            return trackingLogMagazines;
        }

        /// <summary>
        /// Uses the same paging as GetTrackingLogMagazine, here against the individual tracking log
        /// query: 1000 records per page, with the page count taken from the first response.
        /// </summary>
        public async Task<List<SoTheoDoiCaBietETL>> GetTrackingLogIndividual(Guid applicationId, ThongKeSoTheoDoiCaBietQueryModel queryModel)
        {
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            List<SoTheoDoiCaBietETL> trackingLogIndividuals = new List<SoTheoDoiCaBietETL>();
            int totalPages = 1;

            for (int page = 1; page <= totalPages; page++)
            {
                try
                {
                    queryModel.CurrentPage = page;
                    var pagination = await _libraryReportService.GetListSoTheoDoiCaBiet(applicationId, queryModel);
                    if (pagination != null)
                    {
                        trackingLogIndividuals.AddRange(pagination.Content);
                    }

                    if (totalPages == 1)
                    {
                        totalPages = pagination.TotalPages;
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(ex.Message, ex);
                }
            }

            return trackingLogIndividuals;
        }

        /// <summary>
        /// Uses the same paging again, here for borrowings by reader type. The returned list keeps
        /// the order of the pages and of the items within each page.
        /// </summary>
        public async Task<List<BaoCaoSoMuonTheoKieuBanDocResponseModel>> GetTrackingLogReaderTypes(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
        {
            queryModel.PageSize = 1000;
            queryModel.CurrentPage = 1;
            List<BaoCaoSoMuonTheoKieuBanDocResponseModel> trackingLogReaderTypes = new List<BaoCaoSoMuonTheoKieuBanDocResponseModel>();
            int totalPages = 1;

            for (int page = 1; page <= totalPages; page++)
            {
                try
                {
                    queryModel.CurrentPage = page;
                    var pagination = await _libraryReportService.GetListSoMuonTheoKieuBanDoc(applicationId, queryModel);
                    if (pagination != null)
                    {
                        trackingLogReaderTypes.AddRange(pagination.Content);
                    }

                    if (totalPages == 1)
                    {
                        totalPages = pagination.TotalPages;
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException(ex.Message, ex);
                }
            }

            return trackingLogReaderTypes;
        }

        /// <summary>
        /// Each reader takes a block of rows starting at row 2. The reader's fields go in A to E on
        /// the block's first row, and the borrowed items go one per row in F to J. Columns A to E
        /// are merged down the block so the reader appears once beside its items.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<BaoCaoSoMuonTheoKieuBanDocResponseModel> trackingLogReaderTypes)
        {
            IWorksheet workSheet = handler.GetWorksheet(0);
            IStyle styleOfRow = handler.CreateStyleTableRowCenter();

            int index = 0;
            // Các chỉ mục hàng hợp lệ
            for (int i = 0; i < trackingLogReaderTypes.Count; i++)
            {
                // index is 0 only before the first reader, so the first reader starts at row 2 (0
                // + 0 + 2). From then on, the else branch advances index by the previous reader's
                // block height.
                if (index < 2)
                {
                    index += (i + 2);
                }
                else
                {
                    // Later readers start right after the previous block, e.g. start 2 with 3
                    // items puts the next reader at row 5; a reader with no items takes one row.
                    index += Math.Max(1, trackingLogReaderTypes[i - 1].LineItems.Count());
                }

                workSheet.Range[$"A{index}"].Text = trackingLogReaderTypes[i].SoThe;
                workSheet.Range[$"B{index}"].Text = trackingLogReaderTypes[i].UserName;
                workSheet.Range[$"C{index}"].Text = ExcelHelper.GetGender(trackingLogReaderTypes[i].Gender);
                workSheet.Range[$"D{index}"].Text = ExcelHepler.FormatDate(trackingLogReaderTypes[i].Birthdate, "dd/MM/yyyy");
                workSheet.Range[$"E{index}"].Text = trackingLogReaderTypes[i].GroupName;
                var sachTrongSoMuons = trackingLogReaderTypes[i].LineItems.ToList();
                // Item j goes to row index + j, so with index 5 and three items the items fill
                // rows 5, 6 and 7.
                for (int j = 0; j < sachTrongSoMuons.Count; j++)
                {
                    workSheet.Range[$"F{j + index}"].Text = sachTrongSoMuons[j].ItemId;
                    workSheet.Range[$"G{j + index}"].Text = sachTrongSoMuons[j].ItemName;
                    workSheet.Range[$"H{j + index}"].Text = sachTrongSoMuons[j].AuthorName;
                    workSheet.Range[$"I{j + index}"].Text = ExcelHepler.FormatDate(sachTrongSoMuons[j].BorrowDate, "dd/MM/yyyy");
                    workSheet.Range[$"J{j + index}"].Text = ExcelHepler.FormatDate(sachTrongSoMuons[j].PaymentTerm, "dd/MM/yyyy");
                }

                for (int col = 1; col <= 5; col++)
                {
                    // Merges rows index through index + count − 1; a reader with zero items keeps
                    // its single row.
                    workSheet[index, col, index - 1 + Math.Max(1, sachTrongSoMuons.Count), col].Merge();
                }
            }

            // lastReaderItemCount is 0 for an empty list, a null last reader or null LineItems. In
            // those cases no style and no row fitting are applied.
            int lastReaderItemCount = (trackingLogReaderTypes.LastOrDefault()?.LineItems?.Count()) ?? 0;
            if (lastReaderItemCount > 0)
            {
                // The range runs from row 2 to the last block's start plus its item count, across
                // both the reader and item columns. For example, a last block starting at row 5
                // with 3 items gives A2:J8.
                workSheet.Range[$"A2:J{index + lastReaderItemCount}"].CellStyle = styleOfRow;
                workSheet.Range[$"A2:J{index + lastReaderItemCount}"].AutofitRows();
            }
        }

        /// <summary>
        /// Individual records go one per row from row 3, so record i lands in row i + 3. The styled
        /// range A3:H{count + 2} ends on the last written row; for example, 4 records fill rows 3
        /// to 6.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<SoTheoDoiCaBietETL> trackingLogIndividuals)
        {
            IWorksheet workSheet = handler.GetWorksheet(0);
            IStyle styleOfRow = handler.CreateStyleTableRowCenter();

            for (int i = 0; i < trackingLogIndividuals.Count; i++)
            {
                // The creation date is written as yyyy/MM/dd, unlike the dd/MM/yyyy used elsewhere
                // in these reports.
                workSheet.Range[$"A{i + 3}"].Text = trackingLogIndividuals[i]?.NgayTao.ToString("yyyy/MM/dd");
                workSheet.Range[$"B{i + 3}"].Text = trackingLogIndividuals[i].SoDKCB;
                workSheet.Range[$"C{i + 3}"].Text = trackingLogIndividuals[i].TenSach;
                workSheet.Range[$"D{i + 3}"].Text = trackingLogIndividuals[i].TenTacGia;
                workSheet.Range[$"E{i + 3}"].Text = trackingLogIndividuals[i].NhaXuatBan;
                workSheet.Range[$"F{i + 3}"].Text = trackingLogIndividuals[i].NoiXuatBan;
                workSheet.Range[$"G{i + 3}"].Text = trackingLogIndividuals[i].NamXuatBan;
                workSheet.Range[$"H{i + 3}"].Text = trackingLogIndividuals[i].DonGia;
            }

            if (trackingLogIndividuals.Count > 0)
            {
                workSheet.Range[$"A3:H{trackingLogIndividuals.Count + 2}"].CellStyle = styleOfRow;
                workSheet.Range[$"A3:H{trackingLogIndividuals.Count + 2}"].AutofitRows();
            }
        }

        /// <summary>
        /// Magazine records go one per row from row 2. The code is upper-cased and null text fields
        /// are written as empty strings. The styled range A2:D{count + 1} ends on the last written
        /// row.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, List<SoTheoDoiBaoTapChiResponseModel> trackingLogMagazines)
        {
            IWorksheet workSheet = handler.GetWorksheet(0);
            IStyle styleOfRow = handler.CreateStyleTableRowCenter();

            for (int i = 0; i < trackingLogMagazines.Count; i++)
            {
                workSheet.Range[$"A{i + 2}"].Text = trackingLogMagazines[i]?.MaSach?.ToUpper() ?? string.Empty;
                workSheet.Range[$"B{i + 2}"].Text = trackingLogMagazines[i].TenSach ?? string.Empty;
                workSheet.Range[$"C{i + 2}"].Text = trackingLogMagazines[i].TenTacGia ?? string.Empty;
                workSheet.Range[$"D{i + 2}"].Text = trackingLogMagazines[i].KieuTaiLieu ?? string.Empty;
            }

            // With no records, nothing is styled and the template's rows stay as stored.
            if (trackingLogMagazines.Count > 0)
            {
                workSheet.Range[$"A2:D{trackingLogMagazines.Count + 1}"].CellStyle = styleOfRow;
                workSheet.Range[$"A2:D{trackingLogMagazines.Count + 1}"].AutofitRows();
            }
        }
    }
}
