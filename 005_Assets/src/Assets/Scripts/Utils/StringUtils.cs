/*
 * Small string helpers: human-readable byte sizes, removal of accent marks, and capitalizing the
 * first letter.
 */
using System;
using System.Text;
using System.Globalization;
using System.Linq;

namespace CalraTo.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Uses decimal units of 1000. For example, 999 gives "999 bytes" and 1,536,000 gives "1.54
        /// MB"; negative values fall into the bytes branch. ToString uses the current culture, so
        /// the decimal separator can differ.
        /// </summary>
        public static string ConvertSizeInBytesToText(long bytes)
        {

            string sizeText;
            if (bytes < 1000)
            {
                sizeText = bytes + " bytes";
            }
            else if (bytes >= 1000 && bytes < 1000000)
            {
                sizeText = ((float)bytes / 1000).ToString("0.00") + " kB";
            }
            else if (bytes >= 1000000 && bytes < 1000000000)
            {
                sizeText = ((float)bytes / 1000000).ToString("0.00") + " MB";
            }
            else
            {
                sizeText = ((float)bytes / 1000000000).ToString("0.00") + " GB";
            }

            return sizeText;
        }

        public static string RemoveDiacritism(this string text)
        {
            // FormD splits an accented letter into its base letter plus combining marks; dropping
            // the marks and recomposing turns "é" into "e".
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                Char c = normalizedString[i];
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(c);
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }


        /// <summary>
        /// Throws on null or empty input; otherwise upper-cases only the first character using the
        /// current culture, so "hello" becomes "Hello".
        /// </summary>
        public static string FirstCharToUpper(string input)
{
    switch (input)
    {
        case null: throw new ArgumentNullException(nameof(input));
        case "" : throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
        default: return input.First().ToString().ToUpper() + input.Substring(1);
    }
}
    }
}
