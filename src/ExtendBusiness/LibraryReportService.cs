/*
 * Produces library reports as paged lists and as Excel and Word files. The reader-loan and
 * copy-register lists call stored procedures through Dapper on the Entity Framework context's
 * connection, group the flat rows in memory into one entry per reader or per copy, and then page
 * that grouped sequence. The periodicals list collects every matching document from Elasticsearch
 * in batches of up to 1000 using search_after on the id sort, then pages the collected list in
 * memory. The file exports load data from the statistic or node services, fill a template copy or
 * the template itself through the Excel and Word handlers, and return the saved document as a
 * memory stream.
 */
#nullable enable
using Dapper;
using Newtonsoft.Json;
using Nest;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiBaoTapChi;
using GALREVAN.SLibrary.ExtendBusiness.Models.SoTheoDoiCaBiet;
using GALREVAN.SLibrary.ExtendBusiness.NodeExtend;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Enums;
using GALREVAN.SearchService.Entities;
using GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.DB;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using Syncfusion.XlsIO;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Microsoft.EntityFrameworkCore;
using GALREVAN.SLibrary.Models.ExtendModels;
using System.Data.Common;

namespace GALREVAN.SLibrary.ExtendBusiness
{
    /// <summary>
    /// Results are computed fresh on each call; beyond the injected services the class holds only
    /// constant field codes and the record type string.
    /// </summary>
    public class LibraryReportService : ILibraryReportService
    {
        /// <summary>
        /// Used just to borrow the underlying database connection, so the stored procedures run
        /// through Dapper rather than through EF queries.
        /// </summary>
        private readonly SLibraryDbContext _dbContext;
        private readonly ILibraryStatisticService _libraryStatisticService;
        private readonly INodeService _nodeService;
        private readonly INodeExtendService _extendNodeService;
        /// <summary>
        /// Field codes that the copy-register report matches against each row's FieldName to pick
        /// author, publisher, place and year of publication.
        /// </summary>
        private const string TacGiaMetadataFieldName = "100a";
        private const string NhaXbMetadataFieldName = "260b";
        private const string NoiXbMetadataFieldName = "260a";
        private const string NamXbMetadataFieldName = "260c";
        /// <summary>
        /// Matched against objectType.keyword so the periodical search returns only documents of
        /// this object type.
        /// </summary>
        private readonly string FilenetRecordType = "filenet-record";

        public LibraryReportService(
            SLibraryDbContext dbContext,
            INodeExtendService extendNodeService,
            ILibraryStatisticService libraryStatisticService,
            INodeService nodeService)
        {
            _dbContext = dbContext;
            _extendNodeService = extendNodeService;
            _libraryStatisticService = libraryStatisticService;
            _nodeService = nodeService;
        }

