using System;

namespace GALREVAN.SLibrary.DB
{
    /// <summary>
    /// Bounds of the date ranges that the query models carry.
    /// </summary>
    public static class DbDates
    {
        /// <summary>
        /// The last moment a "to" bound covers: a date without a time of day covers that whole day
        /// (up to its last microsecond, the precision of the DATETIME(6) columns); a time is kept as given.
        /// </summary>
        public static DateTime? UpperBound(DateTime? to)
        {
            return to.HasValue && to.Value.TimeOfDay == TimeSpan.Zero ? to.Value.AddDays(1).AddTicks(-TimeSpan.TicksPerMicrosecond) : to;
        }
    }
}
