/*
 * Converts dates to and from text, treating DateTime.MinValue as "no date" and mapping it to and
 * from the empty string. When no culture or format is given, ru-RU is used. It also computes a
 * CRC-8 and packs a BitArray into a byte.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Sydevia.ParkMaster.Common.Compat
{
	public class Util
	{
		private static readonly DateTime _NoDate = DateTime.MinValue;

		public static DateTime NO_DATE => _NoDate;

		public static DateTime String2DateTime(string datetime)
		{
			if (string.IsNullOrEmpty(datetime))
			{
				return NO_DATE;
			}
			DateTimeFormatInfo dateTimeFormat = new CultureInfo("ru-RU").DateTimeFormat;
			// DateTime.Parse throws FormatException on text it cannot read; only null or empty
			// input gives NO_DATE.
			return DateTime.Parse(datetime, dateTimeFormat);
		}

		public static DateTime String2DateTime(string datetime, CultureInfo culture)
		{
			if (string.IsNullOrEmpty(datetime))
			{
				return NO_DATE;
			}
			return DateTime.Parse(datetime, culture.DateTimeFormat);
		}

		public static string DateTime2String(DateTime datetime)
		{
			if (datetime == NO_DATE)
			{
				return "";
			}
			DateTimeFormatInfo dateTimeFormat = new CultureInfo("ru-RU").DateTimeFormat;
			return datetime.ToString(dateTimeFormat);
		}

		public static string DateTime2String(DateTime datetime, string DateTimeFormat)
		{
			if (datetime == NO_DATE)
			{
				return "";
			}
			if (string.IsNullOrEmpty(DateTimeFormat))
			{
				return DateTime2String(datetime);
			}
			return datetime.ToString(DateTimeFormat);
		}

		/// <summary>
		/// Runs an MSB-first CRC-8 with polynomial 0x31, starting from 222 and with no final XOR;
		/// an empty buffer returns 222.
		/// </summary>
		public static byte CRC8(byte[] buffer)
		{
			byte crc = 222;
			foreach (byte value in buffer)
			{
				crc ^= value;
				for (int j = 0; j < 8; j++)
				{
					if ((crc & 0x80) != 0)
					{
						crc = (byte)((crc << 1) ^ 0x31);
					}
					else
					{
						crc <<= 1;
					}
				}
			}
			return crc;
		}

		/// <summary>
		/// Bit i adds 2^i for the first eight bits. A BitArray shorter than 8 makes Get throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static byte BitArrayToByte(BitArray ba)
		{
			byte result = 0;
			byte index = 0;
			byte bit = 1;
			while (index < 8)
			{
				if (ba.Get(index))
				{
					result += bit;
				}
				index++;
				bit *= 2;
			}
			return result;
		}
	}
}
