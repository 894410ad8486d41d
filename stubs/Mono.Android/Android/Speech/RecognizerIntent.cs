// Stand-in for Android.Speech (Mono.Android): the app imports the namespace but calls nothing in
// it; this type only makes the namespace exist.
namespace Android.Speech
{
    public class RecognizerIntent : Java.Lang.Object
    {
        private RecognizerIntent()
        {
        }
    }
}
