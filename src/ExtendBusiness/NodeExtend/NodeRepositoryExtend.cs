/*
 * Loads nodes by id together with their metadata and ACL rows in one database round trip, and
 * overrides the node lookups and metadata saving of its base repository.
 * ListByIdsWithoutCacheAsync sends three SELECT statements as one batch through Dapper and writes
 * the timing of each stage to the console. It then hands the result grid to BuildNodeEntities,
 * which reads the three result sets in order, groups the metadata and ACL rows by application and
 * node, and attaches them to each node. SaveMetadataAsync does the reverse: it turns each node's
 * metadata objects back into rows and saves them with one repository call.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.DB;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.ModelFactories.Metadata;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GALREVAN.FileManagementService.Common;
using System.Data;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.ExtendBusiness.NodeExtend
{
    /// <summary>
    /// Adds no state of its own; the constructor passes every dependency straight to
    /// DirectQueryNodeRepository, whose members (GetConnection, MetadataFactory,
    /// MetadataRepository, the table names) the methods below rely on.
    /// </summary>
    public class NodeRepositoryExtend : DirectQueryNodeRepository
    {
        public NodeRepositoryExtend(FileMngDataContext dbContext, 
                            IDbConnectionStringResolver dbConnectionStringResolver, 
                            ICacheService cacheService,
                            INodeCacheKeyBuilder nodeCacheKeyBuilder,
                            IMetadataFactory metadataFactory,
                            IACLItemRepository aclItemRepository,
                            IMetadataRepository metadataRepository)
            : base(dbContext, dbConnectionStringResolver, cacheService, nodeCacheKeyBuilder, metadataFactory, aclItemRepository, metadataRepository)
        {
        }

        /// <summary>
        /// The three statements must stay in the same order as the three ReadAsync calls in
        /// BuildNodeEntities, because a Dapper GridReader can only read result sets one after
        /// another. Only the node query filters on IsDeleted, so metadata and ACL rows of deleted
        /// nodes are returned but have no node to attach to.
        /// </summary>
        protected override async Task<IEnumerable<NodeEntity>> ListByIdsWithoutCacheAsync(IEnumerable<Guid> applicationIds, IEnumerable<Guid> nodeIds)
        {
            // Dapper expands each IN @list into one parameter per element. The table names and the
            // node column list come from base-class members, not from caller input.
            var sql = $@"
                    SELECT {BuildSelectAllColumns()}
                    FROM {NodeEntityTableName}
                    WHERE 
                        [{nameof(NodeEntity.Id)}] IN @nodeIds AND IsDeleted = 0 AND
                        [{nameof(NodeEntity.ApplicationId)}] IN @applicationIds

                    SELECT [Id]
                          ,[ApplicationId]
                          ,[MetaFieldName]
                          ,[FieldType]
                          ,[IsCultureSpecific]
                          ,[LanguageName]
                          ,[BooleanValue]
                          ,[DoubleValue]
                          ,[DateTimeValue]
                          ,[StringValue]
                          ,[GuidValue]
                          ,[IsMetadataContent]
                          ,[FieldSelectionValueJson]
                          ,[FieldValueTexts]
                          ,[NodeId]
                          ,[SortOrder]
                          ,[MetadataJson]
                    FROM [{MetadataEntityTableName}]
                    WHERE  
                        [{nameof(MetadataEntity.NodeId)}] IN @nodeIds AND 
                        [{nameof(NodeEntity.ApplicationId)}] IN @applicationIds

                    SELECT [Id]
                          ,[ApplicationId]
                          ,[ObjectId]
                          ,[ObjectCode]
                          ,[ObjectName]
                          ,[ObjectType]
                          ,[AccessType]
                          ,[NodeId]
                    FROM [{AclItemEntityTableName}]
                    WHERE 
                        [{nameof(ACLItemEntity.NodeId)}] IN @nodeIds AND 
                        [{nameof(NodeEntity.ApplicationId)}] IN @applicationIds
                    ";

            var totalSw = System.Diagnostics.Stopwatch.StartNew();
            Console.WriteLine($"[PERF-NODE-EXTEND] ListByIdsWithoutCacheAsync START with {nodeIds?.Count()} ids");
            using IDbConnection conn = GetConnection(applicationIds.FirstOrDefault());
            var querySw = System.Diagnostics.Stopwatch.StartNew();
            SqlMapper.GridReader? grid = await conn.QueryMultipleAsync(sql, new
            {
                nodeIds = nodeIds,
                applicationIds = applicationIds
            });
            querySw.Stop();
            Console.WriteLine($"[PERF-NODE-EXTEND] QueryMultipleAsync executed in {querySw.ElapsedMilliseconds}ms");
            var buildSw = System.Diagnostics.Stopwatch.StartNew();
            // The grid must be fully read here, before the using declaration disposes the
            // connection at the end of the method.
            var res = await BuildNodeEntities(applicationIds, grid);
            buildSw.Stop();
            totalSw.Stop();
            Console.WriteLine($"[PERF-NODE-EXTEND] BuildNodeEntities executed in {buildSw.ElapsedMilliseconds}ms | Total={totalSw.ElapsedMilliseconds}ms");
            return res;
        }
        /// <summary>
        /// Reads nodes, then metadata, then ACL items, which is the order of the SELECTs in the
        /// batch.
        /// </summary>
        private async Task<IEnumerable<NodeEntity>> BuildNodeEntities(IEnumerable<Guid> applicationIds, SqlMapper.GridReader grid)
        {
            var nodeEntities = (await grid.ReadAsync<NodeEntity>()).ToList();
            var metaDataEntities = (await grid.ReadAsync<MetadataEntity>()).ToList();
            var aclItemEntites = (await grid.ReadAsync<ACLItemEntity>()).ToList();

            // IsMetadataContent is part of the key so content rows and regular rows of one node
            // end up in separate lists. For example, node N in application A with two content rows
            // and one regular row gives (A, N, true) with 2 rows and (A, N, false) with 1 row.
            var metaByNodeAndType = metaDataEntities
                .GroupBy(x => (x.ApplicationId, x.NodeId, x.IsMetadataContent))
                .ToDictionary(g => g.Key, g => g.ToList());

            // GroupBy yields unique keys, so ToDictionary cannot throw on duplicates here.
            var aclByNode = aclItemEntites
                .GroupBy(x => (x.ApplicationId, x.NodeId))
                .ToDictionary(g => g.Key, g => g.ToList());

            // Each node is filled only in the pass of its own application id, so a later id never
            // overwrites its metadata and ACLs. A node with no rows still gets empty ones.
            foreach (var applicationId in applicationIds)
            {
                // This scans every node once per application id, so the work is applications times
                // nodes. Because the SQL already limits nodes to the given application ids, each
                // node matches exactly one pass.
                foreach (var node in nodeEntities)
                {
                    if (node.ApplicationId != applicationId)
                    {
                        continue;
                    }

                    // META
                    var meta = metaByNodeAndType.TryGetValue((applicationId, node.Id, true), out var m)
                        ? m
                        : new List<MetadataEntity>();

                    var regularMeta = metaByNodeAndType.TryGetValue((applicationId, node.Id, false), out var r)
                        ? r
                        : new List<MetadataEntity>();

                    // ACL
                    var acls = aclByNode.TryGetValue((applicationId, node.Id), out var a)
                        ? a
                        : new List<ACLItemEntity>();

                    // The content metadata is built asynchronously from the node's MetaContentType
                    // and awaited node by node. The regular metadata and ACL object are built
                    // synchronously from the lists chosen above.
                    node.MetadataContentObj = await MetadataFactory.Create(applicationId, node.MetaContentType, meta);
                    node.MetadataObj = MetadataFactory.ConvertToMetaFields(regularMeta);
                    node.ACLObject = ConvertToACLObject(node, acls);
                }
            }

            return nodeEntities;
        }

        /// <summary>
        /// The ACLObject is keyed by the node id as a string. Only the access and object fields of
        /// each row are copied; the row's own Id, ApplicationId and NodeId are dropped. An empty
        /// input gives an empty ACLItems list.
        /// </summary>
        private ACLObject ConvertToACLObject(GALREVAN.Framework.Entities.Interfaces.IIdEntity node, IEnumerable<ACLItemEntity> aclItemEntities)
        {
            return new ACLObject
            {
                ObjectId = node.Id.ToString(),
                ACLItems = aclItemEntities.Select(acl => new ACLItem
                {
                    AccessType = acl.AccessType,
                    ObjectCode = acl.ObjectCode,
                    ObjectId = acl.ObjectId,
                    ObjectName = acl.ObjectName,
                    ObjectType = acl.ObjectType,
                }).ToList()
            };
        }

        /// <summary>
        /// No application id is known here, so the database is switched with Guid.Empty before the
        /// query. The match is by Id alone, the entity is returned untracked, and the result is
        /// null when no row matches.
        /// </summary>
        public override async Task<NodeEntity> FindAsync(Guid nodeId)
        {
            ChangeDatabase(Guid.Empty);
            return await _dbContext.NodeEntities.AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == nodeId);
        }

        /// <summary>
        /// Delegates to the three-argument base FindAsync with false as its third argument.
        /// </summary>
        public override async Task<NodeEntity> FindAsync(Guid applicationId, Guid nodeId)
        {
            return await FindAsync(applicationId, nodeId, false);
        }

        /// <summary>
        /// A null or empty type returns the node without filtering. Otherwise the node is returned
        /// only when its Type equals the given type exactly, so a type mismatch or a missing node
        /// both give null.
        /// </summary>
        public override async Task<NodeEntity> FindAsync(Guid applicationId, string type, Guid nodeId)
        {
            var node = await FindAsync(applicationId, nodeId, false);
            if (string.IsNullOrEmpty(type))
            {
                return node;
            }
            if (node?.Type == type)
            {
                return node;
            }
            return null;
        }

        /// <summary>
        /// isMetadataContent selects what is saved: null saves both content and regular metadata,
        /// true saves only content (the continue skips the regular rows), and false saves only
        /// regular metadata. Rows for every node are gathered into one list first.
        /// </summary>
        protected override async Task SaveMetadataAsync(Guid applicationId, IEnumerable<NodeEntity> nodeEntities, bool? isMetadataContent)
        {
            List<MetadataEntity> metadataEntities = new List<MetadataEntity>();
            List<Guid> nodeIds = new List<Guid>();
            foreach (var node in nodeEntities)
            {
                if (isMetadataContent is null || isMetadataContent.Value == true)
                {
                    metadataEntities.AddRange(await MetadataFactory.CreateMetadataContents(applicationId, node.MetaContentType, node.Id, node.MetadataContentObj));
                    nodeIds.Add(node.Id);
                    if (isMetadataContent.HasValue && isMetadataContent.Value)
                    {
                        continue;
                    }
                }
                metadataEntities.AddRange(MetadataFactory.Create(applicationId, node.Id, node.MetadataObj, false));
                nodeIds.Add(node.Id);
            }
            // SaveAsync is called once for the whole batch and is skipped when no rows were
            // produced.
            if (metadataEntities != null && metadataEntities.Any())
            {
                await MetadataRepository.SaveAsync(applicationId, metadataEntities);
            }
        }

        /// <summary>
        /// This column list is inserted into the first SELECT in ListByIdsWithoutCacheAsync. Dapper
        /// maps the columns to NodeEntity by name, so each name must match a property for the value
        /// to be filled. The last column has no trailing line break because the SQL template
        /// supplies the next line.
        /// </summary>
        protected override string BuildSelectAllColumns()
        {
            return "[Id]\r\n" +
                ",[ApplicationId]\r\n" +
                ",[Type]\r\n" +
                ",[Code]\r\n" +
                ",[Name]\r\n" +
                ",[ParentId]\r\n" +
                ",[Description]\r\n" +
                ",[SortOrder]\r\n" +

                ",[Status]\r\n" +
                ",[Content]\r\n" +
                ",[ImageUrl]\r\n" +
                ",[MappedId]\r\n" +
                ",[MappedPath]\r\n" +
                ",[MetaContentType]\r\n" +
                ",[IsPublish]\r\n" +
                ",[PublishOnDate]\r\n" +
                ",[PublishStartDate]\r\n" +
                ",[PublishEndDate]\r\n" +

                ",[NodeType]\r\n" +
                ",[OwnerId]\r\n" +
                ",[ObjectId]\r\n" +
                ",[ObjectType]\r\n" +
                ",[RelatedObjectIds]\r\n" +
                ",[RelatedRoleCode]\r\n" +
                ",[RelatedObjsJson]\r\n" +
                ",[Keywords]\r\n" +
                ",[LabelsJson]\r\n" +
                ",[IsSearchable]\r\n" +
                ",[RelatedFileId]\r\n" +
                ",[FileMetadata]\r\n" +
                ",[CompleteCode]\r\n" +
                ",[CompleteName]\r\n" +
                ",[CompletePath]\r\n" +
                ",[MappedInfoJson]\r\n" +
                ",[c_left]\r\n" +
                ",[c_right]\r\n" +
                ",[c_level]\r\n" +
                ",[IsDeleted]\r\n" +
                ",[CreatedByUserId]\r\n" +
                ",[LastModifiedByUserId]\r\n" +
                ",[LastModifiedOnDate]\r\n" +
                ",[CreatedOnDate]\r\n" +


                ",[WorkflowState]\r\n" +
                ",[WorkflowStatus]\r\n" +
                ",[RelatedArchiveTypeId]";
        }
    }
}
