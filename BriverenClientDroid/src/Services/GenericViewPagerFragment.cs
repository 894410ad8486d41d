using System;
using Android.Views;
using Android.OS;
using Android.App;

namespace Briveren.Client.Droid.Services
{
    /// <summary>
    /// Fragment whose view is built by a delegate handed in by the caller, so pages can be defined
    /// inline.
    /// </summary>
    public class GenericViewPagerFragment : Fragment
    {
        private Func<LayoutInflater, ViewGroup, Bundle, View> _view;

        /// <summary>
        /// Android recreates fragments through the no-argument constructor,
        /// so the delegate is not available after recreation.
        /// </summary>
        public GenericViewPagerFragment()
        {
        }

        public GenericViewPagerFragment(Func<LayoutInflater, ViewGroup, Bundle, View> view)
        {
            _view = view;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return _view != null ? _view(inflater, container, savedInstanceState) : null;
        }
    }
}
