/*
 * Builds Russian time text: a fixed "HH:mm:ss dd.MM.yyyy" stamp from the date's own fields, and
 * the noun form that follows a count of days, hours or minutes. Seconds always get the
 * abbreviation.
 */
using System;

namespace Sydevia.ParkMaster.Common.Compat
{
	public static class DateFormatter
	{
		public static string FormatDateTime(DateTime date)
		{
			return date.Hour.ToString("D2") + ":" + date.Minute.ToString("D2") + ":" + date.Second.ToString("D2") + " " +
				date.Day.ToString("D2") + "." + date.Month.ToString("D2") + "." + date.Year.ToString("D4");
		}

		/// <summary>
		/// Counts ending in 11 to 14 take the "many" form. Otherwise a last digit of 1 takes the
		/// singular, 2 to 4 the "few" form, and 0 or 5 to 9 the "many" form: 21 gives день, 12
		/// gives дней, 3 gives дня. Negative counts not ending in 0 give a negative remainder and
		/// fall to the abbreviation.
		/// </summary>
		public static string GetTextDays(int count)
		{
			switch (count % 100)
			{
				case 11:
				case 12:
				case 13:
				case 14:
					return "дней";
			}
			switch (count % 10)
			{
				case 0:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					return "дней";
				case 1:
					return "день";
				case 2:
				case 3:
				case 4:
					return "дня";
				default:
					return "д";
			}
		}

		public static string GetTextHours(int count)
		{
			switch (count % 100)
			{
				case 11:
				case 12:
				case 13:
				case 14:
					return "часов";
			}
			switch (count % 10)
			{
				case 0:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					return "часов";
				case 1:
					return "час";
				case 2:
				case 3:
				case 4:
					return "часа";
				default:
					return "ч";
			}
		}

		public static string GetTextMins(int count)
		{
			switch (count % 100)
			{
				case 11:
				case 12:
				case 13:
				case 14:
					return "минут";
			}
			switch (count % 10)
			{
				case 0:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
					return "минут";
				case 1:
					return "минута";
				case 2:
				case 3:
				case 4:
					return "минуты";
				default:
					return "мин";
			}
		}

		public static string GetTextSecs(int count)
		{
			return "сек";
		}
	}
}
