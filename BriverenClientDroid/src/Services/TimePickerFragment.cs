/*
 * Time picker dialog fragment that opens on the given hour and minute, using the current time for
 * any left null. It passes the chosen time to a callback.
 */
using Android.App;
using Android.OS;
using Android.Text.Format;
using Android.Views;
using Java.Util;
using Android.Widget;

namespace Briveren.Client.Droid.Services
{
    public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        System.Action<int, int> actionOnTimeSet;
        int? defaultHours;
        int? defaultMinutes;
        public TimePickerFragment()
        {

        }

        public TimePickerFragment(System.Action<int, int> actionOnTimeSet, int? defaultHours, int? defaultMinutes)
        {
            this.defaultHours = defaultHours;
            this.defaultMinutes = defaultMinutes;
            this.actionOnTimeSet = actionOnTimeSet;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var c = Calendar.Instance;
            // HourOfDay is the 24-hour field, 0 to 23, matching what the dialog expects regardless
            // of display mode.
            int hourOfDay = defaultHours.HasValue ? defaultHours.Value : c.Get(CalendarField.HourOfDay);
            int minute = defaultMinutes.HasValue ? defaultMinutes.Value : c.Get(CalendarField.Minute);
            // The clock shows 12- or 24-hour format according to the user's system setting.
            return new TimePickerDialog(Activity, this, hourOfDay, minute, DateFormat.Is24HourFormat(Activity));
        }

        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // Does nothing if the fragment was built with the no-argument constructor, since the
            // callback is then null.
            actionOnTimeSet?.Invoke(hourOfDay, minute);
        }

    }
}
