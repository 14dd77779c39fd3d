using System;

namespace Sydevia.Devices.ShareCOMAccessService
{
    [Serializable]
    public class SerializedObject
    {
        byte[] _data;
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
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(_data);
                    return (object)formatter.Deserialize(ms);
                    
                }
                return null;
            }
        }

    }

}
