using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Sydevia.ParkMaster.Common.Auxilliary;
using Sydevia.ParkMaster.Common.Compat;
using Sydevia.ParkMaster.Common.Components;
using Xunit;

namespace Sydevia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CardDataGoesToBytesAndBack()
        {
            byte[] data = new byte[40];
            // BCD keeps two decimal digits per byte, high digits first, so 1234 is stored as 0x12
            // 0x34.
            Converter.ShortToBCD(1234, 0, data);
            Assert.Equal(new byte[] { 0x12, 0x34 }, data.Take(2));
            Assert.Equal(1234, Converter.BCDToShort(0, data));

            // The fields sit back to back: Int16 at 2..3, Int24 at 4..6, Int32 at 7..10 and Int64
            // at 11..18. Negative values must come back with their sign.
            Converter.Int16ToBytes(-2, 2, data);
            Converter.Int24ToBytes(0x123456, 4, data);
            Converter.Int32ToBytes(-70000, 7, data);
            Converter.Int64ToBytes(1L << 40, 11, data);
            Assert.Equal(-2, Converter.BytesToInt16(2, data));
            Assert.Equal(0x123456, Converter.BytesToInt24(4, data));
            Assert.Equal(-70000, Converter.BytesToInt32(7, data));
            Assert.Equal(1L << 40, Converter.BytesToInt64(11, data));

            // The end index is inclusive and each Cyrillic letter takes one byte. So 20..23 holds
            // exactly the four letters of "Парк", and a longer string is cut off there.
            Converter.StringToBytes("Парк", 20, 29, data);
            Assert.Equal("Парк", Converter.BytesToString(20, 29, data));
            Converter.StringToBytes("Парковка-стоянка", 20, 23, data);
            Assert.Equal("Парк", Converter.BytesToString(20, 23, data));

            // Setting a bit that is already set changes nothing, so the repeat is harmless. Bits 3
            // and 0 give 0x08 | 0x01 = 0x09, and clearing bit 3 leaves 0x01.
            Converter.BooleanToBit(true, 3, 30, data);
            Converter.BooleanToBit(true, 3, 30, data);
            Converter.BooleanToBit(true, 0, 30, data);
            Assert.Equal(0x09, data[30]);
            Converter.BooleanToBit(false, 3, 30, data);
            Assert.Equal(0x01, data[30]);

            // The last byte is the checksum's place and is left out.
            Assert.Equal(0x07, Converter.Xor(new byte[] { 1, 2, 4, 0x55 }));

            MemoryStream stream = new MemoryStream();
            // Stream writes are little-endian: 0x0102 goes out as 2, 1 and 0x03040506 as 6, 5, 4,
            // 3.
            Converter.WriteShortToStream(stream, 0x0102);
            Converter.WriteIntToStream(stream, 0x03040506);
            Assert.Equal(new byte[] { 2, 1, 6, 5, 4, 3 }, stream.ToArray());
        }

        [Fact]
        public void ELcashHoldsTheValueItsComplementAndTheValueAgain()
        {
            byte[] data = new byte[30];
            // Starting at 2: the value at 2..9, its complement at 10..17, the value again at
            // 18..25, then 00 FF 00 FF at 26..29. The 30-byte buffer ends exactly there.
            Converter.SetELcash(12345, 2, data);
            Assert.Equal(12345, Converter.BytesToInt64(2, data));
            Assert.Equal(~12345L, Converter.BytesToInt64(10, data));
            Assert.Equal(12345, Converter.BytesToInt64(18, data));
            Assert.Equal(new byte[] { 0x00, 0xFF, 0x00, 0xFF }, data.Skip(26).Take(4));
        }

        [Fact]
        public void DatesAreBCDAndTheZeroDateIsNone()
        {
            DateTime date = new DateTime(2024, 3, 5, 14, 7, 9);
            byte[] data = new byte[10];
            // Seven BCD bytes, seconds first: seconds, minutes, hours, one byte that is 0x02 for
            // this date, then day, month and a two-digit year.
            Converter.DateToBytes(date, 1, data);
            Assert.Equal(new byte[] { 0x09, 0x07, 0x14, 0x02, 0x05, 0x03, 0x24 }, data.Skip(1).Take(7));
            Assert.Equal(date, Converter.BytesToDate(1, data));

            // CardDateMin is stored as all-zero bytes and reads back as itself.
            Converter.DateToBytes(Converter.CardDateMin, 1, data);
            Assert.All(data.Skip(1).Take(8), b => Assert.Equal(0, b));
            Assert.Equal(Converter.CardDateMin, Converter.BytesToDate(1, data));
            // A day of 0x45 and a month of 0x13 make no valid date. Such bytes read as CardDateMin
            // rather than throwing.
            Assert.Equal(Converter.CardDateMin, Converter.BytesToDate(0, new byte[] { 0, 0, 0, 0, 0x45, 0x13, 0x24 }));

            clDateTimeBCD bcd = new clDateTimeBCD();
            // All-zero BCD is refused and leaves the value null. A null value prints as "-"
            // whatever format is asked for.
            Assert.False(bcd.SetBCD(new byte[8], 0, 8));
            Assert.True(bcd.IsNull());
            Assert.Equal("-", bcd.ToString("dd.MM.yyyy"));
            bcd.SetDateTime(date);
            Assert.True(bcd.SetBCD(bcd.GetBCD(), 0, 8));
            // Without a format the text is "yyyy-MM-dd HH:mm:ss".
            Assert.Equal("2024-03-05 14:07:09", bcd.ToString());
            bcd.SetNull();
            Assert.All(bcd.GetBCD(), b => Assert.Equal(0, b));
        }

        [Fact]
        public void DESOfCardValuesComesBack()
        {
            // An 8-byte value encrypts to 16 bytes, so any field holding it needs room for 16.
            byte[] crypted = Converter.DESCryptInt64(0x0123456789ABCDEF);
            Assert.Equal(16, crypted.Length);
            Assert.Equal(0x0123456789ABCDEFUL, Converter.DESDeCryptInt64(crypted));

            byte[] card = Encoding.ASCII.GetBytes("CARD-0042");
            byte[] cryptedBytes = Converter.DESCryptBytes(card);
            Assert.NotEqual(card, cryptedBytes.Take(card.Length));
            // The decrypted bytes are cut to the length given, here the 9 bytes of the card
            // number.
            Assert.Equal(card, Converter.DESDeCryptBytes(cryptedBytes, card.Length));
        }

        [Fact]
        public void PasswordEncryptionComesBackOnlyWithThePassword()
        {
            string crypted = Crypt.Encrypt("Оператор смены", "секрет");
            Assert.NotEqual("Оператор смены", crypted);
            Assert.Equal("Оператор смены", Crypt.Decrypt(crypted, "секрет"));
            // A wrong password throws rather than returning garbled text.
            Assert.Throws<CryptographicException>(() => Crypt.Decrypt(crypted, "другой"));

            byte[] data = { 1, 2, 3, 250 };
            Assert.Equal(data, Crypt.Decrypt(Crypt.Encrypt(data, "секрет"), "секрет"));
        }

        [Theory]
        [InlineData(0, 1, "ноль рублей")]
        [InlineData(1, 1, "один рубль")]
        [InlineData(2, 1, "два рубля")]
        [InlineData(5, 1, "пять рублей")]
        [InlineData(11, 1, "одиннадцать рублей")]
        [InlineData(14, 1, "четырнадцать рублей")]
        [InlineData(21, 1, "двадцать один рубль")]
        [InlineData(2000, 1, "две тысячи рублей")]
        [InlineData(1001, 1, "одна тысяча один рубль")]
        [InlineData(2512345, 1, "два миллиона пятьсот двенадцать тысяч триста сорок пять рублей")]
        [InlineData(1, 2, "одна копейка")]
        [InlineData(22, 2, "двадцать две копейки")]
        [InlineData(1, 3, "одно место")]
        [InlineData(3, 3, "три места")]
        public void SumsAreRussianWords(int sum, int gender, string text)
        {
            // Gender 1 takes masculine numerals (один, два), 2 feminine (одна, две) and 3 neuter
            // (одно). Each word list runs one, few (2–4), many (0, 5–20).
            string[] words = gender == 1 ? new[] { "рубль", "рубля", "рублей" }
                : gender == 2 ? new[] { "копейка", "копейки", "копеек" } : new[] { "место", "места", "мест" };
            // The text may carry surrounding spaces, hence Trim.
            Assert.Equal(text, Converter.SummaToString(sum, gender, words[0], words[1], words[2]).Trim());
        }

        [Fact]
        public void TimesAndDatesAreRussianText()
        {
            // The input is in seconds: 90061 = 86400 + 3600 + 60 + 1 gives "1 01:01:01". Under one
            // day, three spaces stand where the days would be.
            Assert.Equal("1 01:01:01", Converter.TimeToString(90061));
            Assert.Equal("   02:03:04", Converter.TimeToString(7384));
            Assert.Equal("02:03", Converter.TimeToString(7384, Converter.FormatString.hhmm));
            Assert.Equal("03:04", Converter.TimeToString(7384, Converter.FormatString.mmss));

            DateTime date = new DateTime(2024, 3, 5, 14, 7, 9);
            Assert.Equal("(Отсутствует)", Converter.DateToString(Converter.CardDateMin));
            // A null placeholder turns the missing date into an empty string instead of
            // "(Отсутствует)".
            Assert.Equal("", Converter.DateToString(Converter.CardDateMin, null));
            Assert.Equal("05.03.2024", Converter.DateToString(date, null, "dd.MM.yyyy"));
            Assert.Equal("14:07:09 05.03.2024", DateFormatter.FormatDateTime(date));

            // The form follows the last digit, except 11–14, which take the "many" form: 21 is
            // день, but 12 is дней.
            Assert.Equal(new[] { "день", "дня", "дней", "дней", "день" }, new[] { 1, 2, 5, 12, 21 }.Select(DateFormatter.GetTextDays));
            Assert.Equal(new[] { "час", "часа", "часов", "часов" }, new[] { 1, 3, 11, 100 }.Select(DateFormatter.GetTextHours));
            Assert.Equal(new[] { "минута", "минуты", "минут", "минут" }, new[] { 31, 4, 13, 9 }.Select(DateFormatter.GetTextMins));
        }

        [Fact]
        public void UtilReadsAndWritesRussianDatesAndCountsCRC8()
        {
            DateTime date = new DateTime(2024, 3, 5, 14, 7, 9);
            Assert.Equal("05.03.2024 14:07:09", Util.DateTime2String(date));
            Assert.Equal(date, Util.String2DateTime("05.03.2024 14:07:09"));
            Assert.Equal("", Util.DateTime2String(Util.NO_DATE));
            Assert.Equal(Util.NO_DATE, Util.String2DateTime(""));
            Assert.Equal("2024-03-05", Util.DateTime2String(date, "yyyy-MM-dd"));

            Assert.Equal(0x07, Util.CRC8(Encoding.ASCII.GetBytes("123456789")));
            // An empty buffer yields 0xDE, not zero.
            Assert.Equal(0xDE, Util.CRC8(new byte[0]));
            // Bit 0 of the BitArray is the least significant bit, so 0xA5 comes back unchanged.
            Assert.Equal(0xA5, Util.BitArrayToByte(new BitArray(new byte[] { 0xA5 })));
        }

        [Fact]
        public void WLogDumpsHexAndRaisesOnBytes()
        {
            wLog log = new wLog();
            string seenPrefix = null;
            log.OnBytes += (sender, prefix, buffer) => seenPrefix = prefix + buffer.Length;
            // Only the first three bytes are dumped, each as upper-case hex with a trailing space.
            // OnBytes still gets the whole four-byte buffer.
            Assert.Equal("0A FF 00 ", log.WriteBytes("Sent", new byte[] { 0x0A, 0xFF, 0x00, 0x33 }, 3, true));
            Assert.Equal("Sent4", seenPrefix);
        }

        /// <summary>
        /// Shows the box as a caller does and acts on it from inside its modal loop.
        /// </summary>
        private static string ShowBox(Action<MyInputBox> act)
        {
            // ShowBox blocks in a modal loop. This WinForms timer ticks on the same thread inside
            // that loop, which is the only way to reach the open box.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                MyInputBox box = Application.OpenForms.OfType<MyInputBox>().FirstOrDefault();
                // The form can be listed before it is shown; acting then would be too early.
                if (box != null && box.Visible)
                {
                    // The timer is stopped before acting, so the action runs once.
                    timer.Stop();
                    act(box);
                }
            };
            timer.Start();
            return MyInputBox.ShowBox("Сумма");
        }

        private static void Press(MyInputBox box, Keys key)
        {
            // OnKeyDown is protected, so it is called through reflection to raise the text box's
            // KeyDown as a real key would.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box.textBox1, new object[] { new KeyEventArgs(key) });
        }

        private static void Click(MyInputBox box, string text)
        {
            // Buttons are found by caption. Single throws if no button or more than one has it.
            box.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        [Fact]
        public void InputBoxAnswersWithOkAndNothingWithCancel()
        {
            Assert.Equal("125", ShowBox(box => { box.textBox1.Text = "125"; Click(box, "Ок"); }));
            // Cancel answers "" even with text typed.
            Assert.Equal("", ShowBox(box => { box.textBox1.Text = "125"; Click(box, "Отмена"); }));
        }

        [Fact]
        public void InputBoxKeysF12EraseAndCancelF7Answers()
        {
            // F12 erases the last character ("125" becomes "12") and F7 answers with what is left.
            Assert.Equal("12", ShowBox(box => { box.textBox1.Text = "125"; Press(box, Keys.F12); Press(box, Keys.F7); }));
            // F12 on an already empty box closes it with "".
            Assert.Equal("", ShowBox(box => { box.textBox1.Text = "5"; Press(box, Keys.F12); Press(box, Keys.F12); }));
        }
    }
}
