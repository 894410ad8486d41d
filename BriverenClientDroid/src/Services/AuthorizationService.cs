/*
 * Declares an Android service that does nothing beyond the base lifecycle; OnBind returns null, so
 * clients cannot bind to it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Accounts;

namespace Briveren.Client.Droid.Services
{
    [Service]
    class AuthorizationService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
        public override void OnCreate()
        {
            base.OnCreate();
        }


    }
}
