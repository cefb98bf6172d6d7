/*
 * Registers implementations for the services the library modules use, each under its own
 * interface. Almost all are scoped, so the container makes one instance per scope. Each interface
 * is registered once, so no registration here replaces another.
 */
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Dictionary.SystemParameters.Business;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.SearchServices;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;
using GALREVAN.OrderService.Business;
using GALREVAN.SearchService.Business;
using GALREVAN.SLibrary.Business.Interceptors;
using GALREVAN.SLibrary.Business.Node.FilenetRecord.Interceptors;
using GALREVAN.SLibrary.Business.SearchServices;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Stock.StockMove;

/// <summary>
/// Registers the implementations of the maker's modules and of SLibrary's own parts that the services of
/// <c>RegisterSLibraryExtendComponents</c> take.
/// </summary>
public static class MakerServices
{
    public static void Register(IServiceCollection services)
    {
        services.AddScoped<IOrderService, OrderGroupService>();
        services.AddScoped<IOrderLineItemRepository, OrderLineItemRepository>();
        services.AddScoped<IOrderLineItemService, OrderLineItemService>();
        services.AddScoped<IOrderPaymentRepository, OrderPaymentRepository>();
        services.AddScoped<INodeService, NodeService>();
        services.AddScoped<INodeRepository, NodeRepository>();
        services.AddScoped<INodeBaseService, NodeBaseService>();
        services.AddScoped<IFileSearchService, FileSearchService>();
        // ISearchService resolves to SearchDocumentService, which takes the
        // IElasticSearchSettingResolver registered below.
        services.AddScoped<ISearchService, SearchDocumentService>();
        // These four stock services take SLibraryDbContext in their constructors, so they resolve
        // only where the container also provides that context.
        services.AddScoped<IStockMoveService, StockMoveService>();
        services.AddScoped<IStockInventoryService, StockInventoryService>();
        services.AddScoped<IStockInventoryServiceV2, StockInventoryServiceV2>();
        services.AddScoped<IStockInventoryLineRepository, StockInventoryLineRepository>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IBaseCategoryService, BaseCategoryService>();
        services.AddScoped<IBaseCategoryRepository, BaseCategoryRepository>();
        services.AddScoped<ISequenceService, SequenceService>();
        services.AddScoped<IResPartnerService, ResPartnerService>();
        services.AddScoped<ISysParamService, SysParamService>();
        // Singleton: one resolver for the whole application lifetime, shared by the scoped
        // services that take it, such as SearchDocumentService. Nothing it depends on may be
        // scoped.
        services.AddSingleton<IElasticSearchSettingResolver, ElasticSearchSettingResolver>();
        services.AddScoped<ILoggingBeforeExportExcelNodeInterceptor, LoggingBeforeExportExcelNodeInterceptor>();
        services.AddScoped<ILibrarySearchService, LibrarySearchService>();
        // Registered as its own class with no interface, so callers resolve it by
        // FilenetRecordSearchIndexJob itself.
        services.AddScoped<FilenetRecordSearchIndexJob>();
    }
}
