/*
 * Lists every node of an application that matches the query, using the NodeQueries filters and
 * order but no paging. CurrentPage and PageSize in the query have no effect here. Entities are
 * read untracked, so changing them saves nothing.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.FileManagementService.Business
{
    /// <summary>
    /// Nodes from the Nodes table.
    /// </summary>
    public class NodeRepository : INodeRepository
    {
        private readonly SLibraryDbContext _context;

        public NodeRepository(SLibraryDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, NodeQueryModel queryModel)
        {
            return await NodeQueries.Filter(_context.Nodes.AsNoTracking(), applicationId, queryModel).ToListAsync();
        }
    }
}
