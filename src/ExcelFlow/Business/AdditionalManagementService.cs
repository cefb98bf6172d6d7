/*
 * Reads an uploaded spreadsheet of item codes with quantity, price and discount, and matches the
 * codes against stored nodes; a second method runs a reporting stored procedure.
 * ReadDocumentDataFromExcel saves the upload to a path, opens it through ExcelFileHandler and
 * hands the worksheet to BuildDocumentDatas. BuildDocumentDatas collects one row per distinct
 * code, looks all codes up through INodeService in a single query and merges node metadata with
 * the spreadsheet numbers. The saved file is deleted whether the read succeeds or fails.
 */
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using GALREVAN.SLibrary.DB;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;
using GALREVAN.SLibrary.ExtendBusiness.Models;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business
{
    public class AdditionalManagementService : IAdditionalManagementService
    {
        /// <summary>
        /// Only its underlying connection is used, to run the reporting procedure through Dapper.
        /// </summary>
        private readonly SLibraryDbContext _dbContext;
        private readonly INodeService _nodeService;

        public AdditionalManagementService(SLibraryDbContext dbContext,
            INodeService nodeService)
        {
            _dbContext = dbContext;
            _nodeService = nodeService;
        }

        public async Task<List<DocumentDataReadFromExcelResponseModel>> ReadDocumentDataFromExcel(Guid applicationId, IFormFile file, Guid actorId)
        {
            ExcelFileHandler handler = null;
            // Computed before the try, so a failure here skips the cleanup in finally; a failure
            // after this point still deletes the file at this path.
            string fullPath = ExcelHelper.GetPathByFile(file);

            try
            {
                handler = new ExcelFileHandler(fullPath, file);
                handler.DefaultConfigureExcel();

                var data = await BuildDocumentDatas(applicationId, handler.GetWorksheet(), actorId);
                return data.ToList();
            }
            catch (Exception exc)
            {
                // Every error inside the try, including a Guid.Parse failure or an
                // OverflowException from row parsing, is rethrown as ArgumentException with the
                // original as inner exception.
                throw new ArgumentException(exc.Message, exc);
            }
            finally
            {
                // Disposed before the delete so the workbook is released first; the null check
                // covers a failure in the handler constructor.
                handler?.Dispose();
                File.Delete(fullPath);
            }
        }

        private async Task<IEnumerable<DocumentDataReadFromExcelResponseModel>> BuildDocumentDatas(Guid applicationId, IWorksheet worksheet, Guid actorId)
        {
            // Row 1 is the header and data starts at row 2, so totalRows - 1 rows are read.
            // totalRows runs to the last non-blank row, so a blank row inside the data is skipped
            // and the rows below it are still read.
            var totalRows = Array.FindLastIndex(worksheet.Rows, x => !x.IsBlank) + 1;
            var startRecordRow = 2;
            var rows = new List<DocumentDataReadFromExcelResponseModel>();

            for (int i = 0; i < totalRows - 1; i++)
            {
                var code = worksheet.Range[$"A{i + startRecordRow}"].Text;
                if (!string.IsNullOrEmpty(code))
                {
                    // Duplicate codes keep the first row's numbers, and later rows with the same
                    // code are ignored.
                    if (!rows.Select(t => t.Code).Contains(code))
                    {
                        // Empty or non-numeric cells read as NaN and become 0; otherwise
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                        // gives 2 and 3.5 gives 4, and values outside the int range throw
                        // OverflowException.
                        var dataItem = new DocumentDataReadFromExcelResponseModel
                        {
                            Code = code,
                            Quantity = !double.IsNaN(worksheet.Range[$"B{i + startRecordRow}"].Number) ? Convert.ToInt32(worksheet.Range[$"B{i + startRecordRow}"].Number) : 0,
                            PlacedPrice = !double.IsNaN(worksheet.Range[$"C{i + startRecordRow}"].Number) ? Convert.ToInt32(worksheet.Range[$"C{i + startRecordRow}"].Number) : 0,
                            Discount = !double.IsNaN(worksheet.Range[$"D{i + startRecordRow}"].Number) ? Convert.ToInt32(worksheet.Range[$"D{i + startRecordRow}"].Number) : 0
                        };

                        rows.Add(dataItem);
                    }
                }

            }
            // All codes go into one lookup of at most 999 nodes of type filenet-record, and no
            // further page is requested.
            var listNodeQuery = new NodeQueryModel{
                    PageSize = 999,
                    Type = "filenet-record",
                    Codes = rows.Select(t => t.Code).ToList()
            };

            var nodes = await _nodeService.GetAllAsync(applicationId, listNodeQuery);

            var result = new List<DocumentDataReadFromExcelResponseModel>();
            // The result follows the order of the returned nodes, and codes with no matching node
            // are left out.
            foreach (var node in nodes.Content)
            {
                // Never null here, because the query only asks for codes taken from rows.
                var dataNode = rows.Where(t => t.Code == node.Code).FirstOrDefault();
                // Empty author fields are dropped before the join, so a node with only 100a set
                // gives that single name with no separators.
                var authors = new List<string>
                {
                    node.MetadataContentObj.GetMetaFieldValue("100a"),
                    node.MetadataContentObj.GetMetaFieldValue("110a"),
                    node.MetadataContentObj.GetMetaFieldValue("110b")
                };
                // Guid.Parse throws if a node's ArchiveTypeId metadata is missing or not a GUID,
                // which aborts the whole read.
                var nodeData = new DocumentDataReadFromExcelResponseModel
                {
                    Id = node.Id,
                    Code = node.Code,
                    Name = node.Name,
                    AuthorNames = string.Join(", ", authors.Where(a => !string.IsNullOrEmpty(a))),
                    ArchiveTypeId = Guid.Parse(node.MetadataObj.GetMetaFieldValue("ArchiveTypeId")),
                    ArchiveTypeName = node.MetadataObj.GetMetaFieldValueTexts("ArchiveTypeId"),
                    Quantity = dataNode.Quantity,
                    PlacedPrice = dataNode.PlacedPrice,
                    Discount = dataNode.Discount,
                };


                result.Add(nodeData);
            }

            return result;
        }

        /// <summary>
        /// Passes the date range, Rate and application id to the BctkTiLeDatMuon stored procedure
        /// and maps each result row by column name.
        /// </summary>
        public async Task<IEnumerable<ThongKeTiLeDatMuonResponseModel>> GetListThongKeTiLeDatMuon(Guid applicationId, ThongKeTiLeDatMuonQueryModel queryModel)
        {
            var sqlParams = new DynamicParameters();
            sqlParams.Add("FromDate", queryModel.FromDate);
            sqlParams.Add("ToDate", queryModel.ToDate);
            sqlParams.Add("Rate", queryModel.Rate);
            sqlParams.Add("ApplicationId", applicationId);

            // The connection is not opened here; Dapper opens and closes it around the query when
            // it is closed.
            var conn = _dbContext.Database.GetDbConnection();
            return await conn.QueryAsync<ThongKeTiLeDatMuonResponseModel>(
                "BctkTiLeDatMuon", sqlParams, null, null, System.Data.CommandType.StoredProcedure);
        }
    }
}
