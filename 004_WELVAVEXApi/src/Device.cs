using WELVAVEX.Api.IOs;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Api version class.
    /// </summary>
    public static class ApiRevision
    {
        /// <summary>
        /// Gets the Api version.
        /// </summary>
        /// <returns>The version of the API.</returns>
        public static string Get()
        {
            // If the resource is missing this stream is null and the reader constructor throws, so
            // "unknown" below is never returned in that case.
            Stream dataStream = typeof(CASSYBuffer).GetTypeInfo().Assembly.GetManifestResourceStream("WELVAVEX.Api.rev.txt");
            string revision = "unknown";
            using (StreamReader reader = new StreamReader(dataStream))
            {
                // Only the first line of the resource is used. An empty resource gives null.
                revision = reader.ReadLine();
            }

            return revision;
        }
    }

    /// <summary>
    /// String handling class for CASSY.
    /// </summary>
    public class CASSYTypeName
    {
        #region New public methods

        /// <summary>
        /// Converts type to string.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="type">The type of CASSY.</param>
        public static string TypeToString(CASSYTypes type)
        {
            // The X-ray type has no case here and falls through to "Unsupported device".
            switch (type)
            {
                case CASSYTypes.Mobile:
                    return "Mobile-CASSY";
                case CASSYTypes.Mobile2:
					return "Mobile-CASSY 2";
                case CASSYTypes.MicroVoltage:
                case CASSYTypes.MicroCurrent:
                case CASSYTypes.MicroTemperature:
                    return "Micro-CASSY";
                case CASSYTypes.Pocket:
                    return "Pocket-CASSY";
                case CASSYTypes.Pocket2:
                    return "Pocket-CASSY 2";
                case CASSYTypes.Sensor:
                    return "Sensor-CASSY";
                case CASSYTypes.Sensor2:
                    return "Sensor-CASSY 2";
                case CASSYTypes.Power:
                    return "Power-CASSY";
                case CASSYTypes.PowerAnalyser:
                    return "Power Analyser CASSY";
                default:
                    return "Unsupported device";
            }
        }

        /// <summary>
        /// Converts type and name to string.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="type">Type of the CASSY.</param>
        /// <param name="name">Name of the CASSY.</param>
        public static string TypeAndNameToString(CASSYTypes type, string name)
        {
            // A null name gives a string that starts with " (".
            return name + " (" + TypeToString(type) + ")";
        }
        #endregion
    }

    /// <summary>
    /// Localisation handling for the entire API.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// The culture (language) of the plugin API.
        /// </summary>
        public static CultureInfo Culture
        {
            // This forwards to the resource culture, so setting it changes the language of all
            // strings and exception messages from the resources.
            get { return Properties.Resources.Culture; }
            set { Properties.Resources.Culture = value; }
        }
    }

    /// <summary>
    /// ANSI stream reader class.
    /// </summary>
    public class AnsiStreamReader : StreamReader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnsiStreamReader"/> class.
        /// </summary>
        /// <param name="stream">Stream.</param>
        public AnsiStreamReader(Stream stream) : base(stream, System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252))
        {
        }
        
        #region Public methods
        /// <summary>
        /// Gets a count of how many parameters are in the current position.
        /// </summary>
        /// <value>The peek parameter count.</value>
        public int PeekParameterCount
        {
            get { PeekLine(); return peekedParameters.Length; }
        }

        /// <summary>
        /// Peeks the first parameter as integer.
        /// </summary>
        /// <returns>The integer parameter.</returns>
        public int PeekParameterAsInt()
        {
            return PeekParameterAsInt(0);
        }

        /// <summary>
        /// Peeks the parameter as integer.
        /// </summary>
        /// <returns>The integer parameter.</returns>
        /// <param name="index">The index.</param>
        public int PeekParameterAsInt(int index)
        {
            return (int)Math.Round(PeekParameterAsDouble(index));
        }

        /// <summary>
        /// Peeks the parameter as double.
        /// </summary>
        /// <returns>The double parameter.</returns>
        /// <param name="index">The index.</param>
        public double PeekParameterAsDouble(int index)
        {
            double value;
            return double.TryParse(PeekParameterAsString(index), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Peeks the parameter as boolean.
        /// </summary>
        /// <returns>The parameter as boolean.</returns>
        /// <param name="index">The index.</param>
        public bool PeekParameterAsBoolean(int index)
        {
            bool value;
            return bool.TryParse(PeekParameterAsString(index), out value) ? value : PeekParameterAsDouble(index) != 0;
        }

        /// <summary>
        /// Peeks the parameter as string.
        /// </summary>
        /// <returns>The parameter as string, or an empty string past the last parameter.</returns>
        /// <param name="index">The index.</param>
        public string PeekParameterAsString(int index)
        {
            PeekLine();
            return index >= 0 && index < peekedParameters.Length ? peekedParameters[index] : string.Empty;
        }
        
        /// <summary>
        /// Peeks the line. Its parameters are separated by blanks; a parameter in double quotes may
        /// hold blanks, with "" for a quote.
        /// </summary>
        /// <returns>The line, or null at the end of the stream.</returns>
        public string PeekLine()
        {
            if (peekedParameters == null)
            {
                peekedLine = base.ReadLine();
                peekedParameters = System.Text.RegularExpressions.Regex.Matches(peekedLine ?? string.Empty, "\"((?:[^\"]|\"\")*)\"|\\S+")
                    .Cast<System.Text.RegularExpressions.Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("\"\"", "\"") : m.Value).ToArray();
            }
            return peekedLine;
        }

        /// <summary>
        /// Reads the line, the peeked one if there is one.
        /// </summary>
        /// <returns>The line, or null at the end of the stream.</returns>
        public override string ReadLine()
        {
            string line = PeekLine();
            peekedParameters = null;
            return line;
        }
        #endregion

        private string peekedLine;
        private string[] peekedParameters;
    }

    /// <summary>
    /// Native methods class.
    /// </summary>
    public class NativeMethods
    {
        /// <summary>
        /// Gets a value indicating whether the Windows version is XP or higher.
        /// </summary>
        /// <value><c>true</c> if XP or higher; otherwise, <c>false</c>.</value>
        public static bool IsXPOrHigher{get{return true;}}

        /// <summary>
        /// Prevents the stand by of the PC.
        /// </summary>
        /// <param name="state">True if the stand by should be prevented.</param>
        public static void ThreadPreventStandBy(bool state)
        {
        }
    }
}
