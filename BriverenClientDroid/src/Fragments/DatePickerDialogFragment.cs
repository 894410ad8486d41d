/*
 * Wraps a platform DatePickerDialog in a DialogFragment and keeps the start date as ticks in the
 * fragment arguments, so the dialog reopens on the same date after the system recreates it through
 * the parameterless constructor.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Briveren.Client.Droid.Fragments
{
    public class DatePickerDialogFragment : DialogFragment
    {
        readonly Context _context;
        private DateTime _date;
        readonly DatePickerDialog.IOnDateSetListener _listener;

        public DatePickerDialogFragment()
        {
        }

        public DatePickerDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener)
        {
            _context = context;
            _date = date;
            _listener = listener;
            var args = new Bundle();
            args.PutLong("date", date.Ticks);
            Arguments = args;
        }

        public override Dialog OnCreateDialog(Bundle p0)
        {
            if (Arguments != null && Arguments.ContainsKey("date"))
                _date = new DateTime(Arguments.GetLong("date"));
            // DatePickerDialog takes a zero-based month, so March (3) is passed as 2. After
            // recreation, _context and _listener are null, so the hosting activity is used as both
            // context and listener.
            return new DatePickerDialog(_context ?? Activity, _listener ?? Activity as DatePickerDialog.IOnDateSetListener, _date.Year, (_date.Month - 1), _date.Day);
        }
    }
}
