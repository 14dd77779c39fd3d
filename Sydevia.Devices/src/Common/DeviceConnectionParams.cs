using System;

namespace Sydevia.Devices.Common
{
    /// <summary>
    /// Port, speed and bus address of one device; travels over the WCF contract.
    /// </summary>
    [Serializable]
    public class DeviceConnectionParams
    {
        public int PortNumber;
        public int BaudRate;
        public byte DeviceAddress;

        public DeviceConnectionParams(int port, int baudRate, byte address)
        {
            PortNumber = port;
            BaudRate = baudRate;
            DeviceAddress = address;
        }
    }

    /// <summary>
    /// Answer to the device-type command.
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        public string name;
    }
}
