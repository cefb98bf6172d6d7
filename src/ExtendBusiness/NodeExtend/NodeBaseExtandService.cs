/*
 * Extends the base node service so that saving a node first strips duplicated metadata fields,
 * except on nodes whose type matches FILENET_RECORD. It then fills derived node information, runs
 * the ordered before-save interceptors, persists the node and runs the ordered after-save
 * interceptors. When asked, it also snapshots work content before and after the write. The save
 * returns the node re-read through FindAsync rather than the repository's result. A separate
 * lookup lists nodes by id and writes its elapsed time to the console.
 */
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Metadata.Common.Validators;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;


namespace GALREVAN.SLibrary.ExtendBusiness.NodeExtend
{
    public class NodeBaseExtandService : NodeService
    {
        private readonly INodeRepository _nodeRepository;
        /// <summary>
        /// Compared case-insensitively against node.Type; matching nodes keep their metadata
        /// exactly as stored.
        /// </summary>
        public const string FILENET_RECORD = "filenet-record";
        private readonly IWorkContentService _workContentService;
        private readonly IFileRepository _fileRepository;
        private readonly IPermissionValidatorResolver _permissionValidatorResolver;
        protected readonly IEnumerable<INodeBeforeSavedInterceptor> _nodeBeforeSavedInterceptors;
        protected readonly IEnumerable<INodeAfterSavedInterceptor> _nodeAfterSavedInterceptors;
        protected readonly IEnumerable<GALREVAN.FileManagementService.Business.Nodes.Interceptors.INodeAfterDeletedInterceptor> _nodeAfterDeletedInterceptors;
        protected readonly IEnumerable<GALREVAN.FileManagementService.Business.Nodes.Interceptors.INodeBeforeDeletedInterceptor> _nodeBeforeDeletedInterceptors;
        public NodeBaseExtandService(FileSettings fileSettings, INodeRepository nodeRepository, IWorkContentService workContentService, IFileRepository fileRepository, IPermissionValidatorResolver permissionValidatorResolver, IEnumerable<INodeBeforeSavedInterceptor> nodeBeforeSavedInterceptors, IEnumerable<INodeAfterSavedInterceptor> nodeAfterSavedInterceptors, IEnumerable<GALREVAN.FileManagementService.Business.Nodes.Interceptors.INodeAfterDeletedInterceptor> nodeAfterDeletedInterceptors, IEnumerable<GALREVAN.FileManagementService.Business.Nodes.Interceptors.INodeBeforeDeletedInterceptor> nodeBeforeDeletedInterceptors) : base(fileSettings, nodeRepository, workContentService, fileRepository, permissionValidatorResolver, nodeBeforeSavedInterceptors, nodeAfterSavedInterceptors, nodeAfterDeletedInterceptors, nodeBeforeDeletedInterceptors)
        {
            _nodeRepository = nodeRepository;
            _permissionValidatorResolver = permissionValidatorResolver;
            _workContentService = workContentService;
            _fileRepository = fileRepository;
            _nodeBeforeSavedInterceptors = nodeBeforeSavedInterceptors;
            _nodeAfterSavedInterceptors = nodeAfterSavedInterceptors;
            _nodeAfterDeletedInterceptors = nodeAfterDeletedInterceptors;
            _nodeBeforeDeletedInterceptors = nodeBeforeDeletedInterceptors;
        }
        /// <summary>
        /// Mutates the given nodes in place and returns nothing; a null sequence is a no-op.
        /// </summary>
        protected override void ValidateMetadataOfNodes(IEnumerable<NodeEntity> nodes)
        {
            if (nodes == null)
            {
                return;
            }

            // Remove duplicated metadata fields
            foreach (var node in nodes)
            {
                // If FileNet record, keep metadata unchanged to avoid impacting imported data
                if (string.Equals(node.Type, FILENET_RECORD, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Each metadata object is replaced by whatever DistrictMetaFields returns and is
                // touched only when non-null, so a null field stays null.
                if (node.MetadataContentObj != null)
                {
                    node.MetadataContentObj = MetaFieldValidator.DistrictMetaFields(node.MetadataContentObj);
                }
                if (node.MetadataObj != null)
                {
                    node.MetadataObj = MetaFieldValidator.DistrictMetaFields(node.MetadataObj);
                }
            }
        }
        public override async Task<NodeFullResponseModel> SaveAsync(Guid applicationId, NodeEntity nodeEntity, bool getAncestors, bool createNewWorkContentVersion, RequestUser actor)
        {
            // 1. remove duplicated metadata fields
            ValidateMetadataOfNodes(new[] { nodeEntity });

            // 2. Fill node information (path, content type...)
            await FillNodeInfo(applicationId, nodeEntity, actor);

            // The node's own CreatedByUserId wins over the caller's id; this id goes to work
            // content and the repository save, while interceptors still receive the whole actor.
            var actorId = nodeEntity.CreatedByUserId ?? actor.UserId;
            // 3. Find current state if any for the node
            var currentNode = await _nodeRepository.FindAsync(applicationId, nodeEntity.Id);

            // 4. If requested, create new work content version before persisting
            if (createNewWorkContentVersion && currentNode != null)
            {
                // Skipped for new nodes since there is no prior state; the third argument is false
                // here and true in the post-save call.
                await SaveWorkContent(applicationId, new[] { currentNode }, false, actorId);
            }

            if (_nodeBeforeSavedInterceptors != null && _nodeBeforeSavedInterceptors.Any())
            {
                // Interceptors run one at a time in ascending Order, each awaited before the next,
                // so a later one sees any change an earlier one made to nodeEntity; a throw here
                // stops the save before the repository is called.
                foreach (var interceptor in _nodeBeforeSavedInterceptors.OrderBy(x => x.Order))
                {
                    await interceptor.Intercept(applicationId, currentNode, nodeEntity, actor);
                }
            }

            // res is the persisted entity; the after-save interceptors and the post-save snapshot
            // use it rather than the input entity.
            var res = await _nodeRepository.SaveAsync(applicationId, nodeEntity, actorId);

            if (_nodeAfterSavedInterceptors != null && _nodeAfterSavedInterceptors.Any())
            {
                foreach (var interceptor in _nodeAfterSavedInterceptors.OrderBy(x => x.Order))
                {
                    await interceptor.Intercept(applicationId, currentNode, res, actor);
                }
            }

            // 6. If requested, create new work content version after successful save
            if (createNewWorkContentVersion)
            {
                // Unlike the pre-save snapshot, this runs for new nodes too.
                await SaveWorkContent(applicationId, new[] { res }, true, actorId);
            }

            // 7. Return full node view for client
            return await FindAsync(applicationId, string.Empty, res.Id, getAncestors, actor);
        }
        public async Task<IEnumerable<NodeEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // With null ids the count prints as empty; otherwise ids is enumerated here and again
            // by the repository.
            Console.WriteLine($"[PERF-NODE-SERVICE] ListByIdsAsync START for {ids?.Count()} ids");

            var res = await _nodeRepository.ListByIdsAsync(applicationId, ids);

            sw.Stop();
            Console.WriteLine($"[PERF-NODE-SERVICE] ListByIdsAsync _nodeRepository.ListByIdsAsync executed in {sw.ElapsedMilliseconds}ms");

            return res;
        }
    }



}
