/*
 * Saves metadata by checking field names, running before-save interceptors on each entry, calling
 * the repository, then passing the result and the affected node ids to the inherited after-save
 * step. The single-node save works on fresh clones with new ids. The batch save works on the
 * caller's own entities, giving ids only to those that lack one. Both paths throw before any
 * interceptor or repository call when an entry has a null or empty field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Interceptors;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common.Extensions;

namespace GALREVAN.SLibrary.ExtendBusiness.Metadata
{
    public class MetadataExtendService : MetadataService
    {
        /// <summary>
        /// Kept here as well as passed to the base constructor, so the overrides can call the
        /// repositories directly.
        /// </summary>
        private readonly IMetadataRepository _metadataRepository;
        private readonly INodeRepository _nodeRepository;

        /// <summary>
        /// The null initializers are always replaced by the constructor; the null checks in the
        /// save paths cover a null sequence being injected.
        /// </summary>
        protected readonly IEnumerable<IMetadataAfterSavedInterceptor> MetadataAfterSavedInterceptors = null;
        protected readonly IEnumerable<IMetadataAfterDeletedInterceptor> MetadataAfterDeletedInterceptors = null;
        protected readonly IEnumerable<IMetadataBeforeSavedInterceptor> MetadataBeforeSavedInterceptors = null;
        public MetadataExtendService(IMetadataRepository metadataRepository,
            INodeRepository nodeRepository,
            IEnumerable<IMetadataAfterSavedInterceptor> metadataAfterSavedInterceptors,
            IEnumerable<IMetadataAfterDeletedInterceptor> metadataAfterDeletedInterceptors,
            IEnumerable<IMetadataBeforeSavedInterceptor> metadataBeforeSavedInterceptors)
            : base(metadataRepository, nodeRepository, metadataAfterSavedInterceptors, metadataAfterDeletedInterceptors, metadataBeforeSavedInterceptors)
        {
            _metadataRepository = metadataRepository;
            _nodeRepository = nodeRepository;
            MetadataAfterSavedInterceptors = metadataAfterSavedInterceptors;
            MetadataAfterDeletedInterceptors = metadataAfterDeletedInterceptors;
            MetadataBeforeSavedInterceptors = metadataBeforeSavedInterceptors;
        }

        /// <summary>
        /// The caller's entries are never changed: interceptors and the repository receive clones,
        /// each with this node, flag, application and a new id.
        /// </summary>
        public override async Task<IEnumerable<MetadataEntity>> SaveAsync(Guid applicationId, Guid nodeId, bool isMetadataContent, IEnumerable<MetadataEntity> metadataEntities, RequestUser actor)
        {
            var metadataList = BuildMetadataList(applicationId, nodeId, isMetadataContent, metadataEntities);
            // As on the batch path, an empty field name stops the save before anything runs, and
            // before-save interceptors run on each built entry before the repository saves it.
            if (metadataList.Any(x => string.IsNullOrEmpty(x.MetaFieldName)))
            {
                throw new ArgumentException("Message_MetaFieldNameNotNullOrEmpty");
            }

            if (MetadataBeforeSavedInterceptors != null && MetadataBeforeSavedInterceptors.Any())
            {
                foreach (var metadataBeforeSave in metadataList)
                {
                    // Runs interceptors in ascending Order, re-sorted for each entry; interceptors
                    // with equal Order keep their registration order because OrderBy is stable.
                    foreach (var interceptor in MetadataBeforeSavedInterceptors.OrderBy(x => x.Order))
                    {
                        await interceptor.Intercept(applicationId, metadataBeforeSave, actor);
                    }
                }
            }

            var res = await _metadataRepository.SaveAsync(applicationId, nodeId, isMetadataContent, metadataList);
            // The single target node is wrapped in a one-element array to match the after-save
            // signature shared with the batch path.
            await AfterSavedInterceptor(applicationId, new[] { nodeId }, res, actor);
            return res;
        }

        /// <summary>
        /// Unlike the single-node path, entities are changed in place. If a later entry has an
        /// empty field name, earlier entries may already have new ids when the exception is thrown.
        /// </summary>
        public override async Task<IEnumerable<MetadataEntity>> SaveAsync(Guid applicationId, IEnumerable<MetadataEntity> metadataEntities, RequestUser actor)
        {
            // Collects each node once for the after-save step; entries on nodes A, A and B give
            // the set {A, B}.
            var nodeIdsDistinct = new HashSet<Guid>();
            foreach (var m in metadataEntities)
            {
                if (string.IsNullOrEmpty(m.MetaFieldName))
                {
                    throw new ArgumentException("Message_MetaFieldNameNotNullOrEmpty");
                }

                nodeIdsDistinct.Add(m.NodeId);

                // Only an empty id is replaced, so ids the caller supplies survive into the
                // repository save.
                if (m.Id == Guid.Empty)
                {
                    m.Id = Guid.NewGuid();
                }

            }

            if (MetadataBeforeSavedInterceptors != null && MetadataBeforeSavedInterceptors.Any())
            {
                foreach (var metadataBeforeSave in metadataEntities)
                {
                    foreach (var interceptor in MetadataBeforeSavedInterceptors.OrderBy(x => x.Order))
                    {
                        await interceptor.Intercept(applicationId, metadataBeforeSave, actor);
                    }
                }
            }

            var res = await _metadataRepository.SaveAsync(applicationId, metadataEntities);
            await AfterSavedInterceptor(applicationId, nodeIdsDistinct, res, actor);
            return res;
        }

        private List<MetadataEntity> BuildMetadataList(Guid applicationId, Guid nodeId, bool isMetadataContent, IEnumerable<MetadataEntity> metadataEntities)
        {
            return BuildMetadataList(applicationId, new[] { nodeId }, isMetadataContent, metadataEntities);
        }
        /// <summary>
        /// Wraps one entity in an array so it can be copied onto several nodes.
        /// </summary>
        private List<MetadataEntity> BuildMetadataList(Guid applicationId, IEnumerable<Guid> nodeIds, bool isMetadataContent, MetadataEntity metadataEntity)
        {
            return BuildMetadataList(applicationId, nodeIds, isMetadataContent, new[] { metadataEntity });
        }
        /// <summary>
        /// Builds one clone per node and entity pair, grouped by node. Two nodes and three entities
        /// give six entries: first the three for the first node, then the three for the second.
        /// Each clone gets a new id whatever id the source had. AddRange runs the lazy Select at
        /// once, so every clone takes the node of its own loop pass. Empty node or entity input
        /// gives an empty list.
        /// </summary>
        private List<MetadataEntity> BuildMetadataList(Guid applicationId, IEnumerable<Guid> nodeIds, bool isMetadataContent, IEnumerable<MetadataEntity> metadataEntities)
        {
            var metadataList = new List<MetadataEntity>();
            foreach (var nodeId in nodeIds)
            {
                var res = metadataEntities.Select(x =>
                {
                    var newMetadata = x.Clone();
                    newMetadata.NodeId = nodeId;
                    newMetadata.IsMetadataContent = isMetadataContent;
                    newMetadata.ApplicationId = applicationId;
                    newMetadata.Id = Guid.NewGuid();
                    return newMetadata;
                });
                metadataList.AddRange(res);
            }
            return metadataList;
        }
    }
}
