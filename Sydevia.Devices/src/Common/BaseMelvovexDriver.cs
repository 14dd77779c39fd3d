using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using Sydevia.ParkMaster.Common.Auxilliary;
using Sydevia.ParkMaster.Common.Compat;

namespace Sydevia.Devices.Common
{
    /// <summary>
    /// Frame exchange with a device on a serial bus. A frame is: 0xB5, device address, command,
    /// whole frame length (ushort, BitConverter order), error code (0 in a request; in an answer
    /// anything else is the device's error), payload, and Converter.Xor of the bytes before it.
    /// A failed exchange leaves its reason in _DriverException.
    /// </summary>
    public abstract class BaseMelvovexDriver
    {
        private const byte FrameStart = 0xB5;
        /// <summary>
        /// Bytes 0 to 5 are start, address, command, two length bytes and error code, so the
        /// payload begins at 6.
        /// </summary>
        private const int PayloadStart = 6;
        /// <summary>
        /// In milliseconds. SerialPort.Read throws TimeoutException when no byte arrives within
        /// this time, and that is the only way out of the read loops below.
        /// </summary>
        private const int ReadTimeout = 1000;

        private readonly int _comPort;
        private readonly int _baudRate;
        private SerialPort _port;
        private readonly wLog _log = new wLog();
        private int _deviceErrorCode;
        private string _sentBytes = "";
        private string _receivedBytes = "";

        /// <summary>
        /// Null after a successful exchange. Every failed exchange sets it.
        /// </summary>
        protected Exception _DriverException;

        protected BaseMelvovexDriver(DeviceConnectionParams connectionParams)
        {
            _comPort = connectionParams.PortNumber;
            _baudRate = connectionParams.BaudRate;
            DeviceAddress = connectionParams.DeviceAddress;
        }

        public abstract void SaveCurrentSettings();

        public abstract void DeleteCurrentSettings();

        public int ComPort
        {
            get { return _comPort; }
        }

        public int DeviceAddress { get; set; }

        public int BaudRate
        {
            get { return _baudRate; }
        }

        public Exception DriverException
        {
            get { return _DriverException; }
        }

        public int DeviceErrorCode
        {
            get { return _deviceErrorCode; }
        }

        public string DeviceErrorCodeDescription
        {
            get { return _deviceErrorCode == 0 ? "" : "Устройство вернуло код ошибки " + _deviceErrorCode; }
        }

        public string SentBytesStr
        {
            get { return _sentBytes; }
        }

        public string ReceivedBytesStr
        {
            get { return _receivedBytes; }
        }

        /// <summary>
        /// The port object is created once and then reused. Port number and baud rate are fixed at
        /// construction, and a port that is already open is left as it is.
        /// </summary>
        protected void _OpenPort()
        {
            if (_port == null)
            {
                _port = new SerialPort("COM" + ComPort, BaudRate);
                _port.ReadTimeout = ReadTimeout;
            }
            if (!_port.IsOpen)
            {
                _port.Open();
            }
        }

        protected void _ClosePort()
        {
            if (_port != null && _port.IsOpen)
            {
                _port.Close();
            }
        }

        /// <summary>
        /// The pause between a request and the reading of its answer.
        /// </summary>
        protected virtual void _Sleep()
        {
        }

        protected bool _DoCommand(byte cmd, byte[] data, out byte[] answer)
        {
            return _DoCommand(cmd, data, out answer, 0);
        }

        /// <summary>
        /// Sends a command on the open port. length is the whole answer's length; 0 takes any.
        /// </summary>
        protected bool _DoCommand(byte cmd, byte[] data, out byte[] answer, int length)
        {
            answer = null;
            _DriverException = null;
            _deviceErrorCode = 0;
            try
            {
                // The frame is 6 header bytes, the payload and 1 checksum byte. With 2 payload
                // bytes the frame is 9 bytes and its length field holds 9. Only payloads up to
                // 65528 bytes fit the ushort length field.
                byte[] frame = new byte[PayloadStart + data.Length + 1];
                frame[0] = FrameStart;
                frame[1] = (byte)DeviceAddress;
                frame[2] = cmd;
                Array.Copy(BitConverter.GetBytes((ushort)frame.Length), 0, frame, 3, 2);
                data.CopyTo(frame, PayloadStart);
                // _Exchange checks answers with the same Converter.Xor call, so requests and
                // answers must agree on the checksum range.
                frame[frame.Length - 1] = Converter.Xor(frame);

                answer = _Exchange(frame);
                // The answer must echo the request's address and command. A frame from another
                // device or an earlier request is rejected.
                if (answer[1] != frame[1] || answer[2] != cmd)
                {
                    throw new InvalidDataException("Ответ не на этот запрос");
                }
                // Stored before the throw, so DeviceErrorCode can still be read after the false
                // return.
                _deviceErrorCode = answer[5];
                if (_deviceErrorCode != 0)
                {
                    throw new InvalidDataException(DeviceErrorCodeDescription);
                }
                // Checked after the error code, so a device error is reported even when the error
                // answer is shorter than expected.
                if (length != 0 && answer.Length != length)
                {
                    throw new InvalidDataException("Неверная длина ответа: " + answer.Length);
                }
                return true;
            }
            catch (Exception e)
            {
                _DriverException = e;
                return false;
            }
        }

