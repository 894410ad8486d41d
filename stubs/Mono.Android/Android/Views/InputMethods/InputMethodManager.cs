// Stand-in for Android.Views.InputMethods.InputMethodManager (Mono.Android): the soft keyboard.
// There is no keyboard on this device (the host types into views directly), so showing and
// hiding it only succeed.
using Android.OS;

namespace Android.Views.InputMethods
{
    [System.Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    [System.Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return true;
        }
    }
}
