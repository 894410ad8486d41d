// Stand-in for Java.Util.Calendar (Mono.Android): the current local date and time by field.
using System;

namespace Java.Util
{
    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12
    }

    public class Calendar : Java.Lang.Object
    {
        private readonly DateTime time;

        private Calendar(DateTime time)
        {
            this.time = time;
        }

        /// <summary>
        /// A calendar set to now, in local time.
        /// </summary>
        public static Calendar Instance
        {
            get { return new Calendar(DateTime.Now); }
        }

        /// <summary>
        /// A field's value; the month counts from 0, as in Java.
        /// </summary>
        public int Get(CalendarField field)
        {
            switch (field)
            {
                case CalendarField.Year: return time.Year;
                case CalendarField.Month: return time.Month - 1;
                case CalendarField.DayOfMonth: return time.Day;
                case CalendarField.HourOfDay: return time.Hour;
                case CalendarField.Minute: return time.Minute;
                default: throw new ArgumentOutOfRangeException("field");
            }
        }
    }
}
