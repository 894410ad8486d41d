// Stand-in for Java.Lang.String and ICharSequence (Mono.Android), with Java's format syntax
// (%s, %d, %1$s, %.1f, %%) for Android's string resources.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? string.Empty;
        }

        public int Length()
        {
            return value.Length;
        }

        public override string ToString()
        {
            return value;
        }

        public static implicit operator String(string value)
        {
            return value == null ? null : new String(value);
        }

        private static readonly Regex Specifier = new Regex(@"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([a-zA-Z%])");

        /// <summary>
        /// Formats like java.lang.String.format.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            if (format == null)
            {
                return null;
            }
            int next = 0;
            return Specifier.Replace(format, m =>
            {
                var conversion = m.Groups[5].Value;
                if (conversion == "%")
                {
                    return "%";
                }
                if (conversion == "n")
                {
                    return "\n";
                }
                int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                object arg = args != null && index < args.Length ? args[index] : null;
                var text = new StringBuilder();
                switch (conversion.ToLowerInvariant())
                {
                    case "d":
                        text.Append(System.Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture));
                        break;
                    case "f":
                        int precision = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 6;
                        text.Append(System.Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + precision, CultureInfo.CurrentCulture));
                        break;
                    default:
                        text.Append(arg == null ? "null" : arg.ToString());
                        break;
                }
                if (m.Groups[3].Success)
                {
                    int width = int.Parse(m.Groups[3].Value);
                    return m.Groups[2].Value.Contains("-") ? text.ToString().PadRight(width) : text.ToString().PadLeft(width, m.Groups[2].Value.Contains("0") ? '0' : ' ');
                }
                return text.ToString();
            });
        }
    }
}
