/*
 * Driver for a CrossBoard monitoring board, built on the serial command layer of
 * BaseMelvovexDriver. Each public operation builds a small byte payload, sends it with a numeric
 * command code and decodes fixed offsets of the answer. Table access has two steps: command 14
 * describes a field (a string flag and a size), then command 11 reads the value or command 10
 * writes it; command 13 gives a table's name and field count. Most operations clear _LastResult
 * first, set it only on success and swallow exceptions, so callers check LastResult or a null
 * return. Registered devices are kept in the registry under
 * SOFTWARE\SydeVia\CrossBoard\Device<address> as COM<n> values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Sydevia.Devices.Common;
using log4net;
using System.Data;

namespace Sydevia.Devices.CrossBoardLib
{
    public class DrvCrossBoard:     BaseMelvovexDriver, ICrossBoard 
    {
        /// <summary>
        /// Baud rate given to every device rebuilt from the registry, which stores only the address
        /// and the port.
        /// </summary>
        public readonly static int DefaultBaudRate = 9600;
        private Boolean _LastResult;       //результат выполнения последней операции

        /// <summary>
        /// Instance logger; in this class only GetDeviceInfo uses it, logging caught exceptions at
        /// Debug level.
        /// </summary>
        public log4net.ILog logger = log4net.LogManager.GetLogger(typeof(DrvCrossBoard));

        //Конструктор
        public DrvCrossBoard(DeviceConnectionParams connectionParams)
            : base(connectionParams)
        {
        }

        //Сохранить текущие настройки драйвера
        public override void SaveCurrentSettings()
        {
            // Creates or opens the key for the current address and stores the port as an int,
            // under a value named after the port. For example, address 3 on port 5 gives key
            // Device3 with value COM5 = 5, which GetRegisteredDevices reads back.
            using (var subKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SydeVia\CrossBoard\Device" + DeviceAddress))
            {
                subKey.SetValue("COM" + ComPort, ComPort);
            }
        }

        //Удалить текущие параметры 
        public override void DeleteCurrentSettings()
        {
            try
            {
                // Opened for writing; when the key is missing there is nothing to delete.
                // DeleteValue throws if the COM value is absent, the empty catch absorbs that, and
                // DefaultDevice is then left as it is.
                using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SydeVia\CrossBoard\Device" + DeviceAddress, true))
                {
                    if (subKey != null)
                    {
                        subKey.DeleteValue("COM" + ComPort);
                        object value = subKey.GetValue("DefaultDevice");
                        if (value != null)
                        {
                            // DefaultDevice is removed only when it names this same port, compared
                            // as text.
                            if (value.ToString() == ComPort.ToString())
                            {
                                subKey.DeleteValue("DefaultDevice");
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        //Прочитать из реестра все зарегистрированные устройства и вернуть в виде массива
        public static DeviceConnectionParams[] GetRegisteredDevices()
        {
            List<DeviceConnectionParams> connectionParamsList = new List<DeviceConnectionParams>();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SydeVia\CrossBoard", false))
                {
                    if (key != null)
                    {
                        try
                        {
                            // Only subkeys named "Device<address>" are considered, in any case
                            // (registry names are case-insensitive; Mono lists them in lower case).
                            String[] Devices = key.GetSubKeyNames();
                            foreach (String item in Devices)
                            {
                                if (item.StartsWith("Device", StringComparison.OrdinalIgnoreCase))
                                {
                                    RegistryKey key_device = Registry.LocalMachine.OpenSubKey(
                                        @"SOFTWARE\SydeVia\CrossBoard\" + item, false);
                                    // The text after "Device" must parse as a byte from 0 to 255;
                                    // for example, "Device12" gives address 12. Any other text
                                    // throws, the outer catch ends the scan, and only the devices
                                    // gathered up to then are returned.
                                    byte device_address = byte.Parse(item.Substring("Device".Length));
                                    String[] name_values = key_device.GetValueNames();
                                    foreach (String name_value in name_values)
                                    {
                                        // Ordinal, case-sensitive prefix test, unlike the subkey
                                        // test above.
                                        if(name_value.StartsWith("COM"))
                                        {
                                            try
                                            {
                                                // The unboxing cast works only for a DWORD value; a
                                                // string or any other type throws
                                                // InvalidCastException and only that value is
                                                // skipped.
                                                int com_port = (int)key_device.GetValue(name_value);
                                                DeviceConnectionParams connectionParams = new DeviceConnectionParams(
                                                    com_port, DefaultBaudRate, device_address);
                                                connectionParamsList.Add(connectionParams);
                                            }
                                            catch(InvalidCastException)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    key_device.Close();
                                }
                            }
                        }
                        catch (InvalidCastException) { }
                    }
                }
            }
            catch (Exception)
            { }
            // An empty result comes back as null, not as an empty array.
            if (connectionParamsList.Count > 0)
                return connectionParamsList.ToArray();
            else
                return null;
        }

        /// <summary>
        /// Maps a field size in bytes to a column type: 1, 2 and 4 give byte, short and int. Any
        /// other size, such as 0 or 8, is treated as raw bytes.
        /// </summary>
        private Type IdentType(byte size)
        {
            switch(size)
            {
                case(1) : return typeof(byte);
                case(2) : return typeof(short);
                case(4) : return typeof(int);
                default : return typeof(byte[]);
            }
        }

        /// <summary>
        /// Opens the port around both exchanges and closes it in finally. On success _GetFieldValue
        /// sets LastResult to true; on any failure the method returns null with LastResult false.
        /// Unlike GetCrossBoardTable, the caller's row number is sent.
        /// </summary>
        public Object ReadTableField(byte tableNum, short tableRow, byte tableField)
        {
            try
            {
                _LastResult = false;
                _OpenPort();
                Type _type = _GetFieldType(tableNum, tableField);
                return _GetFieldValue(tableNum, tableRow, tableField, _type);
            }
            catch
            {
                _LastResult = false;
            }
            finally
            {
                _ClosePort();
            }
            return null;
        }

        /// <summary>
        /// Asks command 14 for the descriptor of field i in table num. Answer byte 46 is zero for a
        /// numeric field, whose size is in byte 47; any other value means a string. On failure it
        /// throws, wrapping _DriverException when the base layer has recorded one.
        /// </summary>
        private Type _GetFieldType(byte num, int i)
        {
            const byte cmdGetFieldInfo = 14;
            byte[] answer;
            byte[] data = new byte[] { num, (byte)i };
            if (_DoCommand(cmdGetFieldInfo, data, out answer))
            {
                if (answer[46] == 0)
                {
                    return IdentType(answer[47]);
                }
                else
                {
                    return typeof(string);
                }
            }
            else
            {
                _LastResult = false;
                if (_DriverException != null)
                {
                    throw new Exception("Ошибка при получении информации по полю " + i.ToString(), _DriverException);
                }
                else
                {
                    throw new Exception("Ошибка при получении информации по полю " + i.ToString());
                }
            }
        }

        /// <summary>
        /// Request layout: table number, two row bytes and the field index. The value starts at
        /// offset 6 of the answer.
        /// </summary>
        private Object _GetFieldValue(byte num, short row, int i, Type _type)
        {
            Object _value;
            const byte cmd = 11;
            byte[] answer;

            byte[] data = new byte[4];
            data[0] = num;
            data[3] = (byte)i;
            // The row goes into payload bytes 1 and 2 in BitConverter's host order; on a
            // little-endian host, row 1 gives 0x01, 0x00.
            Array.Copy(BitConverter.GetBytes(row), 0, data, 1, 2);

            if (_DoCommand(cmd, data, out answer))
            {
                _LastResult = true;
                _value = null;
                // A string takes the bytes from offset 6 up to, but not including, the last byte:
                // a 20-byte answer gives indices 6 to 18, 13 characters before Trim. Numbers are
                // read unsigned here, so short and int values come back boxed as ushort and uint.
                // A byte[] type matches no branch and returns null.
                if (_type == typeof(string))
                {
                    _value = System.Text.Encoding.Default.GetString(answer, 6, answer.Length - 7).Trim();
                }
                else if (_type == typeof(short))
                {
                    _value = BitConverter.ToUInt16(answer, 6);
                }
                else if (_type == typeof(Int32))
                {
                    _value = BitConverter.ToUInt32(answer, 6);
                }
                else if (_type == typeof(byte))
                {
                    _value = answer[6];
                }

                return _value;
            }
            else
            {
                _LastResult = false;
                if (_DriverException != null)
                {
                    throw new Exception("Ошибка при получении информации из поля " + i.ToString(), _DriverException);
                }
                else
                {
                    throw new Exception("Ошибка при получении информации из поля " + i.ToString());
                }
            }
        }

        /// <summary>
        /// Чтение таблицы настроек устройства
        /// </summary>
        /// <param name="num">Номер таблицы</param>
        public DataTable GetCrossBoardTable(byte num)
        {
            // Builds a DataTable with one row. Command 13 gives the table name (40 bytes from
            // offset 6) and the field count in byte 48. Command 14 then runs once per field to add
            // a column, and command 11 once per field to fill row 0.
            const byte cmdGetOpDesc = 13;
            const byte cmdGetFieldInfo = 14;
            DataTable _table = null;
            _LastResult = false; 
            try
            {
                _OpenPort();

                byte[] answer;
                byte[] data = new byte[] { num };
                if (_DoCommand(cmdGetOpDesc, data, out answer,50))
                {
                    String name = System.Text.Encoding.Default.GetString(answer, 6, 40).Trim();
                    _table = new DataTable(name);
                    // Each column name gets its field index appended: field 3 named "Timeout"
                    // becomes "Timeout(3)". UC_Settings parses this suffix back, and it keeps the
                    // column names distinct.
                    for (int i = 0; i < answer[48]; i++)
                    {
                        byte[] answer1;
                        data = new byte[] {num, (byte)i };
                        if (_DoCommand(cmdGetFieldInfo, data, out answer1))
                        {
                            _table.Columns.Add(System.Text.Encoding.Default.GetString(answer1, 6, 40).Trim()+"("+i+")",
                                answer1[46] == 0 ? IdentType(answer1[47]) : typeof(string));
                        }
                        else
                        {
                            _LastResult = false;
                            if (_DriverException != null)
                            {
                                throw new Exception("Ошибка при получении информации по полю " + i.ToString(), _DriverException);
                            }
                            else
                            {
                                throw new Exception("Ошибка при получении информации по полю " + i.ToString());
                            }
                        }
                    }

                    DataRow _row = _table.NewRow();
                    for(int i=0;i<answer[48];i++)
                    {
                        byte[] answerV;
                        const byte cmd = 11;
                        // Row 0 is sent as two zero bytes, with the field index last.
                        data = new byte[] {num, 0x00, 0x00, (byte) i};
                        if (_DoCommand(cmd, data, out answerV))
                        {
                            Object _d = null;
                            // Numbers are decoded signed here, matching the short and int column
                            // types chosen from the field descriptors.
                            if (_table.Columns[i].DataType == typeof(string))
                            {
                                _d = System.Text.Encoding.Default.GetString(answerV, 6, answerV.Length - 7).Trim();
                            }
                            else if (_table.Columns[i].DataType == typeof(short))
                            {
                                _d = BitConverter.ToInt16(answerV, 6);
                            }
                            else if (_table.Columns[i].DataType == typeof(Int32))
                            {
                                _d = BitConverter.ToInt32(answerV, 6);
                            }
                            else if (_table.Columns[i].DataType == typeof(byte))
                            {
                                _d = answerV[6];
                            } 
                            _row[_table.Columns[i]] = _d;
                        }
                        else
                        {
                            _LastResult = false;
                            if (_DriverException != null)
                            {
                                throw new Exception("Ошибка при получении информации из поля " + i.ToString(), _DriverException);
                            }
                            else
                            {
                                throw new Exception("Ошибка при получении информации из поля " + i.ToString());
                            }
                        }
                    }

                    _table.Rows.Add(_row);
                    // Reached only after every field has been read; any throw above goes to the
                    // catch below.
                    _LastResult = true;                    
                }
                else
                {
                    _LastResult = false;
                    if (_DriverException != null)
                    {
                        throw new Exception("Ошибка при получении информации по таблице", _DriverException);
                    }
                    else
                    {
                        throw new Exception("Ошибка при получении информации по таблице");
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed. A failure after the table was created still returns
                // that table, with no row and LastResult false; a failure before that returns
                // null.
                _LastResult = false;
            }
            finally
            {
                _ClosePort();
            }
            return _table;
        }

        public Boolean Test()
        {
            // Succeeds only for the device names Cross_CUBE and Cross_USB; any other name, a
            // failed query or an exception returns false.
            try
            {
                _LastResult = false;
                DeviceInfo di;
                if (GetDeviceType(out di))
                {
                    if (di.name=="Cross_CUBE" || di.name =="Cross_USB")
                    {
                        _LastResult = true;
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        //Запрос на получение информации об устройстве
        public DeviceInfo GetDeviceInfo()
        {
            // Returns null on any failure; this is the one method here that logs the exception.
            try
            {
                _LastResult = false;
                DeviceInfo di;
                if (GetDeviceType(out di))
                {
                    _LastResult = true;
                    return di;
                }
            }
            catch (Exception ex)
            {
                logger.Debug(ex);
            }
            return null;
        }

        public CrossBoardState GetCrossBoardState()
        {
            // Command 118 with an empty payload. The answer goes straight to CrossBoardState,
            // whose constructor reads bytes 6 to 15. Any failure returns null.
            try
            {
                _LastResult = false;
                byte[] answer;
                const byte cmd = 118;
                if(DoCommand(cmd,new byte[]{},out answer,17))
                {
                    _LastResult = true;
                    return new CrossBoardState(answer);
                }
            }
            catch
            {
            }


            return null;
        }

        /// <summary>
        /// Запись значения в поле таблицы.
        /// Размер значения должен соответствовать размеру поля (byte, short, int, byte[] или строка).
        /// </summary>
        /// <param name="tableNum">Номер таблицы</param>
        /// <param name="tableRow">Номер строки таблицы</param>
        /// <param name="tableField">Номер поля таблицы</param>
        /// <param name="value">Записываемое значение</param>
        public void WriteTableField(byte tableNum, short tableRow, byte tableField, object value)
        {
            // Looks up the field descriptor first so the value is packed to the size the board
            // expects, then sends command 10 with the packed bytes. Unlike the read methods,
            // exceptions are stored in _DriverException instead of being rethrown or dropped.
            const byte cmdGetFieldInfo = 14;
            const byte cmdWriteFieldInfo = 10;
            try
            {
                _LastResult = false;
                _OpenPort();

                byte[] answer;
                byte[] data = new byte[] { tableNum, tableField };
                if (_DoCommand(cmdGetFieldInfo, data, out answer))
                {
                    byte[] written_value;
                    // Here a byte 46 of 1 marks a string field, sent as value.ToString() in the
                    // system default code page.
                    if (answer[46] == 1)
                    {
                        written_value = System.Text.Encoding.Default.GetBytes(value.ToString());
                    }
                    else
                    {
                        switch (answer[47])
                        {
                            // Each cast is an unboxing cast and needs exactly that boxed type. For
                            // example, an int passed for a 1-byte field throws
                            // InvalidCastException, which ends up in _DriverException.
                            case 0x01:
                                {
                                    written_value = new byte[] { (byte)value };
                                    break;
                                }
                            case 0x02:
                                {
                                    written_value = BitConverter.GetBytes((short)value);
                                    break;
                                }
                            case 0x04:
                                {
                                    written_value = BitConverter.GetBytes((int)value);
                                    break;
                                }
                            default:
                                {
                                    // Any other size takes the value as a byte array and sends it
                                    // at whatever length it has.
                                    written_value = (byte[])value;
                                    break;
                                }
                        }
                    }
                    
                    // The payload is the 4-byte field address followed by the value. Table 1, row
                    // 0, field 3 with int 500 gives 01 00 00 03 F4 01 00 00 on a little-endian
                    // host.
                    byte[] write_data = new byte[4 + written_value.Length];
                    write_data[0] = tableNum;
                    write_data[3] = tableField;
                    Array.Copy(BitConverter.GetBytes(tableRow), 0, write_data, 1, 2);
                    Array.Copy(written_value, 0, write_data, 4, written_value.Length);

                    // LastResult becomes true only when the write command itself succeeds; a
                    // failed lookup leaves it false.
                    if (_DoCommand(cmdWriteFieldInfo, write_data, out answer))
                    {
                        _LastResult = true;
                    }
                }
            }
            catch (Exception _e)
            {
                _DriverException = _e;
            }
            finally
            {
                _ClosePort();
            }
        }

        public void PressPCButton(PCButton button)
        {
            // The enum's byte value is sent unchanged; for example, PCButton.REBOOT goes out as
            // 0x01.
            _PressPCButton((byte)button);
        }

        /// <summary>
        /// Command 119 with the button code as the single payload byte; it also accepts codes
        /// outside PCButton.
        /// </summary>
        public void _PressPCButton(byte button)
        {
            try
            {
                _LastResult = false;
                const byte cmd = 119;
                byte[] answer;
                byte[] tmp = new byte[1];

                tmp[0] = button;
                if(DoCommand(cmd,tmp,out answer,7))
                {
                    _LastResult = true;
                }
            }
            catch
            {
            }
        }

        private byte bool2byte(Boolean val)
        {
            // Maps true to 0x01 and false to 0x00 for the one-byte switch payloads below.
            return (byte)(val == true ? 0x01 : 0x00);
        }


        /// <summary>
        /// Command 120 with 0x01 for on or 0x00 for off.
        /// </summary>
        public void SetWD(bool on)
        {
            try
            {
                _LastResult = false;
                const byte cmd = 120;
                byte[] answer;
                byte[] tmp = new byte[1];

                tmp[0] = bool2byte(on);
                if (DoCommand(cmd, tmp, out answer,7))
                {
                    _LastResult = true;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Command 121, with the same one-byte on/off payload as SetWD.
        /// </summary>
        public void SetPC(bool on)
        {
            try
            {
                _LastResult = false;
                const byte cmd = 121;
                byte[] answer;
                byte[] tmp = new byte[1];

                tmp[0] = bool2byte(on);
                if (DoCommand(cmd, tmp, out answer, 7))
                {
                    _LastResult = true;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Command 4 with the new address. After success the order matters: DeleteCurrentSettings
        /// must run while DeviceAddress still holds the old value, so it removes the entry under
        /// the old key, and SaveCurrentSettings then writes under the new address. A failed command
        /// leaves the address and the registry unchanged.
        /// </summary>
        public void ChangeDeviceAddress(byte adr)
        {
            try
            {
                _LastResult = false;
                const byte cmd = 4;
                byte[] answer;
                byte[] tmp = new byte[1];
                tmp[0] = adr;
                if (DoCommand(cmd, tmp, out answer, 7))
                {
                    DeleteCurrentSettings();
                    DeviceAddress = adr;
                    SaveCurrentSettings();
                    _LastResult = true;
                }
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Command 111 with the payload byte 1.
        /// </summary>
        public void Reset()
        {
            try
            {
                _LastResult = false;
                const byte cmd = 111;
                byte[] answer;
                byte[] tmp = new byte[1] { 1 };
                if (DoCommand(cmd, tmp, out answer, 7))
                {
                    _LastResult = true;
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces the base class delay with a fixed 300 ms.
        /// </summary>
        protected override void _Sleep()
        {
            Thread.Sleep(300);
        }

        /// <summary>
        /// Command 12 with an empty payload; UC_Settings reloads table 1 afterwards to show the
        /// values that result.
        /// </summary>
        public void ResetTable()
        {
            try
            {
                _LastResult = false;
                const byte cmd = 12;
                byte[] answer;
                if (DoCommand(cmd, new byte[] { }, out answer, 7))
                {
                    _LastResult = true;
                }
            }
            catch
            {
            }
        }
        #region интерфейсы
        #region IDevice

        /// <summary>
        /// Outcome of the latest operation that sets it; the registry methods leave it unchanged.
        /// </summary>
        public Boolean LastResult
        {
            get { return _LastResult; }
        }

        public int BaudRate
        {
            get
            {
                // Publicly exposes the base driver's rate, which the base class holds.
                return base.BaudRate;
            }
        }

        /// <summary>
        /// The explicit IDevice members below forward to the base driver without change.
        /// </summary>
        byte[] IDevice.SendData(byte[] data)
        {
            return base.SendData(data);
        }

        int IDevice.ComPort
        {
            get
            {
                return base.ComPort;
            }
        }

        int IDevice.DeviceAddress
        {
            get
            {
                return base.DeviceAddress;
            }
        }

        #endregion
        #endregion
    }
}
