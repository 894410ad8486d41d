// Stand-in for Android.App.DatePickerDialog and TimePickerDialog (Mono.Android): a dialog around a
// date or time picker. The device host sets the date or time as the user does and presses OK,
// which hands it to the app's listener.
using System;
using Android.Content;
using Android.Widget;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        private readonly IOnDateSetListener listener;

        /// <summary>
        /// A dialog opening at the given date; the month counts from 0, as in Java.
        /// </summary>
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth)
            : base(context)
        {
            this.listener = listener;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetContentView(DatePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => ReportDate());
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public DatePicker DatePicker { get; private set; }

        /// <summary>
        /// The date shown, as YYYY-MM-DD.
        /// </summary>
        public override string Message
        {
            get { return DatePicker.ScreenText; }
            protected set { }
        }

        private void ReportDate()
        {
            if (listener != null)
            {
                listener.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
            }
        }

        /// <summary>
        /// The host's "dialog date YYYY-MM-DD": the user picks the date (month 1 = January, as
        /// written in a date) and presses OK; the listener gets it with the month counted from 0.
        /// </summary>
        public void UserSetDate(int year, int month, int dayOfMonth)
        {
            DatePicker.UpdateDate(year, month - 1, dayOfMonth);
            ClickButton(DialogButtonType.Positive);
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly IOnTimeSetListener listener;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : base(context)
        {
            this.listener = listener;
            TimePicker = new TimePicker(context) { Hour = hourOfDay, Minute = minute, Is24HourView = is24HourView };
            SetContentView(TimePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => ReportTime());
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public TimePicker TimePicker { get; private set; }

        /// <summary>
        /// The time shown, as HH:MM.
        /// </summary>
        public override string Message
        {
            get { return TimePicker.ScreenText; }
            protected set { }
        }

        private void ReportTime()
        {
            if (listener != null)
            {
                listener.OnTimeSet(TimePicker, TimePicker.Hour, TimePicker.Minute);
            }
        }

        /// <summary>
        /// The host's "dialog time HH:MM": the user sets the time (hour 0 to 23) and presses OK;
        /// the listener gets it.
        /// </summary>
        public void UserSetTime(int hourOfDay, int minute)
        {
            TimePicker.Hour = hourOfDay;
            TimePicker.Minute = minute;
            ClickButton(DialogButtonType.Positive);
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }
}
