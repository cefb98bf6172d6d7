/*
 * Builds Excel exports of borrow orders for an application. Both public entry points call
 * GetFileExcel with a type string. It loads the users and the first page of up to 999 "borrow"
 * order groups. If nothing matches, it returns the bare template. Otherwise it copies the template
 * to a working file, fills worksheet 0 from row 2 down with the matching builder, and returns the
 * saved workbook as a MemoryStream.
 */
using OrderServiceBusiness = GALREVAN.OrderService.Business;
using OrderServiceEntities = GALREVAN.OrderService.Entities;
using IdentityServiceBusiness = GALREVAN.Identity.Business.Services;
using IdentityServiceEntities = GALREVAN.Identity.DB.Entities;
using ImportExportHepler = GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate
{
    public class BorrowTicketService : IBorrowTicketService
    {
        private readonly OrderServiceBusiness.IOrderService _orderService;
        private readonly IdentityServiceBusiness.IUserRepository _userRepository;

        /// <summary>
        /// Templates are read from, and working copies written to, an ExportFile folder under the
        /// application's base directory.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");
        public BorrowTicketService(OrderServiceBusiness.IOrderService orderService, IdentityServiceBusiness.IUserRepository userRepository)
        {
            _orderService = orderService;
            _userRepository = userRepository;
        }

        //GetFileExcelHistoryBorrow
        public async Task<MemoryStream> GetFileExcelHistoryBorrow(Guid applicationId, OrderServiceBusiness.BaseOrderQueryModel queryModel)
        {
            return await GetFileExcel(applicationId, queryModel, "history-borrow");
        }

        //GetFileExcelBorrowTicket
        public async Task<MemoryStream> GetFileExcelBorrowTicket(Guid applicationId, OrderServiceBusiness.BaseOrderQueryModel queryModel)
        {
            return await GetFileExcel(applicationId, queryModel, "borrow-ticket");
        }

        //GetFileExcel
        public async Task<MemoryStream> GetFileExcel(Guid applicationId, OrderServiceBusiness.BaseOrderQueryModel queryModel, string type)
        {
            // The application's full user list is loaded here; only the history-borrow sheet reads
            // it, to turn user ids into names.
            var users = await _userRepository.ListAllAsync(applicationId);

            var templateFile = "";
            var virtualFile = "";

            // These assignments change the caller's query object itself: page 1, 999 per page and
            // type borrow, so at most 999 order groups reach the sheet whatever paging the caller
            // asked for.
            queryModel.CurrentPage = 1;
            queryModel.PageSize = 999;
            queryModel.Type = "borrow";

            var orderGroups = await _orderService.GetAllAsync(applicationId, queryModel);

            // The type string picks the template; a null or empty result returns the untouched
            // template from ExcelHelper.GetFileTemplate before any working copy is made.
            switch (type)
            {
                case "borrow-ticket":
                    templateFile = Path.Combine(_folderPath, "TemplateBorrowTicket.xlsx");
                    virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBorrowTicket.xlsx");
                    if (orderGroups is null || !orderGroups.Content.Any())
                    {
                        return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateBorrowTicket.xlsx");
                    }
                    break;
                case "history-borrow":
                    templateFile = Path.Combine(_folderPath, "TemplateHistoryBorrow.xlsx");
                    virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateHistoryBorrow.xlsx");
                    if (orderGroups is null || !orderGroups.Content.Any())
                    {
                        return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateHistoryBorrow.xlsx");
                    }
                    break;
            }

            ImportExportHepler.ExcelFileHandler handler = null;
            try
            {
                // Each call copies the template to a working file of its own name, so concurrent
                // exports of the same kind do not meet.
                File.Copy(templateFile, virtualFile);

                handler = new ImportExportHepler.ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0);

                switch (type)
                {
                    case "borrow-ticket":
                        BuildWorkSheetBorrowTicket(handler, workSheet, orderGroups.Content.ToList());
                        break;
                    case "history-borrow":
                        BuildWorkSheetHistoryBorrow(handler, workSheet, orderGroups.Content.ToList(), users.ToList());
                        break;
                }

                // SaveMemoryStream returns its result directly; Task.FromResult only wraps it for
                // the async signature.
                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Any failure, including a missing template in File.Copy, reaches the caller as an
                // ArgumentException with the original message and the original exception as inner.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler opened the working copy, and it is disposed before that copy is
                // deleted.
                handler?.Dispose();

                // Runs even after a failed copy, removing this call's working copy.
                File.Delete(virtualFile);
            }
        }

        //Tạo form dữ liệu BorrowTicket
        private void BuildWorkSheetBorrowTicket(ImportExportHepler.ExcelFileHandler handler, Syncfusion.XlsIO.IWorksheet workSheet, List<OrderServiceEntities.Interfaces.IOrderGroup> orderGroups)
        {
            // One centered style is created once and shared by every data cell.
            var styleContentRow = handler.CreateStyleTableRowCenter();

            // Order group i is written to row i + 2, so i = 0 lands on row 2 and i = 3 on row 5;
            // columns 1 to 7 below are A to G.
            for (int i = 0; i < orderGroups.Count; i++)
            {
                for (int j = 1; j <= 7; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = styleContentRow;
                }

                workSheet.Range[$"A{i + 2}"].Text = orderGroups[i].OrderNumber;
                // The SoThe field here and the Line1 text in column D both come from the group's
                // first address.
                workSheet.Range[$"B{i + 2}"].Text = ImportExportHepler.ExcelHepler.GetFieldValueTexts(orderGroups[i].Addresses.ToList().FirstOrDefault().MetadataContentObjs, "SoThe");
                workSheet.Range[$"C{i + 2}"].Text = orderGroups[i].CustomerName;
                workSheet.Range[$"D{i + 2}"].Text = orderGroups[i].Addresses.ToList().FirstOrDefault().Line1;
                // An empty NgayMuon value gives an empty cell; otherwise it is parsed with
                // DateTime.Parse under the current culture and rewritten as dd/MM/yyyy.
                workSheet.Range[$"E{i + 2}"].Text = string.IsNullOrEmpty(ImportExportHepler.ExcelHepler.GetFieldValue(orderGroups[i].MetadataContentObjs, "NgayMuon"))
                                            ? "" : DateTime.Parse(ImportExportHepler.ExcelHepler.GetFieldValue(orderGroups[i].MetadataContentObjs, "NgayMuon")).ToString("dd/MM/yyyy");
                workSheet.Range[$"F{i + 2}"].Text = orderGroups[i].CustomTermEndDate is null ? "" : orderGroups[i].CustomTermEndDate?.ToString("dd/MM/yyyy");
                workSheet.Range[$"G{i + 2}"].Text = ExcelHelper.ConvertOrderStatusString(orderGroups[i].StatusEnumObj);
            }

            // Row heights are fitted once, after every row has been written.
            workSheet.UsedRange.AutofitRows();
        }

        //Tạo form dữ liệu HistoryBorrow
        private void BuildWorkSheetHistoryBorrow(ImportExportHepler.ExcelFileHandler handler, Syncfusion.XlsIO.IWorksheet workSheet, List<OrderServiceEntities.Interfaces.IOrderGroup> orderGroups, List<IdentityServiceEntities.IdmUser> users)
        {
            var styleContentRow = handler.CreateStyleTableRowCenter();

            for (int i = 0; i < orderGroups.Count; i++)
            {
                // Style and text are set cell by cell here, over columns A to E only.
                workSheet.Range[$"A{i + 2}"].CellStyle = styleContentRow;
                workSheet.Range[$"A{i + 2}"].Text = orderGroups[i].OrderNumber;

                workSheet.Range[$"B{i + 2}"].CellStyle = styleContentRow;
                // The creator and last-modifier ids become a Guid through their string form and
                // are looked up in the list loaded at the start of GetFileExcel.
                workSheet.Range[$"B{i + 2}"].Text = GetUserNameById(users, Guid.Parse(orderGroups[i].CreatedByUserId.ToString()));

                workSheet.Range[$"C{i + 2}"].CellStyle = styleContentRow;
                workSheet.Range[$"C{i + 2}"].Text = GetUserNameById(users, Guid.Parse(orderGroups[i].LastModifiedByUserId.ToString()));

                workSheet.Range[$"D{i + 2}"].CellStyle = styleContentRow;
                // A null creation or modification date leaves the cell empty.
                workSheet.Range[$"D{i + 2}"].Text = orderGroups[i].CreatedOnDate is null ? "" : orderGroups[i].CreatedOnDate?.ToString("dd/MM/yyyy");

                workSheet.Range[$"E{i + 2}"].CellStyle = styleContentRow;
                workSheet.Range[$"E{i + 2}"].Text = orderGroups[i].LastModifiedOnDate is null ? "" : orderGroups[i].LastModifiedOnDate?.ToString("dd/MM/yyyy");
            }

            workSheet.UsedRange.AutofitRows();
        }

        //GetUserName
        public string GetUserNameById(List<IdentityServiceEntities.IdmUser> users, Guid userId)
        {
            // An id missing from the user list, e.g. a deleted user, gives an empty name.
            var user = users.Where(x => x.Id == userId).FirstOrDefault();

            // The lookup is a linear scan per call, so each row costs one pass over the user list;
            // a null Name also gives an empty string.
            return user?.Name ?? "";
        }
    }
}
