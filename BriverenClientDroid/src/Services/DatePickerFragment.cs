/*
 * Date picker dialog fragment that opens on the given year, month and day, falling back to today's
 * value for each one left null. It passes the chosen date to a callback.
 */
using System;
using Android.OS;
using Android.Widget;
using Android.App;

namespace Briveren.Client.Droid.Services
{
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        Action<int, int, int> actionOnDateSet;
        int? defualtYear;
        int? defaultMonth;
        int? defaultDay;

        public DatePickerFragment()
        {
        }

        public DatePickerFragment(Action<int, int, int> actionOnDateSet, int? defualtYear, int? defaultMonth, int? defaultDay)
        {
            this.defaultDay = defaultDay;
            this.defaultMonth = defaultMonth;
            this.defualtYear = defualtYear;
            this.actionOnDateSet = actionOnDateSet;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var c = Java.Util.Calendar.Instance;
            int year = defualtYear.HasValue ? defualtYear.Value : c.Get(Java.Util.CalendarField.Year);
            // Months are zero-based here as in Java Calendar and DatePickerDialog, so a
            // defaultMonth of 0 means January and the callback gets the same convention.
            int month = defaultMonth.HasValue ? defaultMonth.Value : c.Get(Java.Util.CalendarField.Month);
            int day = defaultDay.HasValue ? defaultDay.Value : c.Get(Java.Util.CalendarField.DayOfMonth);
            return new DatePickerDialog(Activity, this, year, month, day);
        }

        public void OnDateSet(Android.Widget.DatePicker view, int year, int month, int day)
        {
            // The no-argument constructor leaves the callback null, and a selection then does
            // nothing.
            actionOnDateSet?.Invoke(year, month, day);
        }
    }
}
