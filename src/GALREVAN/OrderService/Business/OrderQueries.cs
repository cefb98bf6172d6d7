/*
 * Implements the order and line-item searches. Matching rows are loaded in full, and then
 * MatchesMetadata evaluates the metadata filter tree and Contains does the text search on them.
 * Line items are ordered by Sort after filtering, while orders keep their database order. Neither
 * method pages, so callers page the returned list.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.OrderService.Entities;
using GALREVAN.SLibrary.DB;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// The order and line-item searches shared by the order services. Column filters run in the
    /// database; metadata filters (JSON) and text search run on the loaded rows.
    /// </summary>
    internal static class OrderQueries
    {
        /// <summary>
        /// Loads orders with their addresses and their forms' line items; with no filters set,
        /// every order of the application is loaded.
        /// </summary>
        public static async Task<List<OrderGroupEntity>> ListOrdersAsync(SLibraryDbContext context, Guid applicationId, BaseOrderQueryModel queryModel)
        {
            var query = context.OrderGroups.AsNoTracking()
                .Include(x => x.Addresses)
                .Include(x => x.OrderForms).ThenInclude(x => x.LineItems)
                .AsSplitQuery()
                .Where(x => x.ApplicationId == applicationId);
            // A null or empty Type skips the type filter.
            if (!string.IsNullOrEmpty(queryModel.Type))
            {
                query = query.Where(x => x.Type == queryModel.Type);
            }
            if (queryModel.CustomTermEndDateFrom.HasValue)
            {
                query = query.Where(x => x.CustomTermEndDate >= queryModel.CustomTermEndDateFrom);
            }
            if (queryModel.CustomTermEndDateTo.HasValue)
            {
                // Both upper bounds go through DbDates.UpperBound and are compared with <=; lower
                // bounds compare the given value directly with >=.
                var to = DbDates.UpperBound(queryModel.CustomTermEndDateTo);
                query = query.Where(x => x.CustomTermEndDate <= to);
            }
            if (queryModel.CreateOnDateFrom.HasValue)
            {
                query = query.Where(x => x.CreatedOnDate >= queryModel.CreateOnDateFrom);
            }
            if (queryModel.CreateOnDateTo.HasValue)
            {
                var to = DbDates.UpperBound(queryModel.CreateOnDateTo);
                query = query.Where(x => x.CreatedOnDate <= to);
            }
            // Ordering happens in SQL before loading, and the in-memory Where below keeps that
            // order.
            var orders = await query.OrderByDescending(x => x.CreatedOnDate).ThenBy(x => x.OrderNumber).ToListAsync();
            // With no metadata queries MatchesMetadata returns true, so every loaded order stays.
            return orders.Where(x => MatchesMetadata(x.MetadataContentObjs, queryModel.MetaDataQueries)).ToList();
        }

        public static async Task<List<BaseOrderLineItemEntity>> ListLineItemsAsync(SLibraryDbContext context, Guid applicationId, OrderLineItemQueryModel queryModel)
        {
            var query = context.OrderLineItems.AsNoTracking().Where(x => x.ApplicationId == applicationId);
            // The single status and the status list both apply when set, so an item must equal
            // OrderStatusObj and also be in the list.
            if (queryModel.OrderStatusObj.HasValue)
            {
                query = query.Where(x => x.OrderStatusObj == queryModel.OrderStatusObj.Value);
            }
            if (queryModel.ListOrderStatusObj != null && queryModel.ListOrderStatusObj.Any())
            {
                var statuses = queryModel.ListOrderStatusObj;
                query = query.Where(x => statuses.Contains(x.OrderStatusObj));
            }
            if (queryModel.ListItemId != null && queryModel.ListItemId.Any())
            {
                var itemIds = queryModel.ListItemId;
                query = query.Where(x => itemIds.Contains(x.ItemId));
            }
            // From here on the filtering is lazy LINQ over the loaded list and runs only at the
            // final ToList.
            var lineItems = (await query.ToListAsync())
                .Where(x => MatchesMetadata(x.MetadataContentObjs, queryModel.MetaDataQueries));

            // Blank search texts are dropped; if none remain, no text filter applies.
            var texts = queryModel.ListTextSearch?.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (texts != null && texts.Any())
            {
                // A text matches regardless of case, e.g. "abc" matches an item named "xABCx"; a
                // null field never matches.
                lineItems = lineItems.Where(x => texts.Any(t => Contains(x.ItemId, t) || Contains(x.ItemName, t) || Contains(x.CustomerName, t)));
            }
            return Sort(lineItems, queryModel.Sort).ToList();
        }

        /// <summary>
        /// "+name" sorts ascending and "-name" descending by the property of that name; no (known)
        /// property sorts the newest first.
        /// </summary>
        private static IEnumerable<BaseOrderLineItemEntity> Sort(IEnumerable<BaseOrderLineItemEntity> lineItems, string sort)
        {
            // Only a leading "-" makes the order descending; "+ItemId" and "ItemId" both sort
            // ascending.
            var descending = sort?.StartsWith("-") == true;
            // The name is matched case-insensitively after every leading sign is stripped, so
            // "-itemid" sorts by ItemId in descending order.
            var property = string.IsNullOrWhiteSpace(sort)
                ? null
                : typeof(BaseOrderLineItemEntity).GetProperty(sort.TrimStart('+', '-').Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                // An empty or unknown name, such as "+foo", falls back to newest CreatedOnDate
                // first without an error.
                return lineItems.OrderByDescending(x => x.CreatedOnDate);
            }
            return descending
                ? lineItems.OrderByDescending(x => property.GetValue(x))
                : lineItems.OrderBy(x => property.GetValue(x));
        }

        private static bool Contains(string value, string text)
        {
            return value != null && value.Contains(text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Queries are joined by the LinkCombineOperators of each following query ("OR", else AND);
        /// the filters of a query by its CombineOperators ("OR", else AND); the comparisons of a
        /// filter by the filter's LinkCombineOperators ("AND", else OR). EQ compares a field's
        /// FieldValues, INCLUDE looks for the value inside them, both ignoring case; with DataType
        /// "LIST" one entry of the field's list must match.
        /// </summary>
        public static bool MatchesMetadata(List<MetaField> metadata, List<MetadataFilterQuery> queries)
        {
            if (queries == null || !queries.Any())
            {
                return true;
            }
            bool? result = null;
            foreach (var query in queries)
            {
                var matches = MatchesQuery(metadata, query);
                // The first query's LinkCombineOperators is ignored, and the rest fold left to
                // right with no precedence: queries A, OR B, AND C give (A or B) and C.
                result = result == null
                    ? matches
                    : IsOr(query.LinkCombineOperators) ? result.Value || matches : result.Value && matches;
            }
            return result.Value;
        }

        private static bool MatchesQuery(List<MetaField> metadata, MetadataFilterQuery query)
        {
            // A null or empty filter list makes the query match.
            var filters = query.Filters ?? new List<MetadataFilterObject>();
            if (!filters.Any())
            {
                return true;
            }
            // Any CombineOperators other than "OR", including null, combines the filters with AND.
            return IsOr(query.CombineOperators)
                ? filters.Any(x => MatchesFilter(metadata, x))
                : filters.All(x => MatchesFilter(metadata, x));
        }

        private static bool MatchesFilter(List<MetaField> metadata, MetadataFilterObject filter)
        {
            var compares = filter.Compare ?? new List<CompareModel>();
            if (!compares.Any())
            {
                return true;
            }
            // A missing field or a null metadata list reads as "", so an EQ condition on ""
            // matches records that lack the field.
            var value = metadata?.FirstOrDefault(x => x.FieldName == filter.FieldName)?.FieldValues ?? "";
            // Here the default is reversed: comparisons combine with OR unless
            // LinkCombineOperators is "AND".
            return string.Equals(filter.LinkCombineOperators, "AND", StringComparison.OrdinalIgnoreCase)
                ? compares.All(x => MatchesCompare(value, x))
                : compares.Any(x => MatchesCompare(value, x));
        }

        private static bool MatchesCompare(string value, CompareModel compare)
        {
            var expected = compare.FieldValues ?? "";
            var values = string.Equals(compare.DataType, "LIST", StringComparison.OrdinalIgnoreCase)
                ? ListValues(value)
                : new List<string> { value };
            // Any operator other than "INCLUDE" acts as EQ. Example: a stored "Red; Blue" with EQ
            // "blue" matches as LIST (entries Red and Blue) but not as TEXT. INCLUDE with an empty
            // expected value matches whenever there is at least one entry.
            return string.Equals(compare.FieldOperator, "INCLUDE", StringComparison.OrdinalIgnoreCase)
                ? values.Any(x => x.Contains(expected, StringComparison.OrdinalIgnoreCase))
                : values.Any(x => string.Equals(x, expected, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The entries of a LIST value: a JSON array, or text separated by "," or ";".
        /// </summary>
        private static List<string> ListValues(string value)
        {
            // Text that starts with "[" but is not valid JSON falls through to the separator
            // split.
            if (value.TrimStart().StartsWith("["))
            {
                try
                {
                    return JsonConvert.DeserializeObject<List<string>>(value) ?? new List<string>();
                }
                catch (JsonException)
                {
                }
            }
            // An empty value splits into one empty entry, so a LIST EQ on "" still matches it.
            return value.Split(',', ';').Select(x => x.Trim()).ToList();
        }

        private static bool IsOr(string combineOperator)
        {
            // Returns false for null and for any text other than "OR" in any case.
            return string.Equals(combineOperator, "OR", StringComparison.OrdinalIgnoreCase);
        }
    }
}
