/*
 * Maps a language code to a text encoding. English and Russian both get
 * Encoding.GetEncoding(1251), Utf8 gets Encoding.UTF8, and any code missing from the table falls
 * back to Encoding.GetEncoding(1251).
 */
using System.Collections.Generic;
using Brasazo.OtdrDataFormat.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    public static class LanguageCodes
    {
        private static readonly Dictionary<LanguageCode, Encoding> EncodingsMap =
            new Dictionary<LanguageCode, Encoding>
            {
                {LanguageCode.English, Encoding.GetEncoding(1251)},
                {LanguageCode.Russian, Encoding.GetEncoding(1251)},
                {LanguageCode.Utf8, Encoding.UTF8}
            };

        public static Encoding GetEncoding(this LanguageCode languageCode)
        {
            return EncodingsMap.TryGetValue(languageCode, out Encoding result) ? result : Encoding.GetEncoding(1251);
        }
    }
}
