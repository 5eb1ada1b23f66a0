using System;

namespace NorriZo.Framework.Basis.Extensions
{
    public static class DateTimeExtensions
    {
        /// <param name="nurVollstaendigeMonate">zählt nur den Abrechnungsmoante ab dem 1. Tag auf den letzten Montat des Datums!</param>
        public static int GetTotalMonthsFrom(this DateTime dt1, DateTime dt2, bool nurVollstaendigeMonate = false)
        {
            // Counts whole months between the dates in either order, ignoring time of day. 15 Jan
            // to 14 Mar gives 1, and 15 Jan to 15 Mar gives 2.
            var lowerDate = dt1 > dt2 ? dt2.Date : dt1.Date;
            var upperDate = dt1 > dt2 ? dt1.Date : dt2.Date;

            // A start date after the 1st moves to the 1st of the next month. With the flag, 15 Jan
            // to 14 Mar then counts from 1 Feb and gives 1.
            if (nurVollstaendigeMonate &&
                lowerDate.Day != 1)
            {
                lowerDate = lowerDate.AddMonths(1);
                lowerDate = new DateTime(lowerDate.Year, lowerDate.Month, 1);
            }

            int i = 1;

            // Each step adds months to the fixed start, so end-of-month clamping does not build
            // up. 31 Jan + 1 is 28/29 Feb, but 31 Jan + 2 is still 31 Mar.
            while (lowerDate.AddMonths(i) <= upperDate)
            {
                i++;
            }

            return i - 1;
        }

        /// <summary>
        /// Gets the date difference between two dates in float representation
        /// where the integer part will be the amount of months difference
        /// and the decimal will be the amount of the month expired at the current day.
        /// </summary>
        /// <param name="dt1">Start date</param>
        /// <param name="dt2">End date</param>
        /// <returns>double</returns>
        public static double GetMonthsDifferenceDecimal(this DateTime dt1, DateTime dt2)
        {
            // Eingabe Sortieren nach grösse
            if (dt1 > dt2)
            {
                var dt = dt1;
                dt1 = dt2;
                dt2 = dt;
            }

            // m is the number of whole months between the two months, minus one. The fraction adds
            // the days left in the start month to the days elapsed in the end month. For 5 Jan to
            // 20 Jan: -1 + 26/31 + 20/31 ≈ 0.48.
            var m = Math.Abs(12 * (dt1.Year - dt2.Year) + dt1.Month - dt2.Month) - 1;
            double daysInMonthDtStart = DateTime.DaysInMonth(dt1.Year, dt1.Month);
            double daysInMonthDtEnd = DateTime.DaysInMonth(dt2.Year, dt2.Month);
            var decimalPart = ((daysInMonthDtStart - dt1.Day) / daysInMonthDtStart) + (dt2.Day / daysInMonthDtEnd);
            return m + decimalPart;
        }

        public static double GetDecimalYearTimeSpan(this DateTime dt1, DateTime dt2)
        {
            var lowerDate = dt1 > dt2 ? dt2.Date : dt1.Date;
            var upperDate = dt1 > dt2 ? dt1.Date : dt2.Date;

            // Whole years are counted up to the last anniversary on or before upperDate. The
            // remainder is a fraction of the anniversary year that follows.
            var totalYears = upperDate.Year - lowerDate.Year;

            var anniversaryDate = lowerDate.AddYears(totalYears);

            // The anniversary in upperDate's year has not been reached yet, so fall back one year.
            if (anniversaryDate > upperDate)
            {
                anniversaryDate = anniversaryDate.AddYears(-1);
                totalYears--;
            }

            var nextYearDate = anniversaryDate.AddYears(1);

            // This is 365 or 366, depending on whether that particular anniversary year contains a
            // 29 Feb. 1 Jul to 1 Jan eighteen months later gives 1 + 184/365 ≈ 1.50.
            double daysCountThisYear = (nextYearDate - anniversaryDate).Days;

            double daysCountUntilYear = (upperDate - anniversaryDate).Days;

            return totalYears + (daysCountUntilYear / daysCountThisYear);
        }
    }
}
