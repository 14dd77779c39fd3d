/*
 * Decodes a CrossBoard status answer into typed fields. The constructor reads fixed byte offsets 6
 * to 15 of the raw array and casts each one to one of the nested enums. Two of the enums are bit
 * sets read as 16-bit words, and the others are single-byte codes. The Description attributes give
 * display text for each value. Only the constructor fills the instance, and no value is checked
 * against the enum ranges, so an unknown byte becomes an enum value with no name.
 */
using System;
using System.ComponentModel;

namespace Sydevia.Devices.CrossBoardLib
{
    #region Internal Types
    [Serializable]
    public class CrossBoardState
    {
        public StateType StateTypeValue;
        public IndicatorState IndicatorStateValue;
        public DeviceState DeviceStateValue;
        public WDState WDStateValue;
        public ElecticityIndState ElectricityIndStateValue;
        public PowerIndState PowerIndStateValue;
        /// <summary>
        /// True only when byte 14 is exactly 0x01; any other value, such as 0x02, reads as false.
        /// </summary>
        public bool isActions;
        /// <summary>
        /// Raw byte 15, kept as it arrives without decoding.
        /// </summary>
        public byte Action_Code;

        [Serializable]
        public enum StateType : int
        {
            [Description("Выкл.,вкл. не требуется")]        OFF           = 0x00,
            [Description("Выключен, датчик тока")]          OFF_POWER_INDIKATOR = 0x01,
            [Description("Выключен, счетчики включений")]   OFF_SWITCH_COUNTERS = 0x02,
            [Description("Выключен, ожидание включеия")]   OFF_SWITCH_WAIT = 0x03,

            [Description("Вкл")]                            ON = 0x0A,
            [Description("Вкл, кол-во перезагр. по WD достигло максимума")]    ON_WD_MAX = 0x0B,
            [Description("Вкл, ожидание самопроизвольного выключения")]    ON_SWITCH_WAIT = 0x0C,
            [Description("Вкл, сработал датчик тока,ожидание UPS")]         ON_UPS_WAIT = 0x0D,
            [Description("Вкл, сработал датчик тока")]      ON_POWER_INDIKATOR = 0x0E,

            [Description("Не выключается")]                 NO_OFF_SIGNAL = 0x14,
            [Description("Ожидание выключения.")]          SWITCH_WAIT = 0x15,
        }

        /// <summary>
        /// Bit set read from bytes 7 and 8. Several bits can be set at once; for example, 0x0041
        /// decodes as SW1 | PWR.
        /// </summary>
        [Flags]
        [Serializable]
        public enum IndicatorState:ushort
        {
            [Description("переключатель SW1")]              SW1 = 0x0001,
            [Description("переключатель SW2")]              SW2 = 0x0002,
            [Description("датчик1")]                        IND1 = 0x0004,
            [Description("датчик2")]                        IND2 = 0x0008,
            [Description("датчик3")]                        IND3 = 0x0010,
            [Description("датчик Led")]                     LED = 0x0020,
            [Description("датчик Pwr")]                     PWR = 0x0040,
            [Description("датчик Usb0")]                    USB0 = 0x0080,
            [Description("датчик Usb1")]                    USB1 = 0x0100,
            [Description("датчик Usb2")]                    USB2 = 0x0200,
        }

        /// <summary>
        /// Bit set read from bytes 9 and 10. Only the low seven bits have names, so 0x0009 decodes
        /// as WD | PC_STATE.
        /// </summary>
        [Flags]
        [Serializable]
        public enum DeviceState:ushort
        {
            [Description("Состояние функции WD")]           WD = 0x01,
            [Description("Контроль датчика тока")]          POWER_IND = 0x02,
            [Description("Контроль датчика питания")]        ELECTRICITY_IND = 0x04,
            [Description("Состояние ПК")]                   PC_STATE = 0x08,
            [Description("Запрос на отключение")]           SWITCH_QUERY = 0x10,
            [Description("Флаг \"не включать\"")]            NO_ON = 0x20,
            [Description("Флаг \"не выключать\"")]           NO_OFF = 0x40,
        }

        /// <summary>
        /// Read from the single byte 11 and widened to int, as are the two enums below from bytes
        /// 12 and 13.
        /// </summary>
        [Serializable]
        public enum WDState : int
        {
            [Description("нет связи с ПК")]         PC_DISCONNECT = 0x00,
            [Description("связь с ПК есть")]        PC_CONNECTED = 0x01,
            [Description("ожидание")]               WAIT = 0x02,
            [Description("отключен")]               OFF = 0x03,
        }

        [Serializable]
        public enum ElecticityIndState : int
        {
            [Description("нет")]                    NO = 0x00,
            [Description("есть")]                   ON = 0x01,
            [Description("ожидание")]               WAIT = 0x02,
        }

        [Serializable]
        public enum PowerIndState : int
        {
            [Description("выкл.")]                  OFF = 0x00,
            [Description("вкл.")]                   ON = 0x01,
            [Description("ожидание")]               WAIT = 0x02,
            [Description("отключен")]               NO = 0x03,
        }

        /// <summary>
        /// Expects at least 16 bytes; a shorter array throws from the indexer or from BitConverter.
        /// Bytes 0 to 5 are skipped. The 16-bit words follow BitConverter's host byte order, so on
        /// a little-endian host byte 7 = 0x41 and byte 8 = 0x00 give IndicatorState 0x0041.
        /// </summary>
        public CrossBoardState(byte[] _state)
        {
            this.StateTypeValue = (StateType)_state[6];
            this.IndicatorStateValue = (IndicatorState)BitConverter.ToUInt16(_state, 7);
            DeviceStateValue = (DeviceState)BitConverter.ToUInt16(_state, 9);
            this.WDStateValue = (WDState)_state[11];
            this.ElectricityIndStateValue = (ElecticityIndState)_state[12];
            this.PowerIndStateValue = (PowerIndState)_state[13];
            this.isActions = _state[14] == 0x01;
            Action_Code = _state[15];
        }
    }
    #endregion
}
