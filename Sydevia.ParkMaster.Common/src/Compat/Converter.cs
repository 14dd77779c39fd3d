using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace Sydevia.ParkMaster.Common.Compat
{
	public class Converter
	{
		public enum FormatString : byte
		{
			d_hhmmss,
			hhmm,
			mmss
		}

		private static readonly char[] whiteSymbols = new char[2]
		{
			Convert.ToChar(167),
			Convert.ToChar(0)
		};

		public const string CardDateMinString = "2000-01-01";

		public const string CardTimeMinString = "00:00:00";

		public static readonly int CardYearMin = 2000;

		public static readonly DateTime CardDateMin = new DateTime(CardYearMin, 1, 1, 0, 0, 0, 0);

		private static readonly byte[] d1 = new byte[24]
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

		private static readonly byte[] d2 = new byte[8]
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

		private static int BCDToInt(byte bIn)
		{
			return bIn / 16 * 10 + bIn - bIn / 16 * 16;
		}

		public static short BCDToShort(int start, byte[] data)
		{
			short num = (short)BCDToInt(data[start]);
			short num2 = (short)BCDToInt(data[start + 1]);
			return (short)(num * 100 + num2);
		}

		public static void ShortToBCD(short value, int start, byte[] data)
		{
			int num = value / 100;
			int value2 = value - num * 100;
			data[start] = IntToBCD(num);
			data[start + 1] = IntToBCD(value2);
		}

		public static void WriteShortToStream(Stream stream, short b)
		{
			byte[] bytes = BitConverter.GetBytes(b);
			stream.Write(bytes, 0, bytes.Length);
		}

		public static byte Xor(byte[] message)
		{
			byte b = message[0];
			for (uint num = 1u; num < message.Length - 1; num++)
			{
				b ^= message[num];
			}
			return b;
		}

		public static void WriteIntToStream(Stream stream, uint b)
		{
			byte[] bytes = BitConverter.GetBytes(b);
			stream.Write(bytes, 0, bytes.Length);
		}

		public static void BooleanToBit(bool value, byte index, short start, byte[] data)
		{
			if (index >= 9)
			{
				return;
			}
			byte[] array = new byte[8]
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
			if ((data[start] & array[index]) == array[index])
			{
				if (!value)
				{
					data[start] -= array[index];
				}
			}
			else if (value)
			{
				data[start] += array[index];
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

		public static byte[] DESCryptInt64(ulong data)
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, new TripleDESCryptoServiceProvider()
				.CreateEncryptor(d1, d2), CryptoStreamMode.Write);
			new BinaryWriter(cryptoStream).Write(data);
			cryptoStream.Close();
			memoryStream.Close();
			return memoryStream.ToArray();
		}

		public static byte[] DESCryptBytes(byte[] data)
		{
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, new TripleDESCryptoServiceProvider()
				.CreateEncryptor(d1, d2), CryptoStreamMode.Write);
			new BinaryWriter(cryptoStream).Write(data);
			cryptoStream.Close();
			memoryStream.Close();
			return memoryStream.ToArray();
		}

		public static ulong DESDeCryptInt64(byte[] arr)
		{
			MemoryStream input = new MemoryStream(arr, 0, 16);
			CryptoStream cryptoStream = new CryptoStream(input, new TripleDESCryptoServiceProvider()
				.CreateDecryptor(d1, d2), CryptoStreamMode.Read);
			BinaryReader binaryReader = new BinaryReader(cryptoStream);
			ulong num = 0uL;
			num = binaryReader.ReadUInt64();
			binaryReader.Close();
			cryptoStream.Close();
			input.Close();
			return num;
		}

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

		public static void DateToBytes(DateTime value, int start, byte[] data)
		{
			int val;
			if (value.DayOfWeek == DayOfWeek.Sunday)
			{
				val = 7;
			}
			else
			{
				val = (int)value.DayOfWeek;
			}
			int val2 = (!TimeZone.CurrentTimeZone.IsDaylightSavingTime(value)) ? 1 : 0;
			if (DateTime.Compare(value, CardDateMin) > 0)
			{
				byte[] array = new byte[8]
				{
					IntToBCD(value.Second),
					IntToBCD(value.Minute),
					IntToBCD(value.Hour),
					IntToBCD(val),
					IntToBCD(value.Day),
					IntToBCD(value.Month),
					IntToBCD(value.Year),
					IntToBCD(val2)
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

		private static byte IntToBCD(int value)
		{
			value -= value / 100 * 100;
			byte b = (byte)(value / 10);
			byte b2 = (byte)(value - b * 10);
			return (byte)(b2 + (b << 4));
		}

		public static void SetELcash(long value, short start, byte[] data)
		{
			uint value4 = 4278255360u;
			System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>(16);
			list.AddRange(BitConverter.GetBytes(value));
			list.AddRange(BitConverter.GetBytes(~value));
			list.AddRange(BitConverter.GetBytes(value));
			list.AddRange(BitConverter.GetBytes(value4));
			list.CopyTo(data, start);
		}

		public static byte[] StringToBytes(string value)
		{
			return CommonConst.EncodingRUS.GetBytes(value.Trim(whiteSymbols));
		}

		public static void StringToBytes(string value, int start, int end, byte[] data)
		{
			Array.Clear(data, start, end - start + 1);
			byte[] array = StringToBytes(value);
			byte[] array2 = new byte[end - start + 1];
			if (array.Length < array2.Length)
			{
				array.CopyTo(array2, 0);
			}
			else
			{
				Array.Copy(array, 0, array2, 0, end - start + 1);
			}
			Array.Copy(array2, 0, data, start, end - start + 1);
		}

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
				string text = "";
				text = SummaStringThree(text, ref tempValue, rod, word1, word2To4, word5To10);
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

		private static string SummaStringThree(string summa, ref int tempValue, int rod, string w1, string w2To4, string w5To10)
		{
			string text = string.Empty;
			string text2 = string.Empty;

	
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
			string text3 = w5To10;
			switch (num / 100)
			{
				case 0:
					text2 = "";
					break;
				case 1:
					text2 = "сто ";
					break;
				case 2:
					text2 = "двести ";
					break;
				case 3:
					text2 = "триста ";
					break;
				case 4:
					text2 = "четыреста ";
					break;
				case 5:
					text2 = "пятьсот ";
					break;
				case 6:
					text2 = "шестьсот ";
					break;
				case 7:
					text2 = "семьсот ";
					break;
				case 8:
					text2 = "восемьсот ";
					break;
				case 9:
					text2 = "девятьсот ";
					break;
			}
			num %= 100;
			int val = num / 10;
			string text4 = "";
			switch (val)
			{
				case 0:
					text = "";
					break;
				case 1:
					switch (num)
					{
						case 10:
							text = "десять ";
							break;
						case 11:
							text = "одиннадцать ";
							break;
						case 12:
							text = "двенадцать ";
							break;
						case 13:
							text = "тринадцать ";
							break;
						case 14:
							text = "четырнадцать ";
							break;
						case 15:
							text = "пятнадцать ";
							break;
						case 16:
							text = "шестнадцать ";
							break;
						case 17:
							text = "семнадцать ";
							break;
						case 18:
							text = "восемнадцать ";
							break;
						case 19:
							text = "девятнадцать ";
							break;
					}
					break;
				case 2:
					text = "двадцать ";
					break;
				case 3:
					text = "тридцать ";
					break;
				case 4:
					text = "сорок ";
					break;
				case 5:
					text = "пятьдесят ";
					break;
				case 6:
					text = "шестьдесят ";
					break;
				case 7:
					text = "семьдесят ";
					break;
				case 8:
					text = "восемьдесят ";
					break;
				case 9:
					text = "девяносто ";
					break;
			}
			if (val != 1)
			{
				switch (num % 10)
				{
					case 1:
						switch (rod)
						{
							case 1:
								text4 = "один ";
								break;
							case 2:
								text4 = "одна ";
								break;
							case 3:
								text4 = "одно ";
								break;
						}
						text3 = w1;
						break;
					case 2:
						switch (rod)
						{
							case 2:
								text4 = "две ";
								break;
							default:
								text4 = "два ";
								break;
						}
						text3 = w2To4;
						break;
					case 3:
						text4 = "три ";
						text3 = w2To4;
						break;
					case 4:
						text4 = "четыре ";
						text3 = w2To4;
						break;
					case 5:
						text4 = "пять ";
						break;
					case 6:
						text4 = "шесть ";
						break;
					case 7:
						text4 = "семь ";
						break;
					case 8:
						text4 = "восемь ";
						break;
					case 9:
						text4 = "девять ";
						break;
				}
			}
			summa = text2 + text + text4 + text3.Trim() + " " + summa.Trim();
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

		public static string TimeToString(int seconds, FormatString format)
		{
			int num = seconds / 86400;
			int num2 = seconds - num * 86400;
			short num3 = (short)(num2 / 3600);
			num2 -= num3 * 3600;
			short num4 = (short)(num2 / 60);
			short num5 = (short)(num2 - num4 * 60);
			switch (format)
			{
				case FormatString.d_hhmmss:
					return (num != 0) ? $"{num} {num3:D2}:{num4:D2}:{num5:D2}" : $"   {num3:D2}:{num4:D2}:{num5:D2}";
				case FormatString.hhmm:
					return $"{num3:D2}:{num4:D2}";
				case FormatString.mmss:
					return $"{num4:D2}:{num5:D2}";
				default:
					return string.Empty;
			}
		}

		public static byte[] DESDeCryptBytes(byte[] arr, int count)
		{
			MemoryStream input = new MemoryStream(arr, 0, arr.Length);
			CryptoStream cryptoStream = new CryptoStream(input, new TripleDESCryptoServiceProvider()
				.CreateDecryptor(d1, d2), CryptoStreamMode.Read);
			BinaryReader binaryReader = new BinaryReader(cryptoStream);
			byte[] result = binaryReader.ReadBytes(count);
			binaryReader.Close();
			cryptoStream.Close();
			input.Close();
			return result;
		}
	}
}
