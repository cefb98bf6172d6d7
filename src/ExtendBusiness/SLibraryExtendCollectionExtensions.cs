/*
 * Wires the library module's reporting, Excel export, label printing, cataloging, import/export
 * and metadata services into a Microsoft dependency-injection container. A host calls
 * RegisterSLibraryExtendComponents once while building its service collection. The method first
 * sets the Syncfusion license and then adds every binding with scoped lifetime, so each resolved
 * instance lives for one scope and is shared by everything resolved within that scope. Later
 * registrations of the same interface win when a single instance is resolved. Because of that,
 * where this call sits relative to other module registrations decides which implementations
 * consumers receive.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseContact.Business;
using GALREVAN.BaseContact.Entities;
using GALREVAN.Dictionary.Services;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Utils.Logger;
using GALREVAN.Identity.Business;
using GALREVAN.VelneRenDigitization.ExtendBusiness.Handlers;
using GALREVAN.QRService.ExtendBusiness;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.Business;
using GALREVAN.SLibrary.ExcelFlow.Business;
using GALREVAN.SLibrary.ExcelFlow.Business.Barcode;
using GALREVAN.SLibrary.ExcelFlow.Business.DocumentCategory;
using GALREVAN.SLibrary.ExcelFlow.Business.Report;
using GALREVAN.SLibrary.ExcelFlow.Business.TrackingLog;
using GALREVAN.SLibrary.ExcelFlow.Business.Circulate;
using GALREVAN.SLibrary.Business.Connector;
using GALREVAN.SLibrary.Business.ProcessLineItem;
using GALREVAN.SLibrary.Business.StatusChangeSchedule;
using GALREVAN.SLibrary.ExcelFlow.Business.Stock;
using GALREVAN.SLibrary.ExcelFlow.Business.Cataloging;
using GALREVAN.SLibrary.ExcelFlow.Business.OrderSupplier;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryManagement;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Barcode;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.ExportDocumentSearch;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Contract;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.FileNetRecord;
using GALREVAN.SLibrary.ExtendBusiness.ImportExportNews;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.Report;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SLibrary.ExtendBusiness.NodeExtend;
using GALREVAN.SLibrary.ExtendBusiness.Metadata;
using GALREVAN.Metadata.Models;
using GALREVAN.SLibrary.ExtendBusiness.ImportExport.CategoryToMarc;
using Syncfusion.Licensing;

namespace GALREVAN.SLibrary.ExtendBusiness;

/// <summary>
/// Holds only the extension method; being static and non-generic is what lets the method be called
/// as an extension on IServiceCollection.
/// </summary>
public static class SLibraryExtendCollectionExtensions
{

    /// <summary>
    /// Mutates the passed collection in place and returns nothing, so it cannot be chained. Each
    /// line uses AddScoped rather than a try-add, so calling the method twice adds every binding a
    /// second time instead of skipping ones already present.
    /// </summary>
    public static void RegisterSLibraryExtendComponents(this IServiceCollection services, IConfiguration configuration)
    {

        // The key goes to a static provider, not through the container, so it takes effect
        // process-wide as soon as this line runs. That is before any Excel or report service
        // registered below can be resolved and used.
        SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        services.AddScoped<IEtlLibraryStatisticRepository, EtlLibraryStatisticRepository>();
        services.AddScoped<IEtlLibraryStatisticService, EtlLibraryStatisticService>();

        #region Báo cáo
        // Report and Excel export services are created once per scope, so any state held inside
        // one instance does not carry over into another scope.
        services.AddScoped<IReaderCardService, ReaderCardService>();
        services.AddScoped<ICatalogingExportService, CatalogingExportService>();
        services.AddScoped<ICatalogingReportService, CatalogingReportService>();

        services.AddScoped<IBorrowExcelService, BorrowExcelService>();

        services.AddScoped<IDocumentCategoryService, DocumentCategoryService>();

        services.AddScoped<IReaderBorrowDocumentService, ReaderBorrowDocumentService>();
        services.AddScoped<IReaderViolationService, ReaderViolationService>();
        services.AddScoped<IReaderDepositOrFineService, ReaderDepositOrFineService>();
        services.AddScoped<IReaderQuantityUserService, ReaderQuantityUserService>();
        services.AddScoped<IReaderDocumentUsageService, ReaderDocumentUsageService>();
        services.AddScoped<IReaderInformationServedService, ReaderInformationServedService>();
        services.AddScoped<IReaderMostBorrowService, ReaderMostBorrowService>();
        services.AddScoped<IReaderNotCirculateService, ReaderNotCirculateService>();

        services.AddScoped<ITrackingLogService, TrackingLogService>();

        services.AddScoped<IDocumentAuthorService, DocumentAuthorService>();
        services.AddScoped<IBorrowStatusService, BorrowStatusService>();
        services.AddScoped<IEtlLibraryStatisticService, EtlLibraryStatisticService>();
        services.AddScoped<IExportWarehouseService, ExportWarehouseService>();
        services.AddScoped<IMostBorrowedService, MostBorrowedService>();
        services.AddScoped<IBringExpiredBookService, BringExpiredBookService>();
        services.AddScoped<IBorrowTicketService, BorrowTicketService>();

        services.AddScoped<IOrderSupplierService, OrderSupplierService>();

        services.AddScoped<IDocumentExportService, DocumentExportService>();
        services.AddScoped<IDocumentQuantityService, DocumentQuantityService>();
        services.AddScoped<IMostReadBookByArchiveTypeService, MostReadBookByArchiveTypeService>();

        services.AddScoped<IExportStockService, ExportStockService>();

        services.AddScoped<IInventoryExportService, InventoryExportService>();
        #endregion

        services.AddScoped<IAdditionalManagementService, AdditionalManagementService>();

        // dan nhan
        services.AddScoped<ILibraryBarcode, LibraryBarcode>();
        services.AddScoped<ILabelPrintTemplateRepository, LabelPrintTemplateRepository>();
        services.AddScoped<ILabelPrintTemplateService, LabelPrintTemplateService>();

        // for bin loc map
        services.AddScoped<INodeExtendService, NodeExtendService>();

        // for book processing
        services.AddScoped<IStatusChangeLineItemsService, StatusChangeLineItemsService>();
        services.AddScoped<IProcessLineItemsService, ProcessLineItemsService>();
        // Bound to its concrete class with no interface, so consumers must ask the container for
        // LibraryReturnService itself to receive it.
        services.AddScoped<LibraryReturnService>();


        // Category management
        services.AddScoped<ICategoryManagementService, CategoryManagementService>();

        services.AddScoped<ILibraryMarcFactory, LibraryMarcFactory>();

        // register LibraryReportService
        services.AddScoped<ILibraryReportService, LibraryReportService>();
        services.AddScoped<ILibraryStatisticService, LibraryStatisticService>();
        // The interface is written with its full namespace so that the QR service's barcode
        // interface, and not a same-named type from another imported namespace, is the one bound
        // to ExtendBarcodeService.
        services.AddScoped<GALREVAN.QRService.ExtendBusiness.IBarcodeService, ExtendBarcodeService>();

        //Document search
        services.AddScoped<IExportDocumentNodeSearchService, ExportDocumentNodeSearchService>();
        // Contract
        services.AddScoped<ILibraryContract, LibraryContract>();

        // FileNet
        services.AddScoped<IImportFileNetRecordService, ImportFileNetRecordService>();

        // Export/Import News, articles, reports
        services.AddScoped<ILibraryNodeImportExportService, LibraryNodeImportExportService>();

        // Registered here after any earlier binding of the same interface in the host, this
        // implementation is the one handed out when a single IFilePathProvider is injected.
        services.AddScoped<IFilePathProvider, FilePathProvider>();
        // The metadata repository interface is bound to the extended repository. The same
        // later-registration-wins rule applies here: if the metadata module registers its own
        // repository after this method runs, that later one replaces this binding for
        // single-instance injection.
        services.AddScoped<IMetadataRepository, MetadataRepositoryExtend>();
    }
}
