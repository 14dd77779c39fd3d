using System;

namespace Sydevia.Devices.Common
{
    public interface IDevice
    {
        /// <summary>
        /// PipeLine copies this into OperationResult.isSuccess after every operation.
        /// </summary>
        bool LastResult { get; }
        int ComPort { get; }
        int DeviceAddress { get; }
        int BaudRate { get; }
        byte[] SendData(byte[] data);
    }

    public interface IDeviceSettings
    {
        void SaveCurrentSettings();
        void DeleteCurrentSettings();
    }

    public interface ICommandExecutionController
    {
    }

    /// <summary>
    /// PipeLine casts every driver to this, ITimeController and IDevice. A driver that lacks any of
    /// them gets an exception as its result.
    /// </summary>
    public interface IErrorController
    {
        Exception DriverException { get; }
        int DeviceErrorCode { get; }
        string DeviceErrorCodeDescription { get; }
    }

    public interface ITimeController
    {
        string SentBytesStr { get; }
        string ReceivedBytesStr { get; }
    }
}
