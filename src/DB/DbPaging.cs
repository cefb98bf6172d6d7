/*
 * Pages either a database query, counted and cut in the database, or an in-memory collection
 * mapped row by row; both treat a missing, zero or negative page as 1 and a missing, zero or
 * negative page size as 20.
 */
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SLibrary.DB
{
    /// <summary>
    /// Cuts one page out of a query or a list: page 1 and 20 rows a page when not given.
    /// </summary>
    public static class DbPaging
    {
        public const int DefaultPageSize = 20;

        public static async Task<Pagination<T>> PageAsync<T>(IQueryable<T> query, int? currentPage, int? pageSize)
        {
            var page = currentPage.GetValueOrDefault() > 0 ? currentPage.Value : 1;
            var size = pageSize.GetValueOrDefault() > 0 ? pageSize.Value : DefaultPageSize;
            // The total counts every row of the query, not just the page, in a separate database
            // round trip.
            var total = await query.CountAsync();
            // Page 3 of size 20 skips 40 rows and takes up to 20.
            var content = await query.Skip((page - 1) * size).Take(size).ToListAsync();
            return new Pagination<T>(content, total, page, size);
        }

        public static Pagination<TResult> Page<T, TResult>(IReadOnlyCollection<T> items, int? currentPage, int? pageSize, Func<T, TResult> map)
        {
            var page = currentPage.GetValueOrDefault() > 0 ? currentPage.Value : 1;
            var size = pageSize.GetValueOrDefault() > 0 ? pageSize.Value : DefaultPageSize;
            var content = items.Skip((page - 1) * size).Take(size).Select(map).ToList();
            // The total is the count of the whole collection, before paging.
            return new Pagination<TResult>(content, items.Count, page, size);
        }
    }
}
