using System.Globalization;
using System.Threading;


namespace PelvoTia.Droid
{
    /// <summary>
    /// The phone's language as a .NET culture, e.g. the locale de_DE gives "de-DE".
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo[] GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            CultureInfo culture;
            try
            {
                culture = new CultureInfo(locale.ToLanguageTag());
            }
            catch (CultureNotFoundException)
            {
                // A region .NET does not know falls back to the language alone, and that to English.
                try { culture = new CultureInfo(locale.Language); }
                catch (CultureNotFoundException) { culture = new CultureInfo("en"); }
            }
            return new[] { culture };
        }

        /// <summary>
        /// Sets the culture for the calling thread and for threads started later.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }
}
