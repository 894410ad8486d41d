// Stand-in for Android.Accounts (Mono.Android): the app imports the namespace but calls nothing in
// it; this type only makes the namespace exist.
namespace Android.Accounts
{
    public class AccountManager : Java.Lang.Object
    {
        private AccountManager()
        {
        }
    }
}
