/*
 * Converts .NET values to and from fixed byte layouts: packed BCD dates and numbers, integers at
 * byte offsets, code-page 1251 text fields, single bits and a 28-byte cash block. The array
 * helpers write in place at a start offset into a caller-owned array, so the caller must size it;
 * the readers read from the same offsets. BytesToDate and DateToBytes share one eight-byte date
 * layout, and CardDateMin marks an empty date in both directions. It also wraps a fixed-key Triple
 * DES transform, and renders seconds as clock text and whole amounts as Russian words.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace Sydevia.ParkMaster.Common.Compat
{
	public class Converter
	{
		/// <summary>
		/// Selects the TimeToString layout: days plus hours:minutes:seconds, hours:minutes, or
		/// minutes:seconds.
		/// </summary>
		public enum FormatString : byte
		{
			d_hhmmss,
			hhmm,
			mmss
		}

		/// <summary>
		/// Stripped from both ends of text fields: character code 167 and NUL, so zero-padded
		/// fields read back without their padding.
		/// </summary>
		private static readonly char[] whiteSymbols = new char[2]
		{
			Convert.ToChar(167),
			Convert.ToChar(0)
		};

		public const string CardDateMinString = "2000-01-01";

		public const string CardTimeMinString = "00:00:00";

		/// <summary>
		/// Added to the two-digit BCD year on reading; CardDateMin, built from it, stands for an
		/// empty date.
		/// </summary>
		public static readonly int CardYearMin = 2000;

		public static readonly DateTime CardDateMin = new DateTime(CardYearMin, 1, 1, 0, 0, 0, 0);

		/// <summary>
		/// 24 bytes is the three-key Triple DES key length; every encrypt and decrypt helper here
		/// uses this key, so the ciphertext only round-trips through this class.
		/// </summary>
		private static readonly byte[] desKey = new byte[24]
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			11,
			12,
			13,
			14,
			15,
			16,
			17,
			18,
			19,
			20,
			21,
			22,
			23,
			24
		};

		/// <summary>
		/// Eight bytes, matching the Triple DES block size.
		/// </summary>
		private static readonly byte[] desIV = new byte[8]
		{
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8
		};

		/// <summary>
		/// The high nibble gives the tens and the low nibble the units: 0x59 (89) gives 5*10 + 89 -
		/// 80 = 59. Nibbles above 9 are not rejected.
		/// </summary>
		private static int BCDToInt(byte bIn)
		{
			return bIn / 16 * 10 + bIn - bIn / 16 * 16;
		}

		/// <summary>
		/// Reads two BCD bytes as a hundreds pair and a units pair: 0x20, 0x24 gives 2024.
		/// </summary>
		public static short BCDToShort(int start, byte[] data)
		{
			short hundreds = (short)BCDToInt(data[start]);
			short units = (short)BCDToInt(data[start + 1]);
			return (short)(hundreds * 100 + units);
		}

		/// <summary>
		/// Inverse of BCDToShort: 2024 becomes 0x20, 0x24. IntToBCD keeps only two digits per byte,
		/// so hundreds above 99 lose their leading digits.
		/// </summary>
		public static void ShortToBCD(short value, int start, byte[] data)
		{
			int hundreds = value / 100;
			int units = value - hundreds * 100;
			data[start] = IntToBCD(hundreds);
			data[start + 1] = IntToBCD(units);
		}

		/// <summary>
		/// Writes two bytes in the machine's byte order.
		/// </summary>
		public static void WriteShortToStream(Stream stream, short b)
		{
			byte[] bytes = BitConverter.GetBytes(b);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// XORs message[0] through message[Length-2], so the last byte is left out; a one- or
		/// two-byte message returns message[0].
		/// </summary>
		public static byte Xor(byte[] message)
		{
			byte b = message[0];
			for (int i = 1; i < message.Length - 1; i++)
			{
				b ^= message[i];
			}
			return b;
		}

		public static void WriteIntToStream(Stream stream, uint b)
		{
			byte[] bytes = BitConverter.GetBytes(b);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Sets or clears one bit of data[start] (index 0 is the least significant bit) without
		/// touching the others.
		/// </summary>
		public static void BooleanToBit(bool value, byte index, short start, byte[] data)
		{
			if (index >= 9)
			{
				return;
			}
			byte[] masks = new byte[8]
			{
				1,
				2,
				4,
				8,
				16,
				32,
				64,
				128
			};
			// The bit is already set, so only clearing it changes the byte; adding or subtracting
			// the mask only when the bit differs acts like OR and AND-NOT.
			if ((data[start] & masks[index]) == masks[index])
			{
				if (!value)
				{
					data[start] -= masks[index];
				}
			}
			else if (value)
			{
				data[start] += masks[index];
			}
		}

		public static byte BooleanToByte(bool value)
		{
			if (value)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Writes the eight bytes of the value into a Triple DES encryptor. Closing the
		/// CryptoStream flushes the padded final block, so it must happen before ToArray; the
		/// result is 16 bytes, which DESDeCryptInt64 expects.
		/// </summary>
		public static byte[] DESCryptInt64(ulong data)
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, new TripleDESCryptoServiceProvider()
				.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
			new BinaryWriter(cryptoStream).Write(data);
			cryptoStream.Close();
			memoryStream.Close();
			return memoryStream.ToArray();
		}

		/// <summary>
		/// BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix. With the default
		/// padding, the output is the input length rounded up to the next multiple of 8, plus a
		/// whole block when the length is already a multiple: 10 bytes give 16, and 16 give 24.
		/// </summary>
		public static byte[] DESCryptBytes(byte[] data)
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, new TripleDESCryptoServiceProvider()
				.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
			new BinaryWriter(cryptoStream).Write(data);
			cryptoStream.Close();
			memoryStream.Close();
			return memoryStream.ToArray();
		}

		/// <summary>
		/// Decrypts exactly the first 16 bytes of arr, the size DESCryptInt64 produces, and returns
		/// the first eight plaintext bytes as the value.
		/// </summary>
		public static ulong DESDeCryptInt64(byte[] arr)
		{
			MemoryStream input = new MemoryStream(arr, 0, 16);
			CryptoStream cryptoStream = new CryptoStream(input, new TripleDESCryptoServiceProvider()
				.CreateDecryptor(desKey, desIV), CryptoStreamMode.Read);
			BinaryReader binaryReader = new BinaryReader(cryptoStream);
			ulong result = binaryReader.ReadUInt64();
			binaryReader.Close();
			cryptoStream.Close();
			input.Close();
			return result;
		}

		/// <summary>
		/// Layout from start: +0 seconds, +1 minutes, +2 hours, +3 weekday (not read), +4 day, +5
		/// month, +6 year minus 2000, +7 not read. An impossible field such as month 0x13 makes the
		/// DateTime constructor throw, and that is caught and mapped to CardDateMin.
		/// </summary>
		public static DateTime BytesToDate(int start, byte[] data)
		{
			try
			{
				int day = BCDToInt(data[start + 4]);
				int month = BCDToInt(data[start + 5]);
				int year = BCDToInt(data[start + 6]) + CardYearMin;
				int hour = BCDToInt(data[start + 2]);
				int minute = BCDToInt(data[start + 1]);
				int second = BCDToInt(data[start]);
				// No decoded field is negative, so the sum equals 2000 only when every byte is
				// zero; a cleared block therefore maps to CardDateMin instead of failing on day 0.
				if (year + month + day + hour + minute + second == CardYearMin)
				{
					return CardDateMin;
				}
				return new DateTime(year, month, day, hour, minute, second);
			}
			catch
			{
				return CardDateMin;
			}
		}

		public static short BytesToInt16(int start, byte[] data)
		{
			return BitConverter.ToInt16(data, start);
		}

		/// <summary>
		/// Copies three bytes into a zeroed four-byte buffer, so the result lies between 0 and
		/// 16777215 and is never negative.
		/// </summary>
		public static int BytesToInt24(int start, byte[] data)
		{
			byte[] array = new byte[4];
			Array.Copy(data, start, array, 0, 3);
			return BitConverter.ToInt32(array, 0);
		}

		public static int BytesToInt32(int start, byte[] data)
		{
			return BitConverter.ToInt32(data, start);
		}

		public static long BytesToInt64(int start, byte[] data)
		{
			return BitConverter.ToInt64(data, start);
		}

		/// <summary>
		/// end is inclusive: start 10 and end 19 decode 10 bytes. After that, code 167 and NUL are
		/// trimmed, then whitespace.
		/// </summary>
		public static string BytesToString(int start, int end, byte[] data)
		{
			return CommonConst.EncodingRUS.GetString(data, start, end - start + 1).Trim(whiteSymbols).Trim();
		}

		public static bool ByteToBoolean(byte value)
		{
			return value == 1;
		}

		public static bool ByteToSummer(short start, byte[] data)
		{
			return false;
		}

		/// <summary>
		/// Writes the eight-byte layout that BytesToDate reads. Byte +3 holds the weekday from 1
		/// (Monday) to 7 (Sunday). The year keeps its last two digits, and byte +7 is 1 when the
		/// local time zone is not on daylight saving time. Dates not after CardDateMin are written
		/// as eight zeros.
		/// </summary>
		public static void DateToBytes(DateTime value, int start, byte[] data)
		{
			int dayOfWeek;
			// .NET numbers Sunday 0, so it is remapped to 7 to follow Saturday's 6.
			if (value.DayOfWeek == DayOfWeek.Sunday)
			{
				dayOfWeek = 7;
			}
			else
			{
				dayOfWeek = (int)value.DayOfWeek;
			}
			int winterTime = (!TimeZone.CurrentTimeZone.IsDaylightSavingTime(value)) ? 1 : 0;
			if (DateTime.Compare(value, CardDateMin) > 0)
			{
				byte[] array = new byte[8]
				{
					IntToBCD(value.Second),
					IntToBCD(value.Minute),
					IntToBCD(value.Hour),
					IntToBCD(dayOfWeek),
					IntToBCD(value.Day),
					IntToBCD(value.Month),
					IntToBCD(value.Year),
					IntToBCD(winterTime)
				};
				array.CopyTo(data, start);
			}
			else
			{
				Array.Clear(data, start, 8);
			}
		}

		public static string DateToString(DateTime value)
		{
			return DateToString(value, "(Отсутствует)");
		}

		public static string DateToString(DateTime value, string nullValue)
		{
			return DateToString(value, nullValue, null);
		}

		/// <summary>
		/// Dates after CardDateMin go through Util.DateTime2String, where a null or empty format
		/// means the ru-RU default. Other dates return nullValue, and a null nullValue becomes "".
		/// </summary>
		public static string DateToString(DateTime value, string nullValue, string formatDate)
		{
			if (string.IsNullOrEmpty(nullValue))
			{
				nullValue = string.Empty;
			}
			if (DateTime.Compare(value, CardDateMin) > 0)
			{
				return Util.DateTime2String(value, formatDate);
			}
			return nullValue;
		}

		/// <summary>
		/// Copies the first two bytes of the int's four-byte form; on a little-endian machine these
		/// are the low 16 bits, and any higher bits are dropped.
		/// </summary>
		public static void Int16ToBytes(int value, int start, byte[] data)
		{
			Array.Copy(BitConverter.GetBytes(value), 0, data, start, 2);
		}

		public static void Int24ToBytes(int value, int start, byte[] data)
		{
			Array.Copy(BitConverter.GetBytes(value), 0, data, start, 3);
		}

		public static void Int32ToBytes(int value, int start, byte[] data)
		{
			BitConverter.GetBytes(value).CopyTo(data, start);
		}

		public static void Int64ToBytes(long value, int start, byte[] data)
		{
			BitConverter.GetBytes(value).CopyTo(data, start);
		}

		/// <summary>
		/// Keeps only the last two decimal digits: 2024 becomes 24, then 0x24.
		/// </summary>
		private static byte IntToBCD(int value)
		{
			value -= value / 100 * 100;
			byte tens = (byte)(value / 10);
			byte units = (byte)(value - tens * 10);
			return (byte)(units + (tens << 4));
		}

		/// <summary>
		/// Writes 28 bytes from start: the value, its bitwise complement, the value again (eight
		/// bytes each), then a fixed four-byte word. data must have room for all 28; the list grows
		/// past its initial capacity of 16.
		/// </summary>
		public static void SetELcash(long value, short start, byte[] data)
		{
			System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>(16);
			list.AddRange(BitConverter.GetBytes(value));
			list.AddRange(BitConverter.GetBytes(~value));
			list.AddRange(BitConverter.GetBytes(value));
			list.AddRange(BitConverter.GetBytes(0xFF00FF00u));
			list.CopyTo(data, start);
		}

		/// <summary>
		/// Trims only code 167 and NUL, not whitespace, before encoding to code page 1251.
		/// </summary>
		public static byte[] StringToBytes(string value)
		{
			return CommonConst.EncodingRUS.GetBytes(value.Trim(whiteSymbols));
		}

		/// <summary>
		/// The field spans start to end inclusive. Shorter text is zero-padded and longer text is
		/// cut: "ABC" into five bytes gives 41 42 43 00 00.
		/// </summary>
		public static void StringToBytes(string value, int start, int end, byte[] data)
		{
			Array.Clear(data, start, end - start + 1);
			byte[] bytes = StringToBytes(value);
			byte[] field = new byte[end - start + 1];
			if (bytes.Length < field.Length)
			{
				bytes.CopyTo(field, 0);
			}
			else
			{
				Array.Copy(bytes, 0, field, 0, end - start + 1);
			}
			Array.Copy(field, 0, data, start, end - start + 1);
		}

		/// <summary>
		/// rod is the grammatical gender of the caller's unit (1, 2 or 3 for masculine, feminine or
		/// neuter), and the three words are its forms for 1, for 2 to 4, and for 5 and up. Groups
		/// of three digits are handled from the lowest up, and each group is prepended. Thousands
		/// are counted as feminine, millions and billions as masculine. Example: 1000 with rod 1
		/// gives the unit's plural form for the zero group, then "одна тысяча" in front of it.
		/// </summary>
		public static string SummaToString(int source, int rod, string word1, string word2To4, string word5To10)
		{
			string result;
			if (source == 0)
			{
				result = string.Format("ноль {0}", word5To10.Trim());
			}
			else
			{
				int tempValue = source;
				string text = SummaStringThree("", ref tempValue, rod, word1, word2To4, word5To10);
				// Stops once the remaining value is zero, so no words are added above the top
				// group.
				if (tempValue != 0)
				{
					text = SummaStringThree(text, ref tempValue, 2, "тысяча", "тысячи", "тысяч");
					if (tempValue != 0)
					{
						text = SummaStringThree(text, ref tempValue, 1, "миллион", "миллиона", "миллионов");
						if (tempValue != 0)
						{
							text = SummaStringThree(text, ref tempValue, 1, "миллиард", "миллиарда", "миллиардов");
						}
					}
				}
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Takes the lowest three digits off tempValue and returns their words in front of summa. A
		/// zero group adds nothing, except when summa is still empty, where it supplies the unit's
		/// 5-and-up form (so 5000 still ends with the unit word).
		/// </summary>
		private static string SummaStringThree(string summa, ref int tempValue, int rod, string w1, string w2To4, string w5To10)
		{
			string tens = string.Empty;
			string hundreds = string.Empty;
			int num = tempValue % 1000;
			tempValue /= 1000;
			if (num == 0)
			{
				if (string.IsNullOrEmpty(summa))
				{
					summa = w5To10 + " ";
				}
				return summa;
			}
			// The 5-and-up form is the default, covering 0, 5 to 9 and 11 to 19.
			string word = w5To10;
			switch (num / 100)
			{
				case 0:
					hundreds = "";
					break;
				case 1:
					hundreds = "сто ";
					break;
				case 2:
					hundreds = "двести ";
					break;
				case 3:
					hundreds = "триста ";
					break;
				case 4:
					hundreds = "четыреста ";
					break;
				case 5:
					hundreds = "пятьсот ";
					break;
				case 6:
					hundreds = "шестьсот ";
					break;
				case 7:
					hundreds = "семьсот ";
					break;
				case 8:
					hundreds = "восемьсот ";
					break;
				case 9:
					hundreds = "девятьсот ";
					break;
			}
			num %= 100;
			int tensDigit = num / 10;
			string units = "";
			switch (tensDigit)
			{
				case 0:
					tens = "";
					break;
				case 1:
					switch (num)
					{
						case 10:
							tens = "десять ";
							break;
						case 11:
							tens = "одиннадцать ";
							break;
						case 12:
							tens = "двенадцать ";
							break;
						case 13:
							tens = "тринадцать ";
							break;
						case 14:
							tens = "четырнадцать ";
							break;
						case 15:
							tens = "пятнадцать ";
							break;
						case 16:
							tens = "шестнадцать ";
							break;
						case 17:
							tens = "семнадцать ";
							break;
						case 18:
							tens = "восемнадцать ";
							break;
						case 19:
							tens = "девятнадцать ";
							break;
					}
					break;
				case 2:
					tens = "двадцать ";
					break;
				case 3:
					tens = "тридцать ";
					break;
				case 4:
					tens = "сорок ";
					break;
				case 5:
					tens = "пятьдесят ";
					break;
				case 6:
					tens = "шестьдесят ";
					break;
				case 7:
					tens = "семьдесят ";
					break;
				case 8:
					tens = "восемьдесят ";
					break;
				case 9:
					tens = "девяносто ";
					break;
			}
			// Teens are fully named by the tens switch and keep the 5-and-up form: 12 gives
			// "двенадцать" with w5To10, while 22 gives "двадцать два" with w2To4.
			if (tensDigit != 1)
			{
				switch (num % 10)
				{
					case 1:
						switch (rod)
						{
							case 1:
								units = "один ";
								break;
							case 2:
								units = "одна ";
								break;
							case 3:
								units = "одно ";
								break;
						}
						word = w1;
						break;
					case 2:
						switch (rod)
						{
							case 2:
								units = "две ";
								break;
							default:
								units = "два ";
								break;
						}
						word = w2To4;
						break;
					case 3:
						units = "три ";
						word = w2To4;
						break;
					case 4:
						units = "четыре ";
						word = w2To4;
						break;
					case 5:
						units = "пять ";
						break;
					case 6:
						units = "шесть ";
						break;
					case 7:
						units = "семь ";
						break;
					case 8:
						units = "восемь ";
						break;
					case 9:
						units = "девять ";
						break;
				}
			}
			// Example: 21 with rod 1 and an empty summa gives "двадцать один " + w1 + " ", with a
			// trailing space left by the empty tail.
			summa = hundreds + tens + units + word.Trim() + " " + summa.Trim();
			return summa;
		}

		public static void SummerToByte(bool value, short start, byte[] data)
		{
			data[start] = 0;
		}

		[Obsolete("Please use TimeToString(int secs) method.")]
		public static string TimeToChar(int secs)
		{
			return TimeToString(secs);
		}

		public static string TimeToString(int seconds)
		{
			return TimeToString(seconds, FormatString.d_hhmmss);
		}

		/// <summary>
		/// 90061 seconds is 1 day, 1 hour, 1 minute, 1 second, giving "1 01:01:01"; under a day,
		/// three spaces stand in for the day count. hhmm and mmss drop the larger units without
		/// carrying them: 3700 seconds in mmss gives "01:40".
		/// </summary>
		public static string TimeToString(int seconds, FormatString format)
		{
			int days = seconds / 86400;
			int rest = seconds - days * 86400;
			short hours = (short)(rest / 3600);
			rest -= hours * 3600;
			short minutes = (short)(rest / 60);
			short secs = (short)(rest - minutes * 60);
			switch (format)
			{
				case FormatString.d_hhmmss:
					return (days != 0) ? $"{days} {hours:D2}:{minutes:D2}:{secs:D2}" : $"   {hours:D2}:{minutes:D2}:{secs:D2}";
				case FormatString.hhmm:
					return $"{hours:D2}:{minutes:D2}";
				case FormatString.mmss:
					return $"{minutes:D2}:{secs:D2}";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Decrypts the whole array and returns the first count plaintext bytes, or fewer if the
		/// plaintext is shorter.
		/// </summary>
		public static byte[] DESDeCryptBytes(byte[] arr, int count)
		{
			MemoryStream input = new MemoryStream(arr, 0, arr.Length);
			CryptoStream cryptoStream = new CryptoStream(input, new TripleDESCryptoServiceProvider()
				.CreateDecryptor(desKey, desIV), CryptoStreamMode.Read);
			BinaryReader binaryReader = new BinaryReader(cryptoStream);
			byte[] result = binaryReader.ReadBytes(count);
			binaryReader.Close();
			cryptoStream.Close();
			input.Close();
			return result;
		}
	}
}
