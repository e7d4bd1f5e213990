/*
 * Static helpers that render dates with a given culture's standard patterns and test whether a
 * date falls on the local calendar day.
 */
using System;
using System.Globalization;

namespace Com.BribeRa.Mobile.Core.Date
{
	public static class DateUtil
	{
		public static string FormatDateTime(DateTime date, CultureInfo culture)
		{			
			string dateString = "";

			try
			{
				dateString = date.ToString("g", culture);
			}
			catch (Exception)
			{
				// If formatting with the caller's culture throws, this retries with en-US so that
				// a string is still returned.
				dateString = date.ToString("g", new CultureInfo("en-US"));
			}

			return dateString;
		}

		public static string ToDayName(DateTime date, CultureInfo culture)
		{
			return date.ToString("dddd", culture);
		}

		public static string ToMonthNameAndDay(DateTime date, CultureInfo culture)
		{
			return date.ToString("M", culture);
		}

		public static string ToTimeInterval(DateTime start, DateTime end, CultureInfo culture)
		{
			return ToShortTime(start, culture) + " - " + ToShortTime(end, culture);
		}

		public static string ToShortTime(DateTime date, CultureInfo culture)
		{
			return date.ToString("t", culture);
		}

		public static bool IsToday(DateTime date)
		{
			bool today = false;

			var now = DateTime.Now;

			// Compares the calendar fields only and ignores Kind, so 23:59 yesterday gives false
			// and 00:01 today gives true.
			today = date.Year == now.Year && date.Month == now.Month && date.Day == now.Day;

			return today;
		}
	}
}
