/*
 * Declares a parameterless template producer and a spreadsheet producer over StockQueryModel. This
 * is the same pair of signatures as IExportStockService.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Stock;
using Serilog;
using Syncfusion.XlsIO;
using Dapper;
using GALREVAN.SLibrary.ExcelFlow.Business.Model;

namespace GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory
{
    public interface IExportWarehouseService
    {
        Task<MemoryStream> GetFileTemplate();
        Task<MemoryStream> GetFileExcel(Guid applicationId, StockQueryModel queryModel);
    }
}
