// Stand-in for Android.Widget.DatePicker and TimePicker (Mono.Android): they hold the chosen date
// or time; the date and time dialogs carry one each.
using System;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context)
            : base(context)
        {
            var today = DateTime.Today;
            UpdateDate(today.Year, today.Month - 1, today.Day);
        }

        public DatePicker(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var today = DateTime.Today;
            UpdateDate(today.Year, today.Month - 1, today.Day);
        }

        public int Year { get; private set; }

        /// <summary>
        /// The month, counting from 0 as in Java.
        /// </summary>
        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        /// <summary>
        /// Sets the date; the month counts from 0.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }

        public override string ScreenText
        {
            get { return string.Format("{0:D4}-{1:D2}-{2:D2}", Year, Month + 1, DayOfMonth); }
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context)
            : base(context)
        {
            Hour = DateTime.Now.Hour;
            Minute = DateTime.Now.Minute;
        }

        public TimePicker(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Hour = DateTime.Now.Hour;
            Minute = DateTime.Now.Minute;
        }

        /// <summary>
        /// The hour of the day, 0 to 23.
        /// </summary>
        public int Hour { get; set; }

        public int Minute { get; set; }

        public bool Is24HourView { get; set; }

        public override string ScreenText
        {
            get { return string.Format("{0:D2}:{1:D2}", Hour, Minute); }
        }
    }
}
