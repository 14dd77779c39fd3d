/*
 * Defines the WCF contract that remote clients use to list, connect, test and drive serial-port
 * devices, plus the device-kind enum that picks which driver is built.
 */
using System;
using System.ServiceModel;

using System.ServiceModel.Dispatcher;
using Sydevia.Devices.Common;
namespace Sydevia.Devices.ShareCOMAccessService
{
    [ServiceContract(Namespace="http://ShareCOMAccessService")]
    public interface ICOMAccess
    {
        [OperationContract]
        Guid[] GetRegisteredDevices(DType type);

        [OperationContract]
        Guid Connect(DType type,DeviceConnectionParams parms, bool isSaveSettings);

        [OperationContract]
        bool TestConnection(DType type, DeviceConnectionParams parms);
   
        [OperationContract]
        OperationResult DoDeviceOperation( Guid device, string op, SerializedObject[] _params);
    }

    [Serializable]
    public enum DType
    {
        NONE = 0,
        CROSSBOARD=1,
        RELEMODULE=2
    }
}