        /// <summary>
        /// Returns one entry per reader, with that reader's loans as line items, paged over readers
        /// rather than over loan rows. The procedure returns one row per loan, so totalItem counts
        /// readers. Example: 45 loan rows over 12 readers with PageSize 5 and CurrentPage 3 gives
        /// totalItem 12, skips 10 readers and returns readers 11 and 12.
        /// </summary>
        public async Task<Pagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>> GetListSoMuonTheoKieuBanDoc(Guid applicationId, BaoCaoSoMuonTheoKieuBanDocQueryModel queryModel)
        {
            // Missing paging values default to page 1 of 20; both are read with .Value further
            // down, so these defaults keep those reads from throwing.
            if (!queryModel.CurrentPage.HasValue) queryModel.CurrentPage = 1;
            if (!queryModel.PageSize.HasValue) queryModel.PageSize = 20;
            if (!queryModel.BorrowDateFrom.HasValue) queryModel.BorrowDateFrom = null;
            if (!queryModel.BorrowDateTo.HasValue) queryModel.BorrowDateTo = null;
            if (!queryModel.GroupId.HasValue) queryModel.GroupId = null;
            if (!queryModel.UserId.HasValue) queryModel.UserId = null;

            var param = new DynamicParameters();
            param.Add("ApplicationId", applicationId);
            // Dates go to the procedure as strings in the sortable "s" format
            // (yyyy-MM-ddTHH:mm:ss); an absent bound is passed as null.
            param.Add("BorrowDateFrom", queryModel.BorrowDateFrom.HasValue ? queryModel.BorrowDateFrom.Value.ToString("s") : null);
            param.Add("BorrowDateTo", queryModel.BorrowDateTo.HasValue ? queryModel.BorrowDateTo.Value.ToString("s") : null);
            param.Add("GroupId", queryModel.GroupId);
            param.Add("UserId", queryModel.UserId);

            DbConnection dbConnection = _dbContext.Database.GetDbConnection();
            // The procedure is called by name with CommandType.StoredProcedure, so the parameter
            // names added above must match the ones it declares.
            var data = await dbConnection.QueryAsync<BaoCaoSoMuonTheoKieuBanDoc>("BaoCaoSoMuonTheoKieuBanDoc", param, commandType: System.Data.CommandType.StoredProcedure);

            // Zero-based offset into the grouped sequence: page 2 of size 20 skips 20 readers.
            int skipAmount = (queryModel.CurrentPage.Value - 1) * queryModel.PageSize.Value;

            // Loan rows are grouped by card number, user, gender, birth date and group; rows of
            // one user that differ in any of these key fields count as separate entries.
            int totalItem = data
                .GroupBy(x => new
                {
                    x.SoThe,
                    x.UserId,
                    x.UserName,
                    x.Gender,
                    x.Birthdate,
                    x.GroupId,
                    x.GroupName,
                })
                .Select(x => new BaoCaoSoMuonTheoKieuBanDocResponseModel()
                {
                    SoThe = x.Key.SoThe,
                    UserId = x.Key.UserId,
                    UserName = x.Key.UserName,
                    Gender = x.Key.Gender,
                    Birthdate = x.Key.Birthdate,
                    GroupId = x.Key.GroupId,
                    GroupName = x.Key.GroupName,
                    LineItems = x.Select(c => new SachTrongSoMuon
                    {
                        ItemId = c.ItemId,
                        ItemName = c.ItemName,
                        AuthorName = c.AuthorName,
                        BorrowDate = c.BorrowDate,
                        PaymentTerm = c.PaymentTerm,
                    }),
                }).Count();


            // Uses the same grouping key as the count above, so the returned page and totalItem
            // describe the same sequence.
            var dataTable = data
                .GroupBy(x => new
                {
                    x.SoThe,
                    x.UserId,
                    x.UserName,
                    x.Gender,
                    x.Birthdate,
                    x.GroupId,
                    x.GroupName,
                })
                .Select(x => new BaoCaoSoMuonTheoKieuBanDocResponseModel()
                {
                    SoThe = x.Key.SoThe,
                    UserId = x.Key.UserId,
                    UserName = x.Key.UserName,
                    Gender = x.Key.Gender,
                    Birthdate = x.Key.Birthdate,
                    GroupId = x.Key.GroupId,
                    GroupName = x.Key.GroupName,
                    LineItems = x.Select(c => new SachTrongSoMuon
                    {
                        ItemId = c.ItemId,
                        ItemName = c.ItemName,
                        AuthorName = c.AuthorName,
                        BorrowDate = c.BorrowDate,
                        PaymentTerm = c.PaymentTerm,
                    }),
                }).Skip(skipAmount).Take(queryModel.PageSize.Value).ToList();

            // Pagination receives the current page's items together with the total count across
            // all pages.
            return new Pagination<BaoCaoSoMuonTheoKieuBanDocResponseModel>(dataTable,
                totalItem,
                queryModel.CurrentPage.Value, queryModel.PageSize.Value);
        }

