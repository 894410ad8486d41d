// Stand-in for Android.Net.Uri (Mono.Android): a parsed URI string, custom schemes included.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.Content.IParcelable
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// A null string gives null here, where Android throws NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return uriString == null ? null : new Uri(uriString);
        }

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                return colon < 0 ? null : text.Substring(0, colon);
            }
        }

        private string AfterScheme
        {
            get { return Scheme == null ? text : text.Substring(Scheme.Length + 1); }
        }

        public string Host
        {
            get
            {
                var rest = AfterScheme;
                if (!rest.StartsWith("//"))
                {
                    return null;
                }
                rest = rest.Substring(2);
                int end = rest.IndexOfAny(new[] { '/', '?', '#' });
                var authority = end < 0 ? rest : rest.Substring(0, end);
                int colon = authority.LastIndexOf(':');
                return colon < 0 ? authority : authority.Substring(0, colon);
            }
        }

        public string Path
        {
            get
            {
                var rest = AfterScheme;
                if (rest.StartsWith("//"))
                {
                    int slash = rest.IndexOf('/', 2);
                    rest = slash < 0 ? string.Empty : rest.Substring(slash);
                }
                int end = rest.IndexOfAny(new[] { '?', '#' });
                // The path stays percent-encoded, and an opaque URI such as "mailto:a" gives "a";
                // Android decodes the path and gives null for opaque URIs.
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public string Query
        {
            get
            {
                int question = text.IndexOf('?');
                if (question < 0)
                {
                    return null;
                }
                var query = text.Substring(question + 1);
                int hash = query.IndexOf('#');
                return hash < 0 ? query : query.Substring(0, hash);
            }
        }

        public string GetQueryParameter(string key)
        {
            return QueryPairs().Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();
        }

        private IEnumerable<KeyValuePair<string, string>> QueryPairs()
        {
            if (Query == null)
            {
                yield break;
            }
            foreach (var part in Query.Split('&'))
            {
                int equals = part.IndexOf('=');
                var key = System.Uri.UnescapeDataString(equals < 0 ? part : part.Substring(0, equals));
                var value = equals < 0 ? string.Empty : System.Uri.UnescapeDataString(part.Substring(equals + 1).Replace('+', ' '));
                yield return new KeyValuePair<string, string>(key, value);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
