/*
 * Declares the asynchronous contract that turns an application id and an intake query model into
 * an Excel workbook held in a memory stream.
 */
using Hangfire.Server;
using GALREVAN.Framework.Business;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucNhapKho;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Cataloging.WarehouseIntake
{
    public interface IWarehouseIntakeReportService
    {
        Task<MemoryStream> ExportFileExcelWarehouseIntakeAsync(
            Guid applicationId,
            DanhMucNhapKhoQueryModel queryModel);
    }
}
