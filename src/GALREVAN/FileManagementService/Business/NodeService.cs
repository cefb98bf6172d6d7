/*
 * Reads and saves the nodes of one application on the shared context. The read methods query
 * untracked: lists go through NodeQueries, and single nodes are found by id, type or code.
 * SaveAsync loads the stored rows whose ids appear in the input, updates those, adds the rest and
 * commits once. Only after the commit does it send each node to the search index.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.Business.Node.FilenetRecord.Interceptors;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Nodes from the Nodes table; saved nodes are put into the search index at once.
    /// </summary>
    public class NodeService : INodeService
    {
        private readonly SLibraryDbContext _context;
        private readonly FilenetRecordSearchIndexJob _searchIndexJob;

        public NodeService(SLibraryDbContext context, FilenetRecordSearchIndexJob searchIndexJob)
        {
            _context = context;
            _searchIndexJob = searchIndexJob;
        }

        public async Task<Pagination<NodeEntity>> GetAllAsync(Guid applicationId, NodeQueryModel queryModel)
        {
            var query = NodeQueries.Filter(_context.Nodes.AsNoTracking(), applicationId, queryModel);
            // Paging is done by DbPaging.PageAsync on the unexecuted query, whereas
            // NodeBaseService loads all matches first.
            return await DbPaging.PageAsync(query, queryModel.CurrentPage, queryModel.PageSize);
        }

        public async Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, NodeQueryModel queryModel)
        {
            return await NodeQueries.Filter(_context.Nodes.AsNoTracking(), applicationId, queryModel).ToListAsync();
        }

        public async Task<NodeFullResponseModel> FindAsync(Guid applicationId, Guid id)
        {
            var node = await _context.Nodes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            return NodeFullResponseModel.FromEntity(node);
        }

        public async Task<NodeFullResponseModel> FindAsync(Guid applicationId, string type, Guid id, RequestUser actor)
        {
            var node = await _context.Nodes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Type == type && x.Id == id);
            return NodeFullResponseModel.FromEntity(node);
        }

        public async Task<NodeEntity> FindByCodeAsync(Guid applicationId, string code)
        {
            return await _context.Nodes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
        }

        public async Task SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, bool publishEvent, RequestUser actor)
        {
            // Materialised once because the nodes are walked twice, once for saving and once for
            // indexing.
            var list = nodes.ToList();
            // Empty ids are left out of the lookup, so such nodes are always treated as new and
            // get an id below.
            var ids = list.Select(x => x.Id).Where(x => x != Guid.Empty).ToList();
            var stored = await _context.Nodes.Where(x => ids.Contains(x.Id)).ToListAsync();
            foreach (var node in list)
            {
                node.ApplicationId = applicationId;
                // For an update, the incoming value replaces the stored one, so a node sent
                // without CreatedOnDate gets the current local time.
                node.CreatedOnDate ??= DateTime.Now;
                var existing = stored.FirstOrDefault(x => x.Id == node.Id);
                if (existing != null)
                {
                    // The incoming node is not attached; its values are copied onto the tracked
                    // stored row, so that row is updated rather than a second entity being tracked
                    // with the same id.
                    _context.Entry(existing).CurrentValues.SetValues(node);
                }
                else
                {
                    if (node.Id == Guid.Empty)
                    {
                        node.Id = Guid.NewGuid();
                    }
                    _context.Nodes.Add(node);
                }
            }
            // One SaveChangesAsync covers every add and update in the batch.
            await _context.SaveChangesAsync();
            foreach (var node in list)
            {
                // Indexing runs after the commit, one node at a time, so each node already has its
                // final id; an indexing failure here leaves the rows saved.
                await _searchIndexJob.IndexAsync(node);
            }
        }

        public Task SaveAsync(Guid applicationId, List<NodeEntity> nodes, RequestUser actor)
        {
            // This overload always passes publishEvent as true.
            return SaveAsync(applicationId, nodes, true, actor);
        }
    }
}
