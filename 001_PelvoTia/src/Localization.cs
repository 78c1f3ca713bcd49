using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace PelvoTia
{
    /// <summary>
    /// Container for the localization information
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Supported languages
        /// </summary>
        public static readonly List<string> Languages = new List<string> { "en", "de" };

        /// <summary>
        /// The resource file
        /// </summary>
        private const string ResourceId = "PelvoTia.Languages";

        /// <summary>
        /// Returns the currently configured culture or the closest available 
        /// supported culture.  Defaults to language[0], or the first element in the
        /// collection of languages.
        /// </summary>
        public static CultureInfo TranslatedCulture
        {
            get
            {
                // Cultures are checked in the order the platform returns them. The first one whose
                // full or two-letter name is supported is returned unchanged, so "de-AT" stays
                // "de-AT".
                var systemCultures = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                foreach (var culture in systemCultures)
                {
                    if (Languages.Contains(culture.Name) || Languages.Contains(culture.TwoLetterISOLanguageName))
                    {
                        return culture;
                    }
                }
                // If nothing matches, or the list is empty, this falls back to "en".
                return new CultureInfo(Languages[0]);
            }
        }

        /// <summary>
        /// Default culture (the first supported language)
        /// </summary>
        public static CultureInfo SystemCulture
        {
            get
            {
                var sysCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                return new CultureInfo(Languages[0]);
            }
        }

        /// <summary>
        /// Returns the translation for the specified text
        /// </summary>
        public static string Translate(string text, string text0)
        {
            if (text == null)
            {
                return string.Empty;
            }

            // get the resource string, fall back to the text itself
            var manager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            // A new ResourceManager is made on every call. A key with no entry for the culture
            // comes back null, so the key text itself is shown.
            var t = manager.GetString(text, TranslatedCulture);

            if (t == null)
            {
                t = text;
            }

            // A null text0 removes "{0}". The one-argument overload passes "{0}" so the
            // placeholder stays in place.
            t = t.Replace("{0}", text0);

            // replace placeholders enclosed in '%'s
            if (t.Contains("%"))
            {
                // Odd indexes are placeholder names and even ones are literal text, so "a
                // %DEVICETYPE% b" gives ["a ", "DEVICETYPE", " b"].
                string[] elements = t.Split(new char[] { '%' });
                t = elements[0];
                // The iterator appends the text after each name, so that text is still added after
                // continue. Unknown names and any text after an unpaired '%' are dropped.
                for (int i = 1; i < elements.Length; t += (i + 1 < elements.Length ? elements[i + 1] : string.Empty), i += 2)
                {
                    if (elements[i] == "DEVICETYPE")
                    {
						if (Device.Idiom == TargetIdiom.Desktop)
						{
							t += "PC";
							continue;
						}
						if (Device.Idiom == TargetIdiom.Phone)
						{
							t += ((Device.RuntimePlatform == "iOS") ? "iPhone" : PelvoTia.Languages.Smartphone);
							continue;
						}
						if (Device.Idiom == TargetIdiom.Tablet)
						{
							t += ((Device.RuntimePlatform == "iOS") ? "iPad" : PelvoTia.Languages.TabletComputer);
							continue;
						}
						// Any other idiom is described as a tablet.
						t += PelvoTia.Languages.TabletComputer;
						continue;
                    }
                }
            }

            return t;
        }

        /// <summary>
        /// Returns the translation for the specified text
        /// </summary>
        public static string Translate(string text)
        {
            return Translate(text, "{0}");
        }
    }

    /// <summary>
    /// Translate Extension
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// constructor
        /// </summary>
        public TranslateExtension()
        {
            ci = Localization.TranslatedCulture;
        }

        /// <summary>
        /// The resource file
        /// </summary>
        private const string ResourceId = "PelvoTia.Languages";

        private readonly CultureInfo ci;

        public string Text { get; set; }
        public string Text0 { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Localization.Translate(Text, Text0);
        }
    }
}
