using System;
using Sydevia.ParkMaster.Common.Compat;
using Sydevia.ParkMaster.Common.Components;

namespace Sydevia.Examples
{
    /// <summary>
    /// Asks for a sum with MyInputBox and prints it in words; an empty or cancelled box ends quietly.
    /// </summary>
    internal static class InputBoxExample
    {
        [STAThread]
        private static void Main()
        {
            string text = MyInputBox.ShowBox("Сумма в рублях");
            int sum;
            if (text.Length == 0)
            {
                return;
            }
            if (!int.TryParse(text, out sum))
            {
                Console.WriteLine("Не число: " + text);
                return;
            }
            Console.WriteLine(Converter.SummaToString(sum, 1, "рубль", "рубля", "рублей").Trim());
        }
    }
}
