/*
 * Carries the outcome of one driver call back to the client: a success flag, an error code and
 * text, the sent and received traffic as text, and the return value and driver exception. The last
 * two are kept as binary-serialized byte arrays, so any serializable object can cross the contract
 * as plain bytes.
 */
using System;
using System.Linq;

namespace Sydevia.Devices.ShareCOMAccessService
{
    [Serializable]
    public class OperationResult
    {
        /// <summary>
        /// These arrays are the stored form of the two properties below, which convert to and from
        /// them on every access.
        /// </summary>
        byte[] _ret, _exception;
        public int ErrorCode;
        public string ErrorDescription;
        public string Sent;
        public string Received;
        public bool isSuccess;

        /// <summary>
        /// Each read deserializes a new object from _ret, so two reads give distinct instances.
        /// Setting null leaves any earlier value in place, so a void call leaves it null.
        /// </summary>
        public object Ret_Value
        {
            get
            {
                if (_ret != null)
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(_ret);
                    return formatter.Deserialize(ms);
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    formatter.Serialize(ms, value);
                    _ret = ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Set-only: it stores the exception in serialized form and ignores null.
        /// </summary>
        public Exception DriverException
        {
            set
            {
                if (value != null)
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    formatter.Serialize(ms, value);
                    _exception = ms.ToArray();
                }
            }
        }
        
    }

}
