/*
 * Declares the asynchronous contract that turns an application id and a catalog query model into
 * an Excel workbook held in a memory stream.
 */
using Hangfire.Server;
using GALREVAN.Framework.Business;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucSoDangKyCaBiet;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Cataloging.VariantCatalog
{
    public interface IVariantCatalogReportService
    {
        Task<MemoryStream> ExportFileExcelVariantCatalogAsync(
            Guid applicationId,
            DanhMucSoDangKyCaBietQueryModel queryModel);
    }
}
