/*
 * String and Guid conversion helpers. They include parsers that return null instead of throwing, a
 * 22-character URL-safe Base64 form of a Guid and its inverse, a lowercase hex HMAC-SHA1, and
 * first-letter capitalization.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Briveren.Web
{
    public static class ConvertExtensions
    {
        public static int? ToNullableInt(this string s)
        {
            int i;
            if (int.TryParse(s, out i)) return i;
            return null;
        }

        public static Guid? ToNullableGuid(this string s)
        {
            Guid id;
            if (Guid.TryParse(s, out id)) return id;
            return null;
        }

        public static DateTime? ToNullableDateTime(this string s)
        {
            DateTime dt;
            // Parsing uses the current culture's date formats.
            if (DateTime.TryParse(s, out dt)) return dt;
            return null;
        }

        public static DateTime? ToNullableDateTimeUtc(this string s)
        {
            DateTime dt;
            // A string without zone information parses as Unspecified, and ToUniversalTime treats
            // it as local time.
            if (DateTime.TryParse(s, out dt)) return dt.ToUniversalTime();
            return null;
        }

        public static string ToBase64UrlString(this Guid value)
        {
            // A Guid's 16 bytes encode to 24 Base64 characters ending in "==". Dropping those two
            // leaves 22 characters, and / and + become _ and - so the result fits in a URL.
            return Convert.ToBase64String(value.ToByteArray())
                   .Substring(0, 22)
                   .Replace("/", "_")
                   .Replace("+", "-");
        }

        public static Guid? FromBase64UrlString(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null; //Error: Value is not valid
            }
            if (value.Length != 22)
            {
                return null; //Error: Value is not valid
            }
            try
            {
                // Reverses the character mapping and restores the "==" padding. Strings of 22
                // characters that are not valid Base64 end up in the catch and return null.
                return new Guid(Convert.FromBase64String(value.Replace("_", "/").Replace("-", "+") + "=="));
            }
            catch (FormatException)
            {
                return null; //Error: Value is not valid
            }
        }

        /// <summary>
        /// Creates a hash based on SHA1 value in Hex presentation
        /// </summary>
        /// <param name="stringToHash">String to be hashed</param>
        /// <param name="privateKey">Encrypt key</param>
        /// <returns>HEX presentation string</returns>
        public static string ToHashHmac(this string stringToHash, string privateKey)
        {
            using (HMACSHA1 myhmacsha1 = new HMACSHA1(Encoding.UTF8.GetBytes(privateKey)))
            {
                byte[] byteArray = myhmacsha1.ComputeHash(Encoding.UTF8.GetBytes(stringToHash));
                // SHA1 gives 20 bytes, so the result is 40 lowercase hex digits once the dashes
                // are removed.
                var returnValue = BitConverter.ToString(byteArray).Replace("-", String.Empty).ToLower();
                return returnValue;
            }
        }

        public static string ToUpperFirst(this string input)
            {
            // Null input gives an empty string, not null.
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            else
            {
                var chars = input.ToCharArray();
                // Only the first character changes, and it uses invariant rules, so the result
                // does not depend on the current culture.
                chars[0] = char.ToUpperInvariant(chars[0]);
                return new string(chars);
            }
            }
    }
}