        /// <summary>
        /// Returns one entry per catalogued copy with its bibliographic fields. The procedure
        /// yields one row per metadata field of a copy; grouping collapses them, and each field is
        /// taken from the first row whose FieldName equals the matching code, or left null when the
        /// copy has no such row.
        /// </summary>
        public async Task<Pagination<SoTheoDoiCaBietETL>> GetListSoTheoDoiCaBiet(Guid applicationId,
            ThongKeSoTheoDoiCaBietQueryModel queryModel)
        {
            if (!queryModel.CurrentPage.HasValue) queryModel.CurrentPage = 1;
            if (!queryModel.PageSize.HasValue) queryModel.PageSize = 20;
            var param = new DynamicParameters();
            param.Add("ApplicationId", applicationId);
            param.Add("FromDate", queryModel.FromDate);
            param.Add("ToDate", queryModel.ToDate);

            DbConnection dbConnection = _dbContext.Database.GetDbConnection();
            var dataResult = await dbConnection.QueryAsync<ThongKeSoTheoDoiCaBietResponseModel>("BctkSoTheoDoiCaBiet",
                param, commandType: System.Data.CommandType.StoredProcedure);
            // FieldValuesChild is part of the key and becomes DonGia, so rows of one copy carrying
            // different FieldValuesChild values end up as separate entries.
            var lastResult = dataResult.GroupBy(x => new
            {
                x.Id,
                x.Code,
                x.Name,
                x.CreatedOnDate,
                x.FieldValuesChild
            }).Select(x => new SoTheoDoiCaBietETL()
            {
                NgayTao = x.Key.CreatedOnDate,
                Id = x.Key.Id,
                SoDKCB = x.Key.Code,
                TenSach = x.Key.Name,
                TenTacGia = x.FirstOrDefault(item => item.FieldName == TacGiaMetadataFieldName)?.FieldValues,
                NhaXuatBan = x.FirstOrDefault(item => item.FieldName == NhaXbMetadataFieldName)?.FieldValues,
                NoiXuatBan = x.FirstOrDefault(item => item.FieldName == NoiXbMetadataFieldName)?.FieldValues,
                NamXuatBan = x.FirstOrDefault(item => item.FieldName == NamXbMetadataFieldName)?.FieldValues,
                DonGia = x.Key.FieldValuesChild
            });

            // lastResult is a deferred query, so Count and the later Skip/Take each enumerate the
            // grouping again over the rows already loaded.
            int totalItem = lastResult.Count();
            // Example: CurrentPage 2 with PageSize 20 skips 20 entries and returns entries 21 to
            // 40.
            int skipAmount = (queryModel.CurrentPage.Value - 1) * queryModel.PageSize.Value;
            var dataTable = lastResult.Skip(skipAmount).Take(queryModel.PageSize.Value).ToList();

            return new Pagination<SoTheoDoiCaBietETL>(dataTable,
                totalItem,
                queryModel.CurrentPage.Value, queryModel.PageSize.Value);
        }

