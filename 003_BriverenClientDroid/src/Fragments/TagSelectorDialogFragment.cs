using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Briveren.Client.Droid.Fragments
{
    /// <summary>
    /// Wraps a DatePickerDialog that opens at the given date and reports the choice to the
    /// listener.
    /// </summary>
    public class TagSelectorDialogFragment : DialogFragment
    {
        readonly Context _context;
        private DateTime _date;
        readonly DatePickerDialog.IOnDateSetListener _listener;

        public TagSelectorDialogFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener)
        {
            _context = context;
            _date = date;
            _listener = listener;
        }

        public override Dialog OnCreateDialog(Bundle p0)
        {
            // DateTime months run 1 to 12, while DatePickerDialog expects 0 to 11.
            return new DatePickerDialog(_context, _listener, _date.Year, (_date.Month - 1), _date.Day);
        }
    }
}
