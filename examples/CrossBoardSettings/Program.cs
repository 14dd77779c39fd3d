using System;
using System.Windows.Forms;
using Sydevia.Devices.Common;
using Sydevia.Devices.CrossBoardLib;

namespace Sydevia.Examples
{
    /// <summary>
    /// Shows the settings panel of the board at the port and address given on the command line:
    /// CrossBoardSettings.exe 3 1
    /// </summary>
    internal static class CrossBoardSettings
    {
        [STAThread]
        private static void Main(string[] args)
        {
            DrvCrossBoard board = new DrvCrossBoard(new DeviceConnectionParams(int.Parse(args[0]), DrvCrossBoard.DefaultBaudRate, byte.Parse(args[1])));
            Form form = new Form { Text = "COM" + board.ComPort + ", адрес " + args[1], Width = 700, Height = 500 };
            form.Controls.Add(new UC_Settings(board) { Dock = DockStyle.Fill });
            Application.Run(form);
        }
    }
}
