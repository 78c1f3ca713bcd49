/*
 * Exception type for device errors; one constructor first fills a message template with a letter
 * picked from an index, then passes the result to Exception.
 */
using System;
using System.Globalization;

namespace WELVAVEX.Api
{
	public class CASSYException : Exception
	{
		public CASSYException()
		{
		}

		public CASSYException(string message)
			: base(message)
		{
		}

		public CASSYException(string message, int abxy)
			: base(GetErrorString(message, abxy))
		{
		}

		public CASSYException(string message, Exception exception)
			: base(message, exception)
		{
		}

		/// <summary>
		/// Fills placeholder {0} with a letter: -1 gives 'T', 0–1 give 'A'–'B', 2–3 give 'X'–'Y',
		/// and 4–8 give 'V'–'Z'. For example, 5 gives (char)(86 + 1) = 'W'. A null message, or any
		/// other index, is returned unformatted.
		/// </summary>
		private static string GetErrorString(string message, int abxy)
		{
			if (message != null)
			{
				switch (abxy)
				{
				case -1:
					return string.Format(CultureInfo.InvariantCulture, message, 'T');
				case 0:
				case 1:
					return string.Format(CultureInfo.InvariantCulture, message, (char)(65 + abxy));
				case 2:
				case 3:
					return string.Format(CultureInfo.InvariantCulture, message, (char)(88 + abxy - 2));
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
					return string.Format(CultureInfo.InvariantCulture, message, (char)(86 + abxy - 4));
				}
			}
			return message;
		}
	}
}
