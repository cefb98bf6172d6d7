/*
 * Exports order line items to Excel from one shared template. Both public entry points call
 * GetFileExcelType with a type string, and it builds its own query for that type. If nothing
 * matches, it returns the bare template. Otherwise it fills worksheet 0 of a working copy from row
 * 2 down and returns it as a MemoryStream. The working copy is deleted whatever the outcome.
 */
using OrderServiceBusiness = GALREVAN.OrderService.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Hepler;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.OrderService.Entities;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Circulate
{
    public class BringExpiredBookService : IBringExpiredBookService
    {
        private readonly OrderServiceBusiness.IOrderLineItemRepository _orderLineItemRepository;
        /// <summary>
        /// The template and the temporary working copies live in an ExportFile folder under the
        /// base directory.
        /// </summary>
        private string _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile");

        public BringExpiredBookService(OrderServiceBusiness.IOrderLineItemRepository orderLineItemRepository)
        {
            _orderLineItemRepository = orderLineItemRepository;
        }

        //GetFileExcelBringBook
        public async Task<MemoryStream> GetFileExcelBringBook(Guid applicationId, OrderServiceBusiness.OrderLineItemQueryModel queryModel)
        {
            return await GetFileExcelType(applicationId, queryModel, "bring-book");
        }

        //GetFileExcelExpiredBook
        public async Task<MemoryStream> GetFileExcelExpiredBook(Guid applicationId, OrderServiceBusiness.OrderLineItemQueryModel queryModel)
        {
            return await GetFileExcelType(applicationId, queryModel, "expired-book");
        }

        //GetFileExcelType
        private async Task<MemoryStream> GetFileExcelType(Guid applicationId, OrderServiceBusiness.OrderLineItemQueryModel queryModel, string type)
        {
            var templateFile = Path.Combine(_folderPath, "TemplateBringExpiredBook.xlsx");
            // Each call gets a working copy of its own, so exports running together do not collide.
            var virtualFile = Path.Combine(_folderPath, $"Virtual_{Guid.NewGuid()}_TemplateBringExpiredBook.xlsx");

            // Starts as an empty page, so lineItems has a value before either branch below assigns
            // it.
            var lineItems = new Framework.Common.Pagination<BaseOrderLineItemEntity>();
            if (type.Equals("bring-book"))
            {
                // A new query is built here, so the caller's object is not changed: only
                // ListTextSearch is taken from it, and a metadata filter keeps line items whose
                // Type field equals borrow as text, at most 999 from page 1.
                lineItems = await _orderLineItemRepository.GetAllAsync(applicationId, new OrderServiceBusiness.OrderLineItemQueryModel
                {
                    CurrentPage = 1,
                    PageSize = 999,
                    MetaDataQueries = new List<Metadata.Models.Query.MetadataFilterQuery>() {
                        new Metadata.Models.Query.MetadataFilterQuery() {
                            CombineOperators = "AND",
                            LinkCombineOperators = "OR",
                            Filters = new List<Metadata.Models.Query.MetadataFilterObject>()
                            {
                                new Metadata.Models.Query.MetadataFilterObject()
                                {
                                    LinkCombineOperators = "OR",
                                    FieldName = "Type",
                                    Compare = new List<Metadata.Models.Query.CompareModel>(){
                                        new Metadata.Models.Query.CompareModel()
                                        {
                                            FieldValues = "borrow",
                                            FieldOperator = "EQ",
                                            DataType = "TEXT"
                                        }
                                    }
                                }
                            }
                        }
                    },
                    ListTextSearch = queryModel.ListTextSearch
                });
            }
            // Expired-book takes OrderStatusObj and ListTextSearch from the caller, with the same
            // 999-item first page and no metadata filter.
            if (type.Equals("expired-book"))
            {
                lineItems = await _orderLineItemRepository.GetAllAsync(applicationId, new OrderServiceBusiness.OrderLineItemQueryModel
                {
                    CurrentPage = 1,
                    PageSize = 999,
                    OrderStatusObj = queryModel.OrderStatusObj,
                    ListTextSearch = queryModel.ListTextSearch
                });
            }

            // A null or empty result returns the untouched template before any working copy
            // exists.
            if (lineItems is null || !lineItems.Content.Any())
            {
                return await ExcelHelper.GetFileTemplate(_folderPath, "TemplateBringExpiredBook.xlsx");
            }

            ExcelFileHandler handler = null;
            try
            {
                File.Copy(templateFile, virtualFile);

                handler = new ExcelFileHandler(virtualFile, FileMode.Open);
                handler.DefaultConfigureExcel();
                var workSheet = handler.GetWorksheet(0);
                BuildWorkSheet(handler, workSheet, lineItems.Content.ToList());

                return await Task.FromResult(handler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Failures are rethrown as ArgumentException, keeping the message and the inner
                // exception.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                // The handler is disposed before the file it opened is deleted.
                handler?.Dispose();

                // Deletes this call's working copy, even on failure.
                File.Delete(virtualFile);
            }
        }

        //BuildWorkSheet
        private void BuildWorkSheet(ExcelFileHandler handler, Syncfusion.XlsIO.IWorksheet workSheet, List<BaseOrderLineItemEntity> lineItems)
        {
            // One centered style is built once and reused for every data cell.
            var styleContentRow = handler.CreateStyleTableRowCenter();

            // Item i goes to row i + 2, for example i = 0 to row 2 and i = 4 to row 6, and columns
            // 1 to 6 are A to F.
            for (int i = 0; i < lineItems.Count; i++)
            {
                for (int j = 1; j <= 6; j++)
                {
                    workSheet.Range[i + 2, j].CellStyle = styleContentRow;
                }

                workSheet.Range[$"A{i + 2}"].Text = lineItems[i].ItemId;
                workSheet.Range[$"B{i + 2}"].Text = lineItems[i].ItemName;
                // The tentacgia and MaPhieu fields are read with GetFieldValue, while
                // ArchiveTypeId in column D uses GetFieldValueTexts.
                workSheet.Range[$"C{i + 2}"].Text = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "tentacgia");
                workSheet.Range[$"D{i + 2}"].Text = ExcelHepler.GetFieldValueTexts(lineItems[i].MetadataContentObjs, "ArchiveTypeId");
                workSheet.Range[$"E{i + 2}"].Text = lineItems[i].CustomerName;
                workSheet.Range[$"F{i + 2}"].Text = ExcelHepler.GetFieldValue(lineItems[i].MetadataContentObjs, "MaPhieu");
            }

            // Row heights are fitted once, after all rows are filled.
            workSheet.UsedRange.AutofitRows();
        }
    }
}
