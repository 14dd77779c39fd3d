/*
 * Wraps one call argument as binary-serialized bytes, so that any serializable value can pass
 * through the WCF contract, and turns it back into an object on the service side. When the bytes
 * are read back, ParamsBinder limits which types deserialization may create.
 */
using System;

namespace Sydevia.Devices.ShareCOMAccessService
{
    [Serializable]
    public class SerializedObject
    {
        byte[] _data;
        /// <summary>
        /// A null argument leaves _data null, and Data then returns null, so nulls survive the
        /// round trip.
        /// </summary>
        public SerializedObject(object some)
        { 
            if (some != null)
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                formatter.Serialize(ms, some);
                _data = ms.ToArray();
            }
        }

        public object Data
        {
            get
            {
                if (_data != null)
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The binder is consulted for each type the stream names, including the types
                    // of nested fields, so one refused type anywhere rejects the whole value with
                    // a SerializationException.
                    formatter.Binder = new ParamsBinder();
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(_data);
                    return formatter.Deserialize(ms);
                }
                return null;
            }
        }

    }

    /// <summary>
    /// The data comes from remote callers: only numbers, strings, enums, this program's own types
    /// and arrays of them are read back.
    /// </summary>
    class ParamsBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // throwOnError is true, so a type that cannot be loaded throws instead of returning
            // null. Only one array level is unwrapped: for int[][] the element type is int[],
            // which is not primitive, not an enum and not string, and comes from the core library,
            // so it is refused.
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            Type item = type.IsArray ? type.GetElementType() : type;
            if (item.IsPrimitive || item.IsEnum || item == typeof(string) || item.Assembly.GetName().Name.StartsWith("Sydevia."))
                return type;
            throw new System.Runtime.Serialization.SerializationException("Недопустимый тип параметра: " + type.FullName);
        }
    }

}
