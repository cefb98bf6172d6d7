/*
 * Contract for building Excel content as in-memory streams: one from a stock-move query, one for a
 * single stock export by id, and one for a book export minutes record by id for a requesting user.
 */
using GALREVAN.BaseContact.Business;
using GALREVAN.Framework.Business;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using System;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExcelFlow.Business
{
    public interface IInventoryExportService
    {
        Task<MemoryStream> GetFileExcelStockImport(Guid applicationId, StockMoveQueryModel queryModel);

        Task<MemoryStream> GetFileExcelStockExportDetail(Guid applicationId, Guid id);

        Task<MemoryStream> GetFileExcelBookExportMinutesDetail(Guid applicationId, Guid id, RequestUser actor);
    }
}
