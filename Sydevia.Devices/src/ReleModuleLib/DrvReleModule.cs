using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Sydevia.Devices.Common;

namespace Sydevia.Devices.ReleModuleLib
{
    /// <summary>
    /// Relay module on the same bus. Its registry entries are laid out as the cross board's:
    /// one key "Device&lt;address&gt;" per module, with a DWORD value "COM&lt;port&gt;" holding the port.
    /// </summary>
    public class DrvReleModule : BaseMelvovexDriver, IDevice, IDeviceSettings, IErrorController, ITimeController
    {
        /// <summary>
        /// Registry entries keep only the port, so every registered module is read back with this
        /// rate.
        /// </summary>
        public readonly static int DefaultBaudRate = 9600;
        private const string RegistryPath = @"SOFTWARE\SydeVia\ReleModule";
        private bool _LastResult;

        public DrvReleModule(DeviceConnectionParams connectionParams)
            : base(connectionParams)
        {
        }

        public bool LastResult
        {
            get { return _LastResult; }
        }

        public override void SaveCurrentSettings()
        {
            // Creates the key when it is missing. The value's name and data both carry the port,
            // for example COM3 holding 3.
            using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(RegistryPath + @"\Device" + DeviceAddress))
            {
                subKey.SetValue("COM" + ComPort, ComPort);
            }
        }

        public override void DeleteCurrentSettings()
        {
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(RegistryPath + @"\Device" + DeviceAddress, true))
            {
                if (subKey != null)
                {
                    // false means a missing value is not an error. The Device key itself remains
                    // even when it is left empty.
                    subKey.DeleteValue("COM" + ComPort, false);
                }
            }
        }

        /// <summary>
        /// Null when nothing is registered.
        /// </summary>
        public static DeviceConnectionParams[] GetRegisteredDevices()
        {
            List<DeviceConnectionParams> result = new List<DeviceConnectionParams>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath, false))
            {
                foreach (string item in key == null ? new string[0] : key.GetSubKeyNames())
                {
                    byte address;
                    // Only keys named Device followed by a byte-sized number count, so Device300
                    // is skipped. The prefix match ignores case.
                    if (!item.StartsWith("Device", StringComparison.OrdinalIgnoreCase) || !byte.TryParse(item.Substring("Device".Length), out address))
                    {
                        continue;
                    }
                    using (RegistryKey device = key.OpenSubKey(item, false))
                    {
                        foreach (string name in device.GetValueNames())
                        {
                            // Here the value name is matched case-sensitively, unlike the key
                            // prefix. Only DWORD values come back as int. One key can yield
                            // several ports.
                            if (name.StartsWith("COM") && device.GetValue(name) is int)
                            {
                                result.Add(new DeviceConnectionParams((int)device.GetValue(name), DefaultBaudRate, address));
                            }
                        }
                    }
                }
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// True when the module answers the device-type command.
        /// </summary>
        public bool Test()
        {
            DeviceInfo info;
            // Kept in LastResult, which PipeLine reports as the operation's success.
            _LastResult = GetDeviceType(out info);
            return _LastResult;
        }
    }
}
