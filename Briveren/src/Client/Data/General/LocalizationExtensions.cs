/*
 * Picks one plural form from a '|'-separated string by count and language, then puts the count
 * into it. A count of 0 selects index 0 and a count of 1 selects index 1 in every language branch.
 * The higher indexes depend on each language's rules.
 */
using System;
using Briveren.Client.Localization;

namespace Briveren.Client.Data.General
{
    public static class LocalizationExtensions
    {
        /// <summary>
        /// Pluralize serialized array of strings. ex. "string is|strings are"
        /// No10 in pluralization rules http://unicode.org/repos/cldr-tmp/trunk/diff/supplemental/language_plural_rules.html
        /// </summary>
        /// <param name="serializedArr">Serialized array of strings ex. "string is|strings are"</param>
        /// <param name="count">Count to pluralize by</param>
        /// <param name="lang">Culture to use. Default Culture.Current is used</param>
        /// <exception cref="System.FormatException">When serializedArray doesn't contain 3 elements</exception>
        /// <returns>Pluralized string by actual count</returns>
        public static string Pluralize(this string serializedArr, int count, string lang = null)
        {
            //current ISO 639-1 language from current culture
            if (lang == null)
            {
                // If no language is passed and there is no usable current culture, the method
                // returns an empty string before the input is even checked.
                if (i18n.Culture == null || string.IsNullOrWhiteSpace(i18n.Culture.TwoLetterISOLanguageName))
                {
                    return string.Empty;
                }
                lang = i18n.Culture.TwoLetterISOLanguageName;
            }
            if (string.IsNullOrWhiteSpace(serializedArr))
            {
                return string.Empty; //nothing to pluralize
            }
            var strArr = serializedArr.Split('|');
            // Only a minimum of three forms is checked. The sk, cs, ru and pl branches can select
            // index 3, so for them a count that reaches that branch needs a fourth form in the
            // string.
            if (strArr.Length < 3)
            {
                throw new FormatException(string.Format("There are less then 3 pluralization forms in 'serializedArr': '{0}'", serializedArr));
            }
            var index = 0;
            switch (lang)
            {
                case "sk":
                case "cs":
                    // Example: a count of 3 picks index 2 and a count of 5 picks index 3. Negative
                    // counts also fall to index 3.
                    if (count == 0)
                    {
                        index = 0;
                    }
                    else if (count == 1)
                    {
                        index = 1;
                    }
                    else if (count >= 2 && count <= 4)
                    {
                        index = 2;
                    }
                    else
                        index = 3;
                    break;
                case "en":
                case "pt":
                case "it":
                case "da":
                case "de":
                case "es":
                case "fr":
                case "id":
                case "iv":
                case "el":
                case "no":
                case "sv":
                // Any language not listed elsewhere shares this three-form rule: 0, then 1, then
                // everything else, including negative counts.
                default:
                    if (count == 0)
                    {
                        index = 0;
                    }
                    else if (count == 1)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = 2;
                    }
                    break;
                case "ru":
                    if (count == 0)
                    {
                        index = 0;
                    }
                    else if ((count % 10) == 1 && (count % 100) != 11)
                    {
                        index = 1; //$CodeCoverage$
                    }
                    else if ((count % 10) >= 2 && (count % 10) <= 4 && ((count % 100) < 10 || (count % 100) >= 20))
                    {
                        index = 2;
                    }
                    else
                        index = 3;
                    break;
                case "pl":
                    if (count == 0)
                    {
                        index = 0;
                    }
                    else if (count == 1)
                    {
                        index = 1;
                    }
                    else if ((count % 10) >= 2 && (count % 10) <= 4 && ((count % 100) < 10 || (count % 100) >= 20))
                    {
                        index = 2;
                    }
                    else
                        index = 3;
                    break;
            }
            // Both the {count} and {Count} placeholders are replaced, with the number formatted by
            // the current culture.
            return strArr[index].Replace("{count}", count.ToString()).Replace("{Count}", count.ToString());
        }
    }
}
