// Stand-in for play.billing.v3.IPlayListener (Google Play in-app billing v3 component): the app's
// listener of the billing service's connection.
namespace play.billing.v3
{
    public interface IPlayListener
    {
        void Connected();

        void Disconnected();
    }
}
