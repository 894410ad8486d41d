using Android.App;
using Android.OS;

namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// The account's plan and the plans on offer (PlansFragment), for stores without in-app
    /// purchase.
    /// </summary>
    [Activity]
    public class PlansActivity : AuthorizedActivityBase
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!IsAuthorized)
                return;

            SetContentView(Resource.Layout.PlansActivity);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (!IsAuthorized)
                return;

            Services.AnalyticsService.SendView(this, "Plans");
        }
    }
}
