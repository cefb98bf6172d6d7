/*
 * Reads nodes for one application and maps them to response models. FindAsync returns one node by
 * id, or null when none matches. GetAllAsync applies the shared NodeQueries filter and ordering,
 * loads every match, and then pages the loaded list in memory through DbPaging.Page.
 */
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Folders and files from the Nodes table.
    /// </summary>
    public class NodeBaseService : INodeBaseService
    {
        private readonly SLibraryDbContext _context;

        public NodeBaseService(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<NodeFullResponseModel> FindAsync(Guid applicationId, Guid id, RequestUser actor)
        {
            var node = await _context.Nodes.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            // FromEntity passes null through, so a missing node gives a null result rather than an
            // exception.
            return NodeFullResponseModel.FromEntity(node);
        }

        public async Task<Pagination<NodeFullResponseModel>> GetAllAsync(Guid applicationId, NodeQueryModel queryModel, RequestUser actor)
        {
            var nodes = await NodeQueries.Filter(_context.Nodes.AsNoTracking(), applicationId, queryModel).ToListAsync();
            return DbPaging.Page(nodes, queryModel.CurrentPage, queryModel.PageSize, NodeFullResponseModel.FromEntity);
        }
    }
}
