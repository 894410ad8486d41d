// Stand-in for Java.Net.URLEncoder (Mono.Android): HTML form encoding as Java does it (UTF-8;
// letters, digits and ".-*_" stay, a space becomes "+", every other byte "%XX").
using System.Text;

namespace Java.Net
{
    public class URLEncoder : Java.Lang.Object
    {
        private URLEncoder()
        {
        }

        public static string Encode(string s)
        {
            var encoded = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '*' || c == '_')
                {
                    encoded.Append(c);
                }
                else if (c == ' ')
                {
                    encoded.Append('+');
                }
                else
                {
                    encoded.Append('%').Append(b.ToString("X2"));
                }
            }
            return encoded.ToString();
        }
    }
}
