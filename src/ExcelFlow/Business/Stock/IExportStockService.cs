/*
 * Declares a parameterless template producer and a spreadsheet producer that takes an application
 * id and a StockQueryModel.
 */
using GALREVAN.SLibrary.ExcelFlow.Business.Model;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Stock;

public interface IExportStockService
{
    Task<MemoryStream> GetFileTemplate();
    Task<MemoryStream> GetFileExcel(
        Guid applicationId,
        StockQueryModel queryModel);
}
