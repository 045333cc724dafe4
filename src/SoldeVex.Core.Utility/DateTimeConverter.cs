/*
 * Converts both ways between DateTime and yyyyMMdd integers: arithmetic in one direction, exact
 * invariant parsing in the other.
 */
using System;
using System.Globalization;

namespace SoldeVex.Core.Utility
{
    /// <summary>
    /// Dates as yyyyMMdd numbers (SAP dates) and back.
    /// </summary>
    public class DateTimeConverter
    {
        public DateTime SAPDateToDateTime(int sapDate)
        {
            return DateTime.ParseExact(sapDate.ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public int DateTimeToSAPDate(DateTime date)
        {
            // The time of day is dropped; year 2001, month 2, day 3 gives 20010000 + 200 + 3 =
            // 20010203.
            return date.Year * 10000 + date.Month * 100 + date.Day;
        }
    }
}
