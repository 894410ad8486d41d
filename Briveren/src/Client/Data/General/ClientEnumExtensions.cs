/*
 * Maps TimePeriod and ExpenseType values to localized display text, and turns a TimePeriod into a
 * range of Cyradex times. GetTimePeriodValues returns the later bound in fromSutc and the earlier
 * bound in toSutc. Each bound is built from a local calendar boundary and converted to UTC before
 * ToCyradexTime, which rejects non-UTC kinds. Periods that run up to now use int.MaxValue as the
 * later bound, and whole past months end at the midnight that starts the current month.
 */
using System;
using Briveren.Client.Localization;
using Briveren.Data.General;
using Briveren.Cyradex;

namespace Briveren.Client.Data.General
{
    public static class ClientEnumExtensions
    {
        /// <summary>
        /// Values not listed fall to the default and show the literal "n/a" rather than a localized
        /// string.
        /// </summary>
        public static string GetText(this TimePeriod timePeriod)
        {
            switch (timePeriod)
            {
                case TimePeriod.ThisMonth:
                    return i18n.TimePeriod_ThisMonth;
                case TimePeriod.LastMonth:
                    return i18n.TimePeriod_LastMonth;
                case TimePeriod.Last3Months:
                    return i18n.TimePeriod_Last3Months;
                case TimePeriod.Last6Months:
                    return i18n.TimePeriod_Last6Months;
                case TimePeriod.ThisYear:
                    return i18n.TimePeriod_ThisYear;
                case TimePeriod.AllTime:
                    return i18n.TimePeriod_AllTime;
                case TimePeriod.Hour:
                    return i18n.TimePeriod_LastHour;
                case TimePeriod.Today:
                    return i18n.TimePeriod_Today;
                case TimePeriod.Week:
                    return i18n.TimePeriod_ThisWeek;
                default:
                    return "n/a";
            }
        }

        /// <summary>
        /// In every case fromSutc is the later value and toSutc the earlier one. Both are computed
        /// from the clock at call time, so calls made around midnight or a month change can give
        /// different ranges.
        /// </summary>
        public static void GetTimePeriodValues(this TimePeriod timePeriod, out int fromSutc, out int toSutc)
        {
            switch (timePeriod)
            {
                // Covers everything from the Cyradex origin onward with no upper bound.
                case TimePeriod.AllTime:
                    fromSutc = int.MaxValue;
                    toSutc = 0;
                    break;
                case TimePeriod.Last3Months:
                    // AddMonths clamps the day when the target month is shorter, so on 31 March
                    // dt4 is 28 or 29 February. Only the Year and Month of dt4 and dt3 are used
                    // after this.
                    var dt4 = DateTime.Now.AddMonths(-1);
                    var dt3 = DateTime.Now.AddMonths(-3);
                    var day4 = DateTime.DaysInMonth(dt4.Year, dt4.Month);
                    // This is local midnight at the end of the last day of the previous month.
                    // ToUniversalTime gives Kind Utc, which ToCyradexTime requires.
                    var lastOfLast4M = new DateTime(dt4.Year, dt4.Month, day4, 0, 0, 0).AddDays(1).ToUniversalTime();
                    fromSutc = lastOfLast4M.ToCyradexTime();
                     
                    //Beginning of 3M before
                    var dt3b = new DateTime(dt3.Year, dt3.Month, 1, 0, 0, 0);
                    // Example: in May the upper bound is 1 May 00:00 local time and the lower
                    // bound is 1 February 00:00 local time.
                    toSutc = dt3b.ToUniversalTime().ToCyradexTime();
                    break;
                case TimePeriod.Last6Months:
                    var dt61 = DateTime.Now.AddMonths(-1);
                    var dt62 = DateTime.Now.AddMonths(-6);
                    var day51 = DateTime.DaysInMonth(dt61.Year, dt61.Month);
                    // Same upper bound as Last3Months. The lower bound goes back six months, so
                    // May gives 1 November of the previous year.
                    var lastOfLast6M = new DateTime(dt61.Year, dt61.Month, day51, 0, 0, 0).AddDays(1).ToUniversalTime();
                    fromSutc = lastOfLast6M.ToCyradexTime();
                    
                    var dt6c = new DateTime(dt62.Year, dt62.Month, 1, 0, 0, 0); 
                    toSutc = dt6c.ToUniversalTime().ToCyradexTime();
                    break;
                case TimePeriod.LastMonth:
                    // The previous month rolls over the year, so a call in January gives December
                    // of the previous year.
                    var dt2 = DateTime.Now.AddMonths(-1);
                    var day = DateTime.DaysInMonth(dt2.Year, dt2.Month);
                    // Example: in March of a leap year, DaysInMonth gives 29, so the bound is the
                    // day after 29 February, 1 March 00:00 local time.
                    var lastOfLastMonth = new DateTime(dt2.Year, dt2.Month, day, 0, 0, 0).AddDays(1).ToUniversalTime();
                    fromSutc = lastOfLastMonth.ToCyradexTime();

                    // The lower bound is the first of the previous month at local midnight, for
                    // example 1 February 00:00 local time for a call in March.
                    var lastMonth = new DateTime(dt2.Year, dt2.Month, 1, 0, 0, 0);
                    toSutc = lastMonth.ToUniversalTime().ToCyradexTime();
                    break;
                case TimePeriod.ThisMonth:
                    fromSutc = int.MaxValue;
                    // The lower bound is the first day of the current month at local midnight, and
                    // the upper bound is open.
                    var dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0).ToUniversalTime();
                    toSutc = dt.ToCyradexTime();
                    break;
                case TimePeriod.ThisYear:
                    fromSutc = int.MaxValue;
                    var thisYr = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0).ToUniversalTime();
                    toSutc = thisYr.ToCyradexTime();
                    break;
                case TimePeriod.Hour:
                    fromSutc = int.MaxValue;
                    // UtcNow already has Kind Utc, so no conversion is needed, and the range
                    // covers the last 60 minutes.
                    toSutc = DateTime.UtcNow.AddHours(-1).ToCyradexTime();
                    break;
                case TimePeriod.Today:
                    fromSutc = int.MaxValue;
                    // DateTime.Today is local midnight with Kind Local, and converting it gives
                    // the UTC instant at which today began locally.
                    toSutc = DateTime.Today.ToUniversalTime().ToCyradexTime();
                    break;
                case TimePeriod.Week:
                    // The week starts on Monday.
                    fromSutc = int.MaxValue;
                    // DayOfWeek counts Sunday as 0, so (value + 6) % 7 gives the days since
                    // Monday: Wednesday (3) gives 2, Sunday (0) gives 6 and Monday gives 0.
                    toSutc = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).ToUniversalTime().ToCyradexTime();
                    break;
                default:
                    // Any other value gets the same range as ThisMonth.
                    fromSutc = int.MaxValue;
                    var dtt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0).ToUniversalTime();
                    toSutc = dtt.ToCyradexTime();
                    break;
            }
        }

        /// <summary>
        /// Undefined is shown with the text for all expense types, and values not listed show
        /// "n/a".
        /// </summary>
        public static string GetText(this ExpenseType expenseType)
        {
            switch (expenseType)
            {
                case ExpenseType.Undefined:
                    return i18n.ExpenseType_All;
                case ExpenseType.General:
                    return i18n.ExpenseType_General;
                case ExpenseType.FuelUp:
                    return i18n.ExpenseType_Refuel;
                case ExpenseType.Service:
                    return i18n.ExpenseType_Service;
                default:
                    return "n/a";
            }
        }
    }
}
