/*
 * Contract for driving a CrossBoard. On top of the common device interfaces, it adds table reads
 * and writes, the status snapshot and one-byte control commands. PCButton lists the codes that
 * PressPCButton sends.
 */
using System;
using System.ComponentModel;
using System.Data;
using Sydevia.Devices.Common;

namespace Sydevia.Devices.CrossBoardLib
{
    public interface ICrossBoard : IDevice, IDeviceSettings, ICommandExecutionController, IErrorController, ITimeController
    {
        DataTable GetCrossBoardTable(byte num);
        DeviceInfo GetDeviceInfo();
        CrossBoardState GetCrossBoardState();

        /// <param name="tableNum">Номер таблицы. 1 - Основные настройки платы мониторинга</param>
        /// <param name="tableRow">Номер строки таблицы. всегда 0х0000</param>
        /// <param name="tableField">Номер поля таблицы</param>
        /// <param name="value">Значение содержащее byte[] или строку</param>
        void WriteTableField(byte tableNum, short tableRow, byte tableField, object value);

        /// <summary>
        /// Returns null on failure; LastResult shows whether the read succeeded.
        /// </summary>
        object ReadTableField(byte tableNum, short tableRow, byte tableField);

        void PressPCButton(PCButton button);
        void _PressPCButton(byte button);
        void SetWD(bool on);
        void SetPC(bool on);
        void ChangeDeviceAddress(byte adr);

        void ResetTable();
        void Reset();
    }

    /// <summary>
    /// Each value is sent as the raw command byte, so it has to match the board's button codes.
    /// </summary>
    [Serializable]
    public enum PCButton : byte
    {
        [Description("выключить ПК")]
        OFF = 0x00,
        [Description("перезагрузить ПК")]
        REBOOT = 0x01,
        [Description("Pwr")]
        Pwr = 0x02,
        [Description("Rst")]
        Rst = 0x03,
    }
}