        /// <summary>
        /// Lists periodical records matching the archive type codes and optional date range. Every
        /// hit is fetched from Elasticsearch before paging, so totalItem is the number of collected
        /// documents and the page is cut in memory.
        /// </summary>
        public async Task<Pagination<SoTheoDoiBaoTapChiResponseModel>> GetListThongKeSoTheoDoiBaoTapChi(Guid applicationId, SoTheoDoiBaoTapChiQueryModel queryModel)
        {
            if (!queryModel.CurrentPage.HasValue) queryModel.CurrentPage = 1;
            if (!queryModel.PageSize.HasValue) queryModel.PageSize = 20;

            // The same request object is sent on every pass; only its SearchAfter list changes
            // between calls.
            var searchRequest = BuildSoTheoDoiBaoTapChiSearchRequest(queryModel);
            var responseJson = await _extendNodeService.GetESQueryResult(applicationId, searchRequest);
            var result = JsonConvert.DeserializeObject<SoTheoDoiBaoTapChiESResponseModel>(responseJson);
            var models = new List<SoTheoDoiBaoTapChiResponseModel>();
            try
            {
                // Loops until a response has no hits object or an empty hit list; each pass stores
                // the batch and then asks for the batch after the last hit's sort value.
                while (result.hits != null && result.hits.hits.Count > 0)
                {
                    foreach (var item in result?.hits?.hits)
                    {
                        var model = new SoTheoDoiBaoTapChiResponseModel
                        {
                            MaSach = item._source.additionProperties.Code,
                            TenSach = item._source.additionProperties.Name,
                            TenTacGia = item._source.metadata.tentacgiacanhan,
                            KieuTaiLieu = item._source.additionProperties.tenloaitailieu,
                        };
                        models.Add(model);
                    }

                    // The first pass creates the SearchAfter list; later passes clear it so it
                    // holds only the latest cursor value.
                    if (searchRequest.SearchAfter == null)
                    {
                        searchRequest.SearchAfter = new List<object>();
                    }
                    else
                    {
                        searchRequest.SearchAfter.Clear();
                    }

                    // The sort has a single key, id.keyword, so the first sort value of the last
                    // hit is the cursor; it is sent as a string.
                    var searchAfterValue = result.hits.hits.Last().sort.FirstOrDefault();
                    searchRequest.SearchAfter.Add(searchAfterValue.ToString());

                    responseJson = await _extendNodeService.GetESQueryResult(applicationId, searchRequest);
                    result = JsonConvert.DeserializeObject<SoTheoDoiBaoTapChiESResponseModel>(responseJson);
                }
            }
            catch (Exception)
            {
                throw;
            }
            // Example: 2300 collected documents with PageSize 20 and CurrentPage 5 skip 80 and
            // return documents 81 to 100, with totalItem 2300.
            var totalItem = models.Count();
            int skipAmount = (queryModel.CurrentPage.Value - 1) * queryModel.PageSize.Value;

            return new Pagination<SoTheoDoiBaoTapChiResponseModel>(
                models.Skip(skipAmount).Take(queryModel.PageSize.Value).ToList(),
                totalItem,
                queryModel.CurrentPage.Value, queryModel.PageSize.Value);
        }

        /// <summary>
        /// Builds a bool query whose must clauses require the record object type, an archive type
        /// code from ArchiveTypeCodes and, when a bound is given, a CreatedOnDate range.
        /// </summary>
        private SearchRequest BuildSoTheoDoiBaoTapChiSearchRequest(SoTheoDoiBaoTapChiQueryModel queryModel)
        {
            QueryContainer query = null;
            var mustList = new List<QueryContainer>();
            mustList.Add(new TermQuery { Field = "objectType.keyword", Value = FilenetRecordType });

            mustList.Add(new TermsQuery()
            {
                Field = "additionProperties.loaitailieu.keyword",
                Terms = queryModel.ArchiveTypeCodes
            });

            // The range is added only when at least one bound is set; each set bound is inclusive
            // and an unset bound leaves that side open.
            if (queryModel.FromDate.HasValue || queryModel.ToDate.HasValue)
            {
                var dateRange = new DateRangeQuery()
                {
                    Field = "additionProperties.CreatedOnDate"
                };

                if (queryModel.FromDate.HasValue)
                    dateRange.GreaterThanOrEqualTo = queryModel.FromDate.Value;

                if (queryModel.ToDate.HasValue)
                    dateRange.LessThanOrEqualTo = queryModel.ToDate.Value;

                mustList.Add(dateRange);
            }

            query &= new BoolQuery
            {
                Must = mustList
            };

            // search_after needs each hit to carry a sort value, which this ascending id sort
            // provides and the loop reads as its cursor.
            var sort = new List<ISort>()
            {
                new FieldSort{Field = "id.keyword", Order = SortOrder.Ascending}
            };

            // From stays 0 because paging is driven by SearchAfter; each request returns at most
            // 1000 hits.
            return new SearchRequest<SearchDocumentResponseModel>
            {
                Query = query,
                From = 0,
                Size = 1000,
                Sort = sort,
            };
        }



