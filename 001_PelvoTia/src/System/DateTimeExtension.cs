/*
 * Converts between DateTime and fractional days since oaDateStart; FromOADate ignores its
 * receiver, so 1.5 gives the start plus 36 hours.
 */
using System;

namespace System
{
	static class DateTimeExtension
	{
		public static DateTime FromOADate(this DateTime dateTime, double d)
		{
			return oaDateStart.AddDays(d);
		}

		public static double ToOADate(this DateTime dateTime)
		{
			return dateTime.Subtract(oaDateStart).TotalDays;
		}
		private static DateTime oaDateStart = new DateTime(1899, 12, 30);
	}
}
