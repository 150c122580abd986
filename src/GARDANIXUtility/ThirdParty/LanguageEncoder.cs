using System.Globalization;
using System.Text;

namespace GARDANIXUtility.ThirdParty
{
    public static class LanguageEncoder
    {
        /// <summary>
        /// Text from an oven PC whose bytes were read one by one (Latin-1), read again in the ANSI code page of
        /// that PC's language (a culture name such as "zh-CN"); null stays null.
        /// </summary>
        public static string EncodeLanguage(this string text, string language)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(language))
            {
                return text;
            }
            var codePage = CultureInfo.GetCultureInfo(language).TextInfo.ANSICodePage;
            // Latin-1 turns each char up to U+00FF back into its one byte; a char above that
            // becomes '?' and its byte is lost.
            return Encoding.GetEncoding(codePage).GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(text));
        }
    }
}