        /// <summary>
        /// Exports the document loan statistics to Excel. Paging is forced to page 1 of 9999 so the
        /// statistic service returns every row, up to that many, in one call.
        /// </summary>
        public async Task<MemoryStream> GetFileExcelNumberOfDocumentLoans(Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 9999;
            var dataTable = await _libraryStatisticService.GetListThongKeLuotMuonTaiLieu(applicationId, queryModel);

            var template = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateNumberOfDocumentLoans.xlsx");
            // The GUID in the working file name keeps concurrent exports from copying onto the
            // same file.
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateNumberOfDocumentLoans.xlsx");
            // When there is no data, an unfilled copy of the loans template is returned.
            if (dataTable.Content.ToList() == null || !dataTable.Content.ToList().Any())
            {
                return await ExcelHelper.GetFileTemplate(ExcelFlowConstants.FolderPath, "TemplateNumberOfDocumentLoans.xlsx");
            }

            ExcelFileHandler excelFileHandler = null;
            try
            {
                // The template is copied to a working file of this call's own, so that it is never
                // written to. The finally block deletes the working file on both success and failure.
                System.IO.File.Copy(template, virtualFile);
                excelFileHandler = new ExcelFileHandler(virtualFile, System.IO.FileMode.Open);
                excelFileHandler.DefaultConfigureExcel();

                var worksheet = excelFileHandler.GetWorksheet(0);

                BuildWorkSheetExcelNumberOfDocumentLoans(excelFileHandler, worksheet, dataTable.Content.ToList());

                // The workbook is saved to a stream inside the try, before the finally block
                // disposes the handler and deletes the working file.
                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure while filling the workbook is rethrown as ArgumentException with the
                // original as inner exception; the finally block still runs.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Writes one row per statistic from row 3 down, leaving rows 1 and 2 of the template
        /// untouched. Column A holds the running number, B the registration number, C the title, D
        /// the classification and E the borrow count.
        /// </summary>
        private void BuildWorkSheetExcelNumberOfDocumentLoans(ExcelFileHandler excelFileHandler, IWorksheet worksheet,
            List<ThongKeLuotMuonTaiLieuResponseModel> result)
        {
            var rowStyle = excelFileHandler.CreateStyleTableRowLeft();
            var rightStyle = excelFileHandler.CreateStyleTableRowRight();
            var centerStyle = excelFileHandler.CreateStyleTableRowCenter();
            var i = 3;
            foreach (var item in result)
            {
                // Row number minus 2 gives the serial: row 3 shows 1, row 7 shows 5.
                worksheet.Range[$"A{i}"].Number = i - 2;
                worksheet.Range[$"A{i}"].CellStyle = centerStyle;
                worksheet.Range[$"B{i}"].Text = item.Dkcb != null ? item.Dkcb.ToString() : "";
                worksheet.Range[$"B{i}"].CellStyle = rowStyle;
                worksheet.Range[$"C{i}"].Text = item.Title != null ? item.Title.ToString() : "";
                worksheet.Range[$"C{i}"].CellStyle = rowStyle;
                worksheet.Range[$"D{i}"].Text = item.Classify;
                worksheet.Range[$"D{i}"].CellStyle = centerStyle;
                worksheet.Range[$"E{i}"].Number = item.BorrowNumber;
                worksheet.Range[$"E{i}"].CellStyle = centerStyle;
                // Every fifth data row is bolded across columns A to E, that is serials 5, 10, 15
                // and so on.
                if ((i - 2) % 5 == 0)
                {
                    worksheet.Range[i, 1, i, 5].CellStyle.Font.Bold = true;
                }

                i++;
            }

            // Row heights are fitted after every row is written so each height matches its final
            // content.
            worksheet.UsedRange.AutofitRows();
        }

        /// <summary>
        /// Exports the nodes returned for the query as a Word table built on a copy of the docx
        /// template in the ExportFile folder. When the node service returns no content collection,
        /// the unfilled template is returned instead.
        /// </summary>
        public async virtual Task<System.IO.MemoryStream> ExportFileWordFileNetRecored(Guid applicationId, NodeQueryModel nodeQuery)
        {
            var templateFile = System.IO.Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"TemplateFileNetRecord.docx");
            var virtualFile = System.IO.Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"virtual_{Guid.NewGuid()}_TemplateFileNetRecord.docx");

            var nodes = await _nodeService.GetAllAsync(applicationId, nodeQuery);

            if (nodes.Content == null)
            {
                return await GALREVAN.Framework.BackgroundProcesses.ImportExport.ExcelHepler.GetFileTemplate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"TemplateFileNetRecord.docx");
            }

