/*
 * Moves base category records between the application and Excel workbooks. GetTemplateFile and
 * GetFile each copy a shared template to a uniquely named working file, open it with
 * ExcelFileHandler and return the saved workbook as a MemoryStream. GetFile first fetches the
 * categories matching the query and writes them into the first sheet through MapDataToSheet.
 * ImportByFileExcel goes the other way: it reads an uploaded file row by row, validates each row,
 * builds entities with BuildBaseCategoryEntity and GetStatusValue, and hands the whole list to the
 * category service in one UpdateAsync call. Each entry point disposes its handler and deletes its
 * working file in finally.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Constants;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using Syncfusion.XlsIO;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryManagement
{
    public class CategoryManagementService : ICategoryManagementService
    {
        private readonly IBaseCategoryService? _baseCategoryService;
        private readonly INodeService? _nodeService;
        private readonly IResPartnerService? _resPartnerService;
        private readonly IUserService? _userService;

        public CategoryManagementService(
            IBaseCategoryService? baseCategory,
            INodeService? nodeService,
            IResPartnerService resPartnerService,
            IUserService userService)
        {
            _baseCategoryService = baseCategory;
            _nodeService = nodeService;
            _resPartnerService = resPartnerService;
            _userService = userService;
        }

        public async Task<MemoryStream> GetTemplateFile()
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCategoryManagementExcel.xlsx");
            // A fresh Guid in the name gives each request its own working copy, so concurrent
            // calls never write to the same file and the template itself is only read.
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCategoryManagementExcel.xlsx");

            ExcelFileHandler? handler = null;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, overwrite: true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);

                handler.DefaultConfigureExcel();
                var sheet = handler.GetWorksheet(0);

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, including a missing template, surfaces as ArgumentException
                // carrying the original message and the original exception as inner.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // Deletes the working copy whether or not building the stream succeeded.
                System.IO.File.Delete(virtualFile);
            }
        }

        public async Task<MemoryStream> GetFile(Guid applicationId, string type, BaseCategoryQueryModel queryModel)
        {
            var templateFile = Path.Combine(ExcelFlowConstants.FolderPath, "TemplateCategoryManagementExcel.xlsx");
            var virtualFile = Path.Combine(ExcelFlowConstants.FolderPath, $"Virtual_{Guid.NewGuid()}_TemplateCategoryManagementExcel.xlsx");

            // Fetched before the try block, so a failing query throws unwrapped rather than as
            // ArgumentException, and no working file exists yet to clean up.
            var model = await _baseCategoryService.GetAllAsync(applicationId, type, queryModel);

            ExcelFileHandler? handler = null;
            try
            {
                // Each call copies to a working file of its own, deleted in finally.
                System.IO.File.Copy(templateFile, virtualFile, overwrite: true);
                handler = new ExcelFileHandler(virtualFile, FileMode.Open);

                handler.DefaultConfigureExcel();
                MapDataToSheet(handler, model);

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Writes one row per entity into the first sheet, in the order the service returned them,
        /// with Code, Name, DisplayName, Order and Status in columns 1 to 5.
        /// </summary>
        private void MapDataToSheet(ExcelFileHandler handler, Pagination<BaseCategoryEntity> model)
        {
            var data = model.Content.ToList();
            var sheet = handler.GetWorksheet(0);
            var styleCenter = handler.CreateStyleTableRowCenter();
            var styleLeft = handler.CreateStyleTableRowLeft();

            for (var i = 0; i < data.Count; i++)
            {
                // Row 1 is left untouched, so the first entity lands on row 2; for example index 3
                // is written to row 5.
                var currentRow = i + 2;
                var info = data[i];

                sheet.Range[currentRow, 1].Text = info?.Code ?? string.Empty;
                sheet.Range[currentRow, 1].CellStyle = styleCenter;

                sheet.Range[currentRow, 2].Text = info?.Name ?? string.Empty;
                sheet.Range[currentRow, 2].CellStyle = styleLeft;

                sheet.Range[currentRow, 3].Text = info?.DisplayName ?? string.Empty;
                sheet.Range[currentRow, 3].CellStyle = styleLeft;

                // A null Order leaves the cell empty rather than writing 0.
                sheet.Range[currentRow, 4].Text = info?.Order?.ToString() ?? string.Empty;
                sheet.Range[currentRow, 4].CellStyle = styleCenter;

                // Only the Active and InActive codes get a label; any other code, or a null entry,
                // leaves the cell blank. The labels are the ones GetStatusValue accepts, so an
                // exported file can be imported again.
                if (info?.Status == (int)EnumConverter.BaseCategoryConverter.Active)
                {
                    sheet.Range[currentRow, 5].Text = "Đang hoạt động";
                }
                else if (info?.Status == (int)EnumConverter.BaseCategoryConverter.InActive)
                {
                    sheet.Range[currentRow, 5].Text = "Không hoạt động";
                }
                else
                {
                    sheet.Range[currentRow, 5].Text = string.Empty;
                }
                sheet.Range[currentRow, 5].CellStyle = styleCenter;
            }
        }

        /// <summary>
        /// Returns the number of rows saved, or -1 when any row fails validation.
        /// </summary>
        public async Task<int> ImportByFileExcel(Guid applicationId, IFormFile formFile, RequestUser actor, string type)
        {
            var fullPath = ExcelHelper.GetPathByFile(formFile);

            ExcelFileHandler? handler = null;
            try
            {
                handler = new ExcelFileHandler(fullPath, formFile);
                handler.DefaultConfigureExcel();
                IWorksheet sheet = handler.GetWorksheet(0);
                // The last row read equals the count of non-blank rows; with one header row and
                // three data rows, rows is 4 and rows 2 to 4 are read.
                int rows = sheet.Range.Rows.Count(x => !x.IsBlank);
                var baseCategories = new List<BaseCategoryEntity>();

                for (int row = 2; row <= rows; row++)
                {
                    // The first invalid row aborts the import with -1 before UpdateAsync runs, so
                    // nothing from the file is saved.
                    if (string.IsNullOrEmpty(sheet.Range[row, 1].Text)) return -1;
                    if (string.IsNullOrEmpty(sheet.Range[row, 2].Text)) return -1;
                    if (string.IsNullOrEmpty(sheet.Range[row, 3].Text)) return -1;

                    // Order fails only when its text is empty and its number is also NaN; either
                    // one being present lets the row pass.
                    if (string.IsNullOrEmpty(sheet.Range[row, 4].Text) &&
                        sheet.Range[row, 4].Number.ToString() == "NaN") return -1;

                    // Name and DisplayName must match exactly, letter case included.
                    if (!sheet.Range[row, 2].Text.Equals(sheet.Range[row, 3].Text)) return -1;
                    var status = GetStatusValue(sheet.Range[row, 5].Text);
                    if (status == (int)EnumConverter.BaseCategoryConverter.Uncheck) return -1;

                    var entity = BuildBaseCategoryEntity(sheet.Range, row, status);
                    baseCategories.Add(entity);
                }

                // All rows reach the service in a single call, only after every row has passed.
                await _baseCategoryService.UpdateAsync(applicationId, type, baseCategories, actor.UserId);

                return await Task.FromResult(baseCategories.Count);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                handler?.Dispose();
                // Deletes the uploaded copy at fullPath on every outcome, including the early -1
                // returns.
                System.IO.File.Delete(fullPath);
            }
        }

        /// <summary>
        /// Builds the entity from columns 1 to 4 of the given row, taking the status already
        /// resolved by the caller.
        /// </summary>
        private BaseCategoryEntity BuildBaseCategoryEntity(IRange range, int row, byte status)
        {
            int? order = null;
            var displayOrder = range[row, 4].Text;
            if (string.IsNullOrEmpty(displayOrder))
            {
                // Reached only when the text is empty, where the import's check has already ruled
                // out a NaN number.
                order = (int?)range[row, 4].Number;
            }
            else
            {
                // Text that is not a whole number becomes 0 instead of failing: "7" gives 7, while
                // "3.5" or "abc" give 0.
                order = int.TryParse(displayOrder, out var intOrder) ? intOrder : 0;
            }

            return new BaseCategoryEntity()
            {
                Code = range[row, 1].Text,
                Name = range[row, 2].Text,
                DisplayName = range[row, 3].Text,
                Order = order,
                Status = status,
            };
        }

        /// <summary>
        /// Matching ignores letter case and surrounding spaces, so a label typed in capitals or
        /// padded with spaces still matches; anything else yields Uncheck, which the import treats
        /// as an invalid row.
        /// </summary>
        private byte GetStatusValue(string status)
        {
            switch (status.ToLower().Trim())
            {
                case "đang hoạt động":
                    return (byte)EnumConverter.BaseCategoryConverter.Active;
                case "không hoạt động":
                    return (byte)EnumConverter.BaseCategoryConverter.InActive;
                default:
                    return (byte)EnumConverter.BaseCategoryConverter.Uncheck;
            }
        }
    }
}
