/*
 * Wraps a date that may be empty, read from or written to Converter's eight-byte BCD layout.
 * SetBCD and SetDateTime clear the empty flag when they get a real date, and SetNull sets it. An
 * empty value encodes to eight zero bytes, because DateToBytes clears any date not after
 * CardDateMin.
 */
using System;

namespace Sydevia.ParkMaster.Common.Compat
{
	public class clDateTimeBCD
	{
		/// <summary>
		/// Only SetDateTime sets this text and only SetNull clears it; SetBCD leaves it as it was.
		/// </summary>
		public string Datetime = null;

		private DateTime value;

		private bool isnull = true;

		public void SetNull()
		{
			isnull = true;
			Datetime = null;
			value = Converter.CardDateMin;
		}

		public bool SetBCD(byte[] block, int startindex, int size)
		{
			value = Converter.BytesToDate(startindex, block);
			if (value == Converter.CardDateMin)
			{
				isnull = true;
				return false;
			}
			isnull = false;
			return true;
		}

		public byte[] GetBCD()
		{
			byte[] result = new byte[8];
			Converter.DateToBytes(value, 0, result);
			return result;
		}

		public bool IsNull()
		{
			return isnull;
		}

		/// <summary>
		/// An empty value returns the current time, not a marker, while the ToString overloads
		/// return fixed placeholders instead.
		/// </summary>
		public DateTime GetDateTime()
		{
			if (isnull)
			{
				return DateTime.Now;
			}
			return value;
		}

		public override string ToString()
		{
			if (!isnull)
			{
				return value.ToString("yyyy-MM-dd HH:mm:ss");
			}
			return "1910-10-10 10:10:10";
		}

		public string ToString(string format)
		{
			if (!isnull)
			{
				return value.ToString(format);
			}
			return "-";
		}

		public void SetDateTime(DateTime val)
		{
			value = val;
			Datetime = val.ToString("yyyy-MM-dd HH:mm:ss");
			isnull = false;
		}
	}
}