            WordFileHandler wordFileHandler = null;

            try
            {
                // Each call copies to a working file of its own.
                System.IO.File.Copy(templateFile, virtualFile, overwrite: true);
                wordFileHandler = new WordFileHandler(virtualFile, System.IO.FileMode.Open);

                await MapDataToSheetLibraryFileNetRecord(wordFileHandler, nodes.Content.ToList());

                // Saving happens inside the try so the stream exists before the handler is
                // disposed and the working copy deleted.
                return await Task.FromResult(wordFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Failures are rethrown as ArgumentException wrapping the original, after which
                // the finally block still cleans up.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                wordFileHandler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Replaces the template's first section with a new one holding a single table: a merged
        /// title row, a header row and one row per node, in the same column order as the Excel
        /// collection export.
        /// </summary>
        public async virtual Task MapDataToSheetLibraryFileNetRecord(WordFileHandler wordFileHandler, List<NodeEntity> nodes)
        {
            wordFileHandler.DefaultConfigureWord();
            WordDocument document = wordFileHandler.GetDocument();

            // Removing the first section discards that section's template content; the table goes
            // into the freshly added section.
            document.Sections.RemoveAt(0);
            IWSection section = document.AddSection();

            IWParagraphStyle defaultStyle = document.AddParagraphStyle("Default");
            defaultStyle.CharacterFormat.FontName = "TimesNewRoman";
            defaultStyle.CharacterFormat.FontSize = 14;
            defaultStyle.ParagraphFormat.BeforeSpacing = 0;
            defaultStyle.ParagraphFormat.AfterSpacing = 8;
            defaultStyle.ParagraphFormat.LineSpacing = 13.8f;

            //Add a table to the Word document section
            IWTable table = section.AddTable();
            // Two extra rows hold the title and column headers, so node k lands in row k + 2 of
            // seven columns.
            table.ResetCells(nodes.Count + 2, 7);
            // Merges cells 0 to 6 of row 0 so the title spans the full table width.
            table.ApplyHorizontalMerge(0, 0, 6);
            table[0, 0].AddParagraph().AppendText("Danh sách bộ sưu tập").CharacterFormat.FontSize = 14;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            table[1, 0].AddParagraph().AppendText("Tên mục lục").CharacterFormat.FontSize = 14;
            table[1, 1].AddParagraph().AppendText("Loại hình tài liệu").CharacterFormat.FontSize = 14;
            table[1, 2].AddParagraph().AppendText("Phòng lưu trữ").CharacterFormat.FontSize = 14;
            table[1, 3].AddParagraph().AppendText("Số hồ sơ").CharacterFormat.FontSize = 14;
            table[1, 4].AddParagraph().AppendText("Mục lục số").CharacterFormat.FontSize = 14;
            table[1, 5].AddParagraph().AppendText("Ngày tạo").CharacterFormat.FontSize = 14;
            table[1, 6].AddParagraph().AppendText("Trạng thái").CharacterFormat.FontSize = 14;

            table.Rows[1].Height = 20;

            // Each header cell gets a dark blue background and text centred both vertically and
            // horizontally.
            for (int j = 0; j < 7; j++)
            {
                table[1, j].CellFormat.BackColor = Syncfusion.Drawing.Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Data rows start at index 2, below the title and header rows.
            int i = 2;
            foreach (var item in nodes)
            {
                table[i, 0].AddParagraph().AppendText(item.Name ?? string.Empty);
                // Metadata values are read by key through ExcelHelper.GetFieldValue from the
                // node's metadata object.
                table[i, 1].AddParagraph().AppendText(ExcelHelper.GetFieldValue(item.MetadataObj, "ArchiveTypeName"));
                table[i, 2].AddParagraph().AppendText(ExcelHelper.GetFieldValue(item.MetadataObj, "FondName"));
                var fileCountParagraph = table[i, 3].AddParagraph();
                // The file count column is written as a fixed "0" for every node.
                fileCountParagraph.AppendText("0");
                fileCountParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Right;
                table[i, 4].AddParagraph().AppendText(ExcelHelper.GetFieldValue(item.MetadataObj, "RecordCollectionNumber"));
                var createdOnParagraph = table[i, 5].AddParagraph();
                // Dates are written as day/month/year; a node without a creation date gets an
                // empty cell.
                createdOnParagraph.AppendText(item.CreatedOnDate?.ToString("dd/MM/yyyy") ?? "");
                createdOnParagraph.ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Right;
                table[i, 6].AddParagraph().AppendText(GetStatusDescription(item.StatusObj));
                i++;
            }
        }

        /// <summary>
        /// Exports the nodes returned for the query into the library collection Excel template,
        /// opened with FileMode.Open, and returns the filled workbook as a stream.
        /// </summary>
        public async Task<MemoryStream> ExportFileExcelFileNetRecored(Guid applicationId, NodeQueryModel nodeQuery)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, $"TemplateLibraryCollection.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_TemplateLibraryCollection.xlsx");
            var nodes = await _nodeService.GetAllAsync(applicationId, nodeQuery);
            ExcelFileHandler excelFileHandler = null;
            try
            {
                excelFileHandler = new ExcelFileHandler(templateFile, System.IO.FileMode.Open);

                excelFileHandler.DefaultConfigureExcel();

                MapDataToSheet(excelFileHandler, nodes.Content.ToList());

                return await Task.FromResult(excelFileHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Failures are rethrown as ArgumentException wrapping the original exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                excelFileHandler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Maps the three approval states to their display text; any other status yields an empty
        /// string, which both exports write as a blank status cell.
        /// </summary>
        public string GetStatusDescription(StatusEnum statusCode)
        {
            switch (statusCode)
            {
                case StatusEnum.Waiting_Approval: return "Chờ tiếp nhận";
                case StatusEnum.Pending_Approval: return "Đang tiếp nhận";
                case StatusEnum.Reviewed: return "Đã tiếp nhận";
                default: return "";
            }
        }

        /// <summary>
        /// Writes node k to worksheet row k + 2 in columns A to G: name, archive type, fond, file
        /// count, collection number, creation date and status. Example: the first node, k 0, goes
        /// to row 2.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler excelFileHandler, List<NodeEntity> nodes)
        {
            var worksheet = excelFileHandler.GetWorksheet(0);

            var centerStyle = excelFileHandler.CreateStyleTableRowCenter();
            var rowStyle = excelFileHandler.CreateStyleTableRowLeft();
            var rightStyle = excelFileHandler.CreateStyleTableRowRight();

            for (int i = 0; i < nodes.Count; i++)
            {
                worksheet.Range[$"A{i + 2}"].Text = nodes[i].Name;
                worksheet.Range[$"A{i + 2}"].CellStyle = rowStyle;
                worksheet.Range[$"B{i + 2}"].Text = ExcelHelper.GetFieldValue(nodes[i].MetadataObj, "ArchiveTypeName");
                worksheet.Range[$"B{i + 2}"].CellStyle = rowStyle;
                worksheet.Range[$"C{i + 2}"].Text = ExcelHelper.GetFieldValue(nodes[i].MetadataObj, "FondName");
                worksheet.Range[$"C{i + 2}"].CellStyle = rowStyle;
                // The file count column gets a fixed "0" for every node, centred unlike the other
                // columns.
                worksheet.Range[$"D{i + 2}"].Text = "0";
                worksheet.Range[$"D{i + 2}"].CellStyle = centerStyle;
                worksheet.Range[$"E{i + 2}"].Text = ExcelHelper.GetFieldValue(nodes[i].MetadataObj, "RecordCollectionNumber");
                worksheet.Range[$"E{i + 2}"].CellStyle = rowStyle;
                worksheet.Range[$"F{i + 2}"].Text = nodes[i].CreatedOnDate?.ToString("dd/MM/yyyy") ?? "";
                worksheet.Range[$"F{i + 2}"].CellStyle = rowStyle;
                worksheet.Range[$"G{i + 2}"].Text = GetStatusDescription(nodes[i].StatusObj);
                worksheet.Range[$"G{i + 2}"].CellStyle = rowStyle;
            }
        }
    }
}