        /// <summary>
        /// Opens the port, sends the command and closes the port.
        /// </summary>
        protected bool DoCommand(byte cmd, byte[] data, out byte[] answer, int length)
        {
            answer = null;
            try
            {
                _OpenPort();
                return _DoCommand(cmd, data, out answer, length);
            }
            catch (Exception e)
            {
                // Only opening the port can fail here, since _DoCommand catches its own
                // exceptions.
                _deviceErrorCode = 0;
                _DriverException = e;
                return false;
            }
            finally
            {
                // The port is closed after every command, so it is held for one exchange only.
                _ClosePort();
            }
        }

        /// <summary>
        /// Command 1; the answer's payload is the type name.
        /// </summary>
        protected bool GetDeviceType(out DeviceInfo info)
        {
            const byte cmdDeviceType = 1;
            byte[] answer;
            info = null;
            if (!DoCommand(cmdDeviceType, new byte[0], out answer, 0))
            {
                return false;
            }
            info = new DeviceInfo();
            // Skips the 6 header bytes and the trailing checksum. For example, a 12-byte answer
            // gives 5 name bytes.
            info.name = Encoding.Default.GetString(answer, PayloadStart, answer.Length - PayloadStart - 1).Trim();
            return true;
        }

        /// <summary>
        /// Sends a whole frame as it is and returns the whole answer, or null.
        /// </summary>
        public byte[] SendData(byte[] data)
        {
            // Address, command and error code are not checked here. The answer is returned
            // whenever its length and checksum hold, and DeviceErrorCode stays 0.
            _DriverException = null;
            _deviceErrorCode = 0;
            try
            {
                _OpenPort();
                return _Exchange(data);
            }
            catch (Exception e)
            {
                _DriverException = e;
                return null;
            }
            finally
            {
                _ClosePort();
            }
        }

        private byte[] _Exchange(byte[] frame)
        {
            _sentBytes = _log.WriteBytes("Sent", frame, frame.Length, true);
            _receivedBytes = "";
            // Drops stale bytes so the answer read next belongs to this request.
            _port.DiscardInBuffer();
            _port.Write(frame, 0, frame.Length);
            _Sleep();

            byte[] head = new byte[5];
            // Skips bytes until a start byte arrives. If a wait for a byte times out, the exchange
            // is aborted.
            do
            {
                _Read(head, 0, 1);
            }
            while (head[0] != FrameStart);
            _Read(head, 1, 4);
            // Bytes 3 and 4 of the answer hold its whole length, including the five bytes already
            // read.
            int length = BitConverter.ToUInt16(head, 3);
            // A valid answer has at least the 6 header bytes plus a checksum. The check also keeps
            // the read count below positive.
            if (length <= PayloadStart)
            {
                throw new InvalidDataException("Неверная длина ответа: " + length);
            }
            byte[] answer = new byte[length];
            head.CopyTo(answer, 0);
            _Read(answer, head.Length, length - head.Length);
            // Logged before the checksum test, so a corrupt answer is still visible in
            // ReceivedBytesStr.
            _receivedBytes = _log.WriteBytes("Received", answer, length, true);
            if (answer[length - 1] != Converter.Xor(answer))
            {
                throw new InvalidDataException("Неверная контрольная сумма ответа");
            }
            return answer;
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked for, so this loops until count is
        /// filled or Read throws on timeout.
        /// </summary>
        private void _Read(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = _port.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }
    }
}
