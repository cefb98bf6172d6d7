namespace GALREVAN.SLibrary.Business.Node.FilenetRecord.Interceptors
{
    /// <summary>
    /// Background job that puts a saved node into the search index.
    /// </summary>
    public class FilenetRecordSearchIndexJob
    {
        public Task IndexAsync(Guid applicationId, Guid nodeId)
        {
            throw new NotImplementedException();
        }
    }
}
