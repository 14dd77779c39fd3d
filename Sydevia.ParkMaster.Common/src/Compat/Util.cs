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

		public static byte CRC8(byte[] buffer)
		{
			byte b = 222;
			byte[] array = buffer;
			foreach (byte b2 in array)
			{
				b ^= b2;
				for (int j = 0; j < 8; j++)
				{
					if ((b & 0x80) != 0)
					{
						b = (byte)((b << 1) ^ 0x31);
					}
					else
					{
						b <<= 1;
					}
				}
			}
			return b;
		}

		public static byte BitArrayToByte(BitArray ba)
		{
			byte b = 0;
			byte b2 = 0;
			byte b3 = 1;
			while (b2 < 8)
			{
				byte b4 = b;
				bool value = ba.Get(b2);
				int val;
				if (!value)
				{
					val = 0;
				}
				else
				{
					val = b3;
				}
				b = (byte)((uint)b4 + val);
				b2++;
				b3 *= 2;
			}
			return b;
		}
	}
}
