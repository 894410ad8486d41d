// Stand-in for Java.Util.Locale (Mono.Android): a language and country.
namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language)
            : this(language, string.Empty)
        {
        }

        public Locale(string language, string country)
        {
            Language = language ?? string.Empty;
            Country = country ?? string.Empty;
        }

        public static Locale Default { get; private set; } = new Locale("en", "US");

        public string Language { get; private set; }

        public string Country { get; private set; }

        public override string ToString()
        {
            return Country.Length == 0 ? Language : Language + "_" + Country;
        }
    }
}
