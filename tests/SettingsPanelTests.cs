using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Sydevia.Devices.Common;
using Sydevia.Devices.CrossBoardLib;
using Xunit;

namespace Sydevia.Tests
{
    /// <summary>
    /// UC_Settings on a form, as a program embeds it, with board 1 of the stand-in on COM5.
    /// </summary>
    public class SettingsPanelTests : IDisposable
    {
        private const int Port = 5;
        private readonly StandIn _bus = new StandIn(Port, "1");
        private readonly Form _form = new Form();

        public void Dispose()
        {
            _form.Dispose();
            _bus.Dispose();
        }

        private PropertyGridEx.PropertyGridEx Show(DrvCrossBoard board)
        {
            // The panel fills the form, and the one PropertyGridEx among its direct children is
            // the grid the tests use.
            UC_Settings panel = new UC_Settings(board) { Dock = DockStyle.Fill };
            _form.Controls.Add(panel);
            _form.Show();
            return panel.Controls.OfType<PropertyGridEx.PropertyGridEx>().Single();
        }

        private static void Press(PropertyGridEx.PropertyGridEx grid, string button)
        {
            // Buttons are matched by their exact text; Single throws if a button is missing or
            // appears twice.
            grid.ToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == button).PerformClick();
        }

        private static object[] Values(PropertyGridEx.PropertyGridEx grid)
        {
            // The grid's values in field order, so the arrays below line up with field indexes 0
            // to 4.
            return grid.Item.Select(p => p.Value).ToArray();
        }

        private static GridItem Find(GridItem item, string label)
        {
            // Depth first: returns the item when its label matches, otherwise the first match
            // among its children, or null.
            return item.Label == label ? item : item.GridItems.Cast<GridItem>().Select(i => Find(i, label)).FirstOrDefault(i => i != null);
        }

        /// <summary>
        /// What the grid does when the user enters a value in a row (Mono's grid entry).
        /// </summary>
        private static void Edit(PropertyGridEx.PropertyGridEx grid, string label, object value)
        {
            // root_grid_item is a private field of Mono's PropertyGrid, and its tree holds the
            // rows under the table's column names.
            GridItem root = (GridItem)typeof(PropertyGrid).GetField("root_grid_item", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
            GridItem item = Find(root, label);
            object[] arguments = { value, null };
            // The call must return true, meaning the grid accepted the value.
            Assert.True((bool)item.GetType().GetMethod("SetValue").Invoke(item, arguments));
        }

        [Fact]
        public void LoadEditSaveAndDefaults()
        {
            DrvCrossBoard board = new DrvCrossBoard(new DeviceConnectionParams(Port, DrvCrossBoard.DefaultBaudRate, 1));
            PropertyGridEx.PropertyGridEx grid = Show(board);
            // Loading fills the grid with the board's table 1 values.
            Press(grid, "Загрузить");
            Assert.Equal(new object[] { (short)120, (byte)5, (byte)3, 600, "PARKING" }, Values(grid));

            Edit(grid, "Power_On_Delay(1)", (byte)9);
            Edit(grid, "Place(4)", "EXIT");
            // Saving writes the edited rows to the board; the reads below check them there.
            Press(grid, "Сохранить");
            Assert.Equal((byte)9, board.ReadTableField(1, 0, 1));
            Assert.Equal("EXIT", board.ReadTableField(1, 0, 4));

            Press(grid, "Загрузить");
            Assert.Equal(new object[] { (short)120, (byte)9, (byte)3, 600, "EXIT" }, Values(grid));

            Edit(grid, "Reboot_Count(2)", (byte)7);
            // The defaults button puts the start values back in the grid, replacing both the saved
            // 9 and EXIT and the unsaved 7.
            Press(grid, "Начальные значения");
            Assert.Equal(new object[] { (short)120, (byte)5, (byte)3, 600, "PARKING" }, Values(grid));
            Press(grid, "Сохранить");
            // After the save, field 2 on the board reads 3.
            Assert.Equal((byte)3, board.ReadTableField(1, 0, 2));
        }

        [Fact]
        public void NoBoardShowsNoAnswer()
        {
            string message = null;
            // The message box is modal, so the timer's ticks run inside its loop. They find Mono's
            // MessageBoxForm, read its private text and close it, which lets Press return.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    timer.Stop();
                    message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            // Address 9 has no board, so the load fails.
            PropertyGridEx.PropertyGridEx grid = Show(new DrvCrossBoard(new DeviceConnectionParams(Port, DrvCrossBoard.DefaultBaudRate, 9)));
            Press(grid, "Загрузить");
            Assert.Equal("Не получен ответ от устройства", message);
            // The failed load leaves the grid without rows.
            Assert.Empty(grid.Item);
        }
    }
}
