/*
 * Runs the variant catalog and warehouse intake Excel exports as Hangfire background jobs and
 * serves the results to the user who queued them. Enqueue builds a job that calls back into this
 * interface. EnqueueJob then stores the owner and status as job parameters before releasing the
 * job to the library-reports queue. On a worker, RunExportAsync writes the export to a file and
 * records its path, name and status in the same parameters. GetStatus, GetFile and DeleteFile read
 * these parameters and the file only after EnsureOwner has checked the caller.
 */
using System.Linq.Expressions;
using Hangfire;
using Hangfire.Common;
using Hangfire.Server;
using Hangfire.States;
using GALREVAN.Framework.Business;
using GALREVAN.VelneRenDigitization.ExtendBusiness.Handlers;
using GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Cataloging.VariantCatalog;
using GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Cataloging.WarehouseIntake;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucNhapKho;
using GALREVAN.SLibrary.ExtendBusiness.Models.DanhMucSoDangKyCaBiet;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Jobs;

public class LibraryReportJobService : ILibraryReportJobService
{
    public const string QueueName = "library-reports";
    private readonly IBackgroundJobClient _jobs;
    private readonly IVariantCatalogReportService _variantCatalogReportService;
    private readonly IFilePathProvider _filePathProvider;
    private readonly IWarehouseIntakeReportService _warehouseIntakeReportService;

    public LibraryReportJobService(
        IBackgroundJobClient jobs,
        IVariantCatalogReportService variantCatalogReportService,
        IFilePathProvider filePathProvider,
        IWarehouseIntakeReportService warehouseIntakeReportService)
    {
        _jobs = jobs;
        _variantCatalogReportService = variantCatalogReportService;
        _filePathProvider = filePathProvider;
        _warehouseIntakeReportService = warehouseIntakeReportService;
    }

    public string Enqueue(Guid applicationId, Guid userId, DanhMucSoDangKyCaBietQueryModel query, string fileName)
    {
        var job = Job.FromExpression<ILibraryReportJobService>(service =>
            service.RunAsync(null, applicationId, query, fileName));

        return EnqueueJob(userId, job);
    }

    public string Enqueue(Guid applicationId, Guid userId, DanhMucNhapKhoQueryModel query, string fileName)
    {
        var job = Job.FromExpression<ILibraryReportJobService>(service =>
            service.RunWarehouseIntakeAsync(null, applicationId, query, fileName));

        return EnqueueJob(userId, job);
    }

    private string EnqueueJob(Guid userId, Job job)
    {
        // The job is created scheduled and enqueued only after OwnerId and Status are set, so no
        // worker reads it before they exist or has its Processing status overwritten.
        var jobId = _jobs.Create(job, new ScheduledState(TimeSpan.FromDays(1)));
        SetParameter(jobId, "OwnerId", userId.ToString());
        SetParameter(jobId, "Status", "Queued");
        // The change applies only while the job is still in the Scheduled state, which is passed
        // as the expected state.
        _jobs.ChangeState(jobId, new EnqueuedState(QueueName), ScheduledState.StateName);
        return jobId;
    }

    public Task RunAsync(
        PerformContext? context,
        Guid applicationId,
        DanhMucSoDangKyCaBietQueryModel query,
        string fileName)
        => RunExportAsync(context, applicationId, fileName,
            () => _variantCatalogReportService.ExportFileExcelVariantCatalogAsync(applicationId, query));

    public Task RunWarehouseIntakeAsync(
        PerformContext? context,
        Guid applicationId,
        DanhMucNhapKhoQueryModel query,
        string fileName)
        => RunExportAsync(context, applicationId, fileName,
            () => _warehouseIntakeReportService.ExportFileExcelWarehouseIntakeAsync(applicationId, query));

