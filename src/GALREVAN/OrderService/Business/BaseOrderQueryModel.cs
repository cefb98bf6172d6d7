/*
 * Carries the criteria that OrderQueries.ListOrdersAsync applies to orders: an order type, date
 * ranges on the term end date and creation date, and metadata filter groups checked in memory,
 * plus the page to return.
 */
using GALREVAN.Metadata.Models.Query;
using System;
using System.Collections.Generic;

namespace GALREVAN.OrderService.Business
{
    /// <summary>
    /// Filter and page of an order search.
    /// </summary>
    public class BaseOrderQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public string Type { get; set; }
        public List<MetadataFilterQuery> MetaDataQueries { get; set; }
        public DateTime? CustomTermEndDateFrom { get; set; }
        public DateTime? CustomTermEndDateTo { get; set; }
        public DateTime? CreateOnDateFrom { get; set; }
        public DateTime? CreateOnDateTo { get; set; }
    }
}
