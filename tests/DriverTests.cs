/*
 * Exercises DrvCrossBoard end to end against a StandIn that emulates boards on a serial port. It
 * covers the registry list of saved boards, the info, state and table commands, button and
 * watchdog commands, address changes, raw frames and the decoding of a state frame. Each test
 * builds fresh driver objects through Board, which pairs a port and address with the default baud
 * rate. After each call the test reads success or failure back through LastResult, DeviceErrorCode
 * and DriverException. xUnit creates the class anew for each test, so every test gets its own bus,
 * which Dispose closes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Sydevia.Devices.Common;
using Sydevia.Devices.CrossBoardLib;
using Xunit;

namespace Sydevia.Tests
{
    /// <summary>
    /// DrvCrossBoard against the board's stand-in: boards 1 (Cross_CUBE), 2 (Cross_USB) and
    /// 5 (another type) on COM3; nothing answers at address 9.
    /// </summary>
    public class DriverTests : IDisposable
    {
        private const int Port = 3;
        /// <summary>
        /// A new bus for each test instance, closed again by Dispose when that test ends.
        /// </summary>
        private readonly StandIn _bus = new StandIn(Port, "1", "2/Cross_USB", "5/Rele_8");

        public void Dispose()
        {
            _bus.Dispose();
        }

        private static DrvCrossBoard Board(byte address, int port = Port)
        {
            return new DrvCrossBoard(new DeviceConnectionParams(port, DrvCrossBoard.DefaultBaudRate, address));
        }

        private static DeviceConnectionParams[] Registered()
        {
            // Falls back to an empty array when GetRegisteredDevices returns null, so the Any and
            // First calls in the helpers and tests never see null.
            return DrvCrossBoard.GetRegisteredDevices() ?? new DeviceConnectionParams[0];
        }

        private static bool IsRegistered(int port, int address)
        {
            // Port and address must match together, so the same address saved on another port does
            // not count.
            return Registered().Any(p => p.PortNumber == port && p.DeviceAddress == address);
        }

        [Fact]
        public void RegistryKeepsSavedBoardsUntilDeleted()
        {
            // Ports 21 and 22 have no bus behind them; only the registry is used.
            DrvCrossBoard first = Board(11, 21), second = Board(12, 22);
            first.SaveCurrentSettings();
            second.SaveCurrentSettings();
            Assert.True(IsRegistered(21, 11));
            Assert.True(IsRegistered(22, 12));
            // The saved entry keeps the baud rate as well as the port and address.
            Assert.Equal(DrvCrossBoard.DefaultBaudRate, Registered().First(p => p.DeviceAddress == 11).BaudRate);

            // Deleting one board's entry leaves the other's in place.
            first.DeleteCurrentSettings();
            Assert.False(IsRegistered(21, 11));
            Assert.True(IsRegistered(22, 12));
            second.DeleteCurrentSettings();
            // A second delete of an entry already removed must not throw.
            second.DeleteCurrentSettings();
            Assert.False(IsRegistered(22, 12));
        }

        [Fact]
        public void RegistrySkipsAPortThatIsNotANumber()
        {
            // The key is written by hand in the layout the driver reads: one key per address,
            // named Device plus the address, with one value per port named COM plus the port
            // number.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SydeVia\CrossBoard\Device13"))
            {
                // A string value is not listed even when it holds digits; only the integer value
                // for COM24 is.
                key.SetValue("COM23", "23");
                key.SetValue("COM24", 24);
            }
            Assert.False(IsRegistered(23, 13));
            Assert.True(IsRegistered(24, 13));
            // Removed by hand, since no driver object was saved for this entry.
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\SydeVia\CrossBoard\Device13");
        }

        [Fact]
        public void TestKnowsTheBoardsTypes()
        {
            // Test is true only for the two known board types. Board 5 answers but reports Rele_8,
            // so Test fails even though GetDeviceInfo still reads its name.
            Assert.True(Board(1).Test());
            Assert.True(Board(2).Test());
            Assert.False(Board(5).Test());
            Assert.Equal("Cross_USB", Board(2).GetDeviceInfo().name);
            Assert.Equal("Rele_8", Board(5).GetDeviceInfo().name);

            // Nothing answers at address 9, so the read times out. The failure is kept in
            // LastResult and DriverException rather than thrown.
            DrvCrossBoard none = Board(9);
            Assert.False(none.Test());
            Assert.Null(none.GetDeviceInfo());
            Assert.False(none.LastResult);
            Assert.IsType<TimeoutException>(none.DriverException);
        }

        [Fact]
        public void StateIsReadAndNullWithoutABoard()
        {
            DrvCrossBoard board = Board(1);
            // A fresh board starts powered on with the watchdog off and PC_STATE set; HasFlag
            // allows other DeviceState flags to be set as well.
            CrossBoardState state = board.GetCrossBoardState();
            Assert.True(board.LastResult);
            Assert.Equal(CrossBoardState.StateType.ON, state.StateTypeValue);
            Assert.Equal(CrossBoardState.WDState.OFF, state.WDStateValue);
            Assert.True(state.DeviceStateValue.HasFlag(CrossBoardState.DeviceState.PC_STATE));

            DrvCrossBoard none = Board(9);
            // Without an answering board the state is null instead of a half-filled object.
            Assert.Null(none.GetCrossBoardState());
            Assert.False(none.LastResult);
        }

        [Fact]
        public void TableListsEveryFieldWithItsValue()
        {
            DrvCrossBoard board = Board(2);
            var table = board.GetCrossBoardTable(1);
            Assert.True(board.LastResult);
            // Column names join each field name with its index in brackets. The column types are
            // short and int for the wide numeric fields, byte for the one-byte fields and string
            // for Place.
            Assert.Equal(new[] { "WD_Timeout(0)", "Power_On_Delay(1)", "Reboot_Count(2)", "Off_Timeout(3)", "Place(4)" },
                table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { typeof(short), typeof(byte), typeof(byte), typeof(int), typeof(string) },
                table.Columns.Cast<System.Data.DataColumn>().Select(c => c.DataType));
            Assert.Equal(new object[] { (short)120, (byte)5, (byte)3, 600, "PARKING" }, table.Rows[0].ItemArray);

            // A two-byte field holding 40000 comes back whole, as the short that writes it back.
            board.WriteTableField(1, 0, 0, unchecked((short)40000));
            // 40000 does not fit a short, so unchecked turns it into -25536 (40000 - 65536). The
            // table returns that same short, so the value round-trips bit for bit.
            Assert.Equal(unchecked((short)40000), board.GetCrossBoardTable(1).Rows[0][0]);
            Assert.True(board.LastResult);
            // The board has no table 2.
            Assert.Null(board.GetCrossBoardTable(2));
            // An unknown table number gives null and sets LastResult to false.
            Assert.False(board.LastResult);

            DrvCrossBoard none = Board(9);
            // No board gives null as well, not an empty table.
            Assert.Null(none.GetCrossBoardTable(1));
            Assert.False(none.LastResult);
        }

        [Fact]
        public void FieldsOfEachSizeAreWrittenAndRead()
        {
            DrvCrossBoard board = Board(1);
            // Each field is written with the CLR type of its column: short, byte, int and string.
            board.WriteTableField(1, 0, 0, (short)300);
            Assert.True(board.LastResult);
            board.WriteTableField(1, 0, 1, (byte)7);
            board.WriteTableField(1, 0, 3, 100000);
            board.WriteTableField(1, 0, 4, "GATE 2");
            // ReadTableField returns unsigned ushort and uint where the table gives short and int.
            // Assert.Equal compares the types too, so the casts here must match.
            Assert.Equal((ushort)300, board.ReadTableField(1, 0, 0));
            Assert.True(board.LastResult);
            Assert.Equal((byte)7, board.ReadTableField(1, 0, 1));
            Assert.Equal(100000u, board.ReadTableField(1, 0, 3));
            Assert.Equal("GATE 2", board.ReadTableField(1, 0, 4));
            // Board 2 still reads its start value 120, so the write to board 1 did not reach it.
            Assert.Equal((ushort)120, Board(2).ReadTableField(1, 0, 0));
        }

        [Fact]
        public void AFieldTheBoardLacksOrAWrongValueFails()
        {
            DrvCrossBoard board = Board(1);
            // The board has no field 9: the read returns null and the board's error code 3 comes
            // with a non-empty description.
            Assert.Null(board.ReadTableField(1, 0, 9));
            Assert.False(board.LastResult);
            Assert.Equal(3, board.DeviceErrorCode);
            Assert.NotEmpty(board.DeviceErrorCodeDescription);

            // An int passed for a one-byte field fails inside the driver with
            // InvalidCastException.
            board.WriteTableField(1, 0, 1, 5);
            Assert.False(board.LastResult);
            Assert.IsType<InvalidCastException>(board.DriverException);
            // Text longer than the Place field is refused by the board with error code 4.
            board.WriteTableField(1, 0, 4, "A PLACE NAME LONGER THAN ITS FIELD");
            Assert.False(board.LastResult);
            Assert.Equal(4, board.DeviceErrorCode);
            // Neither failed write changed the field, which still reads its start value 5; this
            // successful read also puts DeviceErrorCode back to 0.
            Assert.Equal((byte)5, board.ReadTableField(1, 0, 1));
            Assert.Equal(0, board.DeviceErrorCode);
        }

        [Fact]
        public void ResetTableBringsDefaultsAndResetTheStartState()
        {
            DrvCrossBoard board = Board(1);
            // Writing 9 first gives the reset something to undo; ResetTable brings Reboot_Count
            // back to 3.
            board.WriteTableField(1, 0, 2, (byte)9);
            board.ResetTable();
            Assert.True(board.LastResult);
            Assert.Equal((byte)3, board.ReadTableField(1, 0, 2));

            // Turning the PC off first shows that Reset, unlike ResetTable, puts the power state
            // back to ON.
            board.SetPC(false);
            board.Reset();
            Assert.True(board.LastResult);
            Assert.Equal(CrossBoardState.StateType.ON, board.GetCrossBoardState().StateTypeValue);
        }

        [Fact]
        public void PCButtonsWatchdogAndPowerChangeTheState()
        {
            DrvCrossBoard board = Board(2);
            // Pressing OFF turns the state to OFF and marks that an action took place.
            board.PressPCButton(PCButton.OFF);
            Assert.True(board.LastResult);
            CrossBoardState state = board.GetCrossBoardState();
            Assert.Equal(CrossBoardState.StateType.OFF, state.StateTypeValue);
            Assert.True(state.isActions);

            // _PressPCButton sends a raw button code, and that code comes back as Action_Code.
            board._PressPCButton((byte)PCButton.Pwr);
            state = board.GetCrossBoardState();
            Assert.Equal(CrossBoardState.StateType.ON, state.StateTypeValue);
            Assert.Equal((byte)PCButton.Pwr, state.Action_Code);

            // With the watchdog on, turning the PC off leaves the watchdog in WAIT instead of OFF.
            board.SetWD(true);
            Assert.True(board.LastResult);
            board.SetPC(false);
            state = board.GetCrossBoardState();
            Assert.Equal(CrossBoardState.WDState.WAIT, state.WDStateValue);
            // The mask keeps only WD and PC_STATE, so WD must be set and PC_STATE clear whatever
            // the other flags are.
            Assert.Equal(CrossBoardState.DeviceState.WD, state.DeviceStateValue & (CrossBoardState.DeviceState.WD | CrossBoardState.DeviceState.PC_STATE));
            Assert.Equal(CrossBoardState.PowerIndState.OFF, state.PowerIndStateValue);

            // Code 9 is not a button the board knows, and it answers with error 4.
            board._PressPCButton(9);
            Assert.False(board.LastResult);
            Assert.Equal(4, board.DeviceErrorCode);
        }

        [Fact]
        public void ChangeDeviceAddressMovesTheBoardAndItsRegistryEntry()
        {
            DrvCrossBoard board = Board(1);
            // Saved first so that the address change has a registry entry to move.
            board.SaveCurrentSettings();
            board.ChangeDeviceAddress(7);
            Assert.True(board.LastResult);
            // The same driver object now addresses board 7.
            Assert.Equal(7, ((IDevice)board).DeviceAddress);
            Assert.True(board.Test());
            Assert.True(Board(7).Test());
            Assert.False(Board(1).Test());
            Assert.True(IsRegistered(Port, 7));
            Assert.False(IsRegistered(Port, 1));
            board.DeleteCurrentSettings();

            // Board 9 does not answer, so the change fails and no entry is created for address 8.
            Board(9).ChangeDeviceAddress(8);
            Assert.False(IsRegistered(Port, 8));
        }

        [Fact]
        public void SendDataExchangesRawFramesAndShowsTheBytes()
        {
            IDevice board = Board(2);
            // The raw frame's last byte is the XOR of all bytes before it: B5^02^01^07^00^00 = B1.
            // The fourth byte, 07, is the frame's length.
            byte[] answer = board.SendData(new byte[] { 0xB5, 0x02, 0x01, 0x07, 0x00, 0x00, 0xB1 });
            // Only the header is compared; the answer's fourth byte, 47 (0x2F), is its own length.
            Assert.Equal(new byte[] { 0xB5, 0x02, 0x01, 47, 0x00, 0x00 }, answer.Take(6));
            // Each byte is written as two hex digits followed by a space, including a trailing
            // space after the last byte.
            Assert.Equal("B5 02 01 07 00 00 B1 ", ((ITimeController)board).SentBytesStr);
            Assert.StartsWith("B5 02 01 2F 00 00 43 72 6F 73 73 5F 55 53 42 20", ((ITimeController)board).ReceivedBytesStr);
            Assert.Null(((IErrorController)board).DriverException);
            Assert.Equal(9600, board.BaudRate);
            Assert.Equal(Port, board.ComPort);

            // A frame with a wrong checksum gets no answer.
            Assert.Null(board.SendData(new byte[] { 0xB5, 0x02, 0x01, 0x07, 0x00, 0x00, 0x00 }));
            // The lost answer shows up as a timeout, and the received text is empty rather than
            // null.
            Assert.IsType<TimeoutException>(((IErrorController)board).DriverException);
            Assert.Equal("", ((ITimeController)board).ReceivedBytesStr);
        }

        [Fact]
        public void AnAnswerOfTheWrongLengthOrChecksumFails()
        {
            // The echo sends each request back unchanged. ResetTable's 7-byte command therefore
            // passes on its own 7 bytes, while the state read, which expects 17 bytes (0x11 in
            // byte 3), fails on length.
            using (StandIn.Echo(4, "cat"))
            {
                DrvCrossBoard board = Board(1, 4);
                board.ResetTable();
                Assert.True(board.LastResult);
                Assert.Null(board.GetCrossBoardState());
                // The length failure is reported only through DriverException's message, and
                // GetCrossBoardState returns null.
                Assert.Contains("длина", board.DriverException.Message);
            }
            // ResetTable to board 2 is B5 02 0C 07 00 00 BC; the echo spoils its checksum.
            using (StandIn.Echo(4, @"stdbuf -o0 tr \\\\274 \\\\275"))
            {
                DrvCrossBoard board = Board(2, 4);
                // BC is the XOR B5^02^0C^07^00^00; once the echo changes that byte, the driver
                // rejects the answer with InvalidDataException.
                board.ResetTable();
                Assert.False(board.LastResult);
                Assert.IsType<InvalidDataException>(board.DriverException);
                Assert.Contains("контрольная сумма", board.DriverException.Message);
            }
        }

        [Fact]
        public void StateDecodesFlagsAndKeepsUnknownCodes()
        {
            // The frame is decoded at fixed offsets, with the state type at byte 6 (0x0E here);
            // the remaining bytes fill the flag sets and codes asserted below.
            CrossBoardState state = new CrossBoardState(new byte[] { 0xB5, 1, 118, 17, 0, 0, 0x0E, 0x41, 0x02, 0x48, 0x00, 0x01, 0x02, 0x03, 0x02, 0x07, 0 });
            Assert.Equal(CrossBoardState.StateType.ON_POWER_INDIKATOR, state.StateTypeValue);
            Assert.Equal(CrossBoardState.IndicatorState.SW1 | CrossBoardState.IndicatorState.PWR | CrossBoardState.IndicatorState.USB2, state.IndicatorStateValue);
            Assert.Equal(CrossBoardState.DeviceState.PC_STATE | CrossBoardState.DeviceState.NO_OFF, state.DeviceStateValue);
            Assert.Equal(CrossBoardState.WDState.PC_CONNECTED, state.WDStateValue);
            Assert.Equal(CrossBoardState.ElecticityIndState.WAIT, state.ElectricityIndStateValue);
            Assert.Equal(CrossBoardState.PowerIndState.NO, state.PowerIndStateValue);
            Assert.False(state.isActions);
            Assert.Equal(7, state.Action_Code);
            // A state type with no enum member, 0x63, is kept as its raw number. This 16-byte
            // array with a zero header decodes as well, so the constructor reads its offsets
            // without checking the header.
            Assert.Equal(0x63, (int)new CrossBoardState(new byte[] { 0, 0, 0, 0, 0, 0, 0x63, 0, 0, 0, 0, 0, 0, 0, 1, 0 }).StateTypeValue);
        }
    }
}