    private async Task RunExportAsync(
        PerformContext? context,
        Guid applicationId,
        string fileName,
        Func<Task<MemoryStream>> export)
    {
        // Every job parameter read or written later is keyed by this id, the same one that Enqueue
        // returned to the caller.
        var jobId = context!.BackgroundJob.Id;
        string? filePath = null;
        SetParameter(jobId, "Status", "Processing");

        try
        {
            using var content = await export();
            // Path.GetFileName keeps only the last segment of the supplied name and puts the job
            // id in front of it. For example, job 42 with reports/list.xlsx gives 42_list.xlsx.
            filePath = _filePathProvider.GetFilePath(applicationId, $"{jobId}_{Path.GetFileName(fileName)}");
            content.Position = 0;
            await using (var output = File.Create(filePath))
            {
                await content.CopyToAsync(output);
            }
            // Status becomes Completed only after the file is closed and its path and name are
            // stored, and GetFile relies on this order.
            SetParameter(jobId, "FilePath", filePath);
            SetParameter(jobId, "FileName", fileName);
            SetParameter(jobId, "Status", "Completed");
        }
        catch (Exception error)
        {
            // filePath is still null if the export itself threw, so a partial file is removed only
            // when one may have been created.
            if (filePath != null && File.Exists(filePath)) File.Delete(filePath);
            SetParameter(jobId, "Error", error.Message);
            SetParameter(jobId, "Status", "Failed");
            // Rethrowing lets Hangfire move the job to its Failed state, which GetStatus checks
            // before the Status parameter.
            throw;
        }
    }

    public LibraryReportJobStatus GetStatus(string jobId, RequestUser actor)
    {
        EnsureOwner(jobId, actor);

        using var connection = JobStorage.Current.GetConnection();
        var state = connection.GetJobData(jobId)?.State;
        // A Failed Hangfire state wins over the Status parameter. Otherwise the parameter is used,
        // then the Hangfire state name, then Unknown when neither exists.
        var status = state == FailedState.StateName
            ? state
            : connection.GetJobParameter(jobId, "Status") ?? state ?? "Unknown";

        return new LibraryReportJobStatus(status, connection.GetJobParameter(jobId, "Error"));
    }

    public LibraryReportJobFile GetFile(string jobId, RequestUser actor)
    {
        EnsureOwner(jobId, actor);

        using var connection = JobStorage.Current.GetConnection();
        if (connection.GetJobParameter(jobId, "Status") != "Completed") throw new InvalidOperationException("Báo cáo chưa hoàn thành.");
        if (connection.GetJobParameter(jobId, "FileDeleted") == "true") throw new FileNotFoundException("File báo cáo đã được xóa. Vui lòng xuất lại báo cáo.");
        var filePath = connection.GetJobParameter(jobId, "FilePath") ?? throw new FileNotFoundException("Không tìm thấy file báo cáo.");
        // When no name was stored, the name of the file on disk is used, and that name carries the
        // job id prefix.
        var fileName = connection.GetJobParameter(jobId, "FileName") ?? Path.GetFileName(filePath);
        // The returned stream keeps the file open, so the caller must dispose it.
        return new LibraryReportJobFile(File.OpenRead(filePath), fileName);
    }

    public void DeleteFile(string jobId, RequestUser actor)
    {
        EnsureOwner(jobId, actor);

        using var connection = JobStorage.Current.GetConnection();
        // A repeated delete returns early without an error, so this call can be made more than
        // once.
        if (connection.GetJobParameter(jobId, "FileDeleted") == "true") return;
        if (connection.GetJobParameter(jobId, "Status") != "Completed") throw new InvalidOperationException("Báo cáo chưa hoàn thành.");
        var filePath = connection.GetJobParameter(jobId, "FilePath");
        if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath)) File.Delete(filePath);
        // The flag is set even if the file was already gone, so GetFile then reports the file as
        // deleted instead of failing to open it.
        SetParameter(jobId, "FileDeleted", "true");
    }

    private static void EnsureOwner(string jobId, RequestUser actor)
    {
        using var connection = JobStorage.Current.GetConnection();
        if (connection.GetJobData(jobId) == null) throw new KeyNotFoundException("Không tìm thấy công việc xuất báo cáo.");
        // Super users skip the owner check. Other users must match the OwnerId stored by
        // EnqueueJob, compared as the string form of their Guid.
        if (!actor.IsSuperUser && connection.GetJobParameter(jobId, "OwnerId") != actor.UserId.ToString())
        {
            throw new UnauthorizedAccessException("Bạn không có quyền truy cập báo cáo này.");
        }
    }

    private static void SetParameter(string jobId, string name, string value)
    {
        using var connection = JobStorage.Current.GetConnection();
        connection.SetJobParameter(jobId, name, value);
    }
}
