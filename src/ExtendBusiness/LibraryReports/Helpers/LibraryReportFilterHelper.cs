/*
 * Turns optional report filter inputs into FilterCondition entries and appends them to a caller's
 * collection, each combined with AND. Blank or missing inputs add nothing, so callers can pass
 * every filter without checking it first. Registration codes are split into a prefix matched
 * exactly and a number compared as a decimal range. Dates become an inclusive range of whole days,
 * and other fields get a plain string equality.
 */
using GALREVAN.SLibrary.Business.ResPartner.UserCard;
using GALREVAN.SLibrary.Common.SearchServices.QueryModels;
using System.Globalization;

namespace GALREVAN.SLibrary.ExtendBusiness.LibraryReports.Helpers;

public static class LibraryReportFilterHelper
{
    /// <summary>
    /// Reader registration codes use one prefix (for example QD) and a
    /// configurable numeric part. Filter each component separately so a range
    /// such as QD000001 -> QD000005 cannot match through string max/min bounds.
    /// </summary>
    public static void AddRegistrationCodeCondition(ICollection<FilterCondition> conditions, string? from, string? to)
    {
        var fromCode = UserCardCode.Parse(from ?? string.Empty);
        var toCode = UserCardCode.Parse(to ?? string.Empty);
        // Both bounds are parsed, and the condition is skipped only when neither gives a code, so
        // a single bound gives a range that is open on the other side.
        if (fromCode == null && toCode == null) return;

        var filters = new List<FieldFilter>();
        // The prefix comes from the from code when it is not blank, otherwise from the to code. A
        // different prefix on the to code is ignored.
        var prefix = !string.IsNullOrWhiteSpace(fromCode?.Item1)
            ? fromCode?.Item1
            : toCode?.Item1;
        if (!string.IsNullOrWhiteSpace(prefix))
        {
            filters.Add(new FieldFilter
            {
                FieldName = "CodePrefix",
                CombineOperator = LogicalOperator.AND,
                Comparisons = new List<CompareModel>
                {
                    new()
                    {
                        Value = prefix.ToUpperInvariant(),
                        Operator = CompareOperator.EQUAL,
                        DataType = FilterDataType.STRING
                    }
                }
            });
        }

        // Worked example: bounds that parse to (QD, 1) and (QD, 5) give CodePrefix EQUAL QD AND
        // CodeSuffix >= 1 AND CodeSuffix <= 5, with the suffix compared as a number.
        var comparisons = new List<CompareModel>();
        if (fromCode != null)
        {
            comparisons.Add(new CompareModel
            {
                Value = fromCode.Value.Item2.ToString(CultureInfo.InvariantCulture),
                Operator = CompareOperator.GREATER_THAN_OR_EQUAL,
                DataType = FilterDataType.DECIMAL
            });
        }

        if (toCode != null)
        {
            comparisons.Add(new CompareModel
            {
                Value = toCode.Value.Item2.ToString(CultureInfo.InvariantCulture),
                Operator = CompareOperator.LESS_THAN_OR_EQUAL,
                DataType = FilterDataType.DECIMAL
            });
        }

        // At least one comparison exists here, because the early return means one of the two codes
        // is non-null.
        filters.Add(new FieldFilter
        {
            FieldName = "CodeSuffix",
            CombineOperator = LogicalOperator.AND,
            Comparisons = comparisons
        });

        conditions.Add(new FilterCondition
        {
            CombineOperator = LogicalOperator.AND,
            Filters = filters
        });
    }

    /// <summary>
    /// Filters inclusively across the selected calendar dates.
    /// </summary>
    public static void AddDateRangeCondition(ICollection<FilterCondition> conditions, string fieldName, DateTime? from, DateTime? to)
    {
        if (from == null && to == null) return;

        var comparisons = new List<CompareModel>();
        if (from != null)
        {
            // Only the date part is kept, so a time on the from value is ignored and the range
            // starts at midnight.
            comparisons.Add(new CompareModel
            {
                Value = from.Value.Date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                Operator = CompareOperator.GREATER_THAN_OR_EQUAL,
                DataType = FilterDataType.DATETIME
            });
        }

        if (to != null)
        {
            // Example: a to value at 09:00 on some day becomes less than midnight of the next day,
            // so a record at 23:59 on that day still matches and none from the next day do.
            comparisons.Add(new CompareModel
            {
                // Cross the calendar-day boundary from the inclusive Date endpoint.
                Value = to.Value.Date.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                Operator = CompareOperator.LESS_THAN,
                DataType = FilterDataType.DATETIME
            });
        }

        // Both comparisons sit in one FieldFilter combined with AND. With only one bound, the
        // range stays open on the other side.
        conditions.Add(new FilterCondition
        {
            CombineOperator = LogicalOperator.AND,
            Filters = new List<FieldFilter>
            {
                new()
                {
                    FieldName = fieldName,
                    CombineOperator = LogicalOperator.AND,
                    Comparisons = comparisons
                }
            }
        });
    }

    public static void AddEqualCondition(ICollection<FilterCondition> conditions, string fieldName, string? value)
    {
        // Whitespace-only values count as empty. Any other value is compared exactly as given,
        // with no trimming or case change.
        if (string.IsNullOrWhiteSpace(value)) return;
        conditions.Add(new FilterCondition
        {
            CombineOperator = LogicalOperator.AND,
            Filters = new List<FieldFilter>
            {
                new()
                {
                    FieldName = fieldName,
                    CombineOperator = LogicalOperator.AND,
                    Comparisons = new List<CompareModel>
                    {
                        new() { Value = value, Operator = CompareOperator.EQUAL, DataType = FilterDataType.STRING }
                    }
                }
            }
        });
    }
}
