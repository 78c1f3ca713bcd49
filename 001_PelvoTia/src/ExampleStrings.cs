using System.Collections;
using System.Globalization;

namespace PelvoTia
{
    /// <summary>
    /// Texts read from stored files, such as the examples, which are written in the language named
    /// by their xml:lang.
    /// </summary>
    public static class ExampleStrings
    {
        /// <summary>
        /// A unit that is a word (a Unit_ text of Languages, e.g. "Impulse" in a German file) is
        /// given in the language shown. Unit symbols such as "V" or "m/s" are the same in every
        /// language and are returned unchanged, as is every unit when xmlLang is empty or unknown.
        /// </summary>
        public static string TranslateUnit(string unit, string xmlLang)
        {
            if (string.IsNullOrEmpty(unit) || string.IsNullOrEmpty(xmlLang))
                return unit;
            CultureInfo fileCulture;
            try
            {
                fileCulture = new CultureInfo(xmlLang);
            }
            catch (CultureNotFoundException)
            {
                return unit;
            }
            var texts = Languages.ResourceManager.GetResourceSet(fileCulture, true, true);
            if (texts != null)
                foreach (DictionaryEntry text in texts)
                    if (((string)text.Key).StartsWith("Unit_", System.StringComparison.Ordinal) && unit.Equals(text.Value))
                        return Languages.ResourceManager.GetString((string)text.Key, Languages.Culture);
            return unit;
        }
    }
}
