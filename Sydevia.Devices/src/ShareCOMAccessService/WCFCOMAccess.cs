/*
 * Implements the remote contract on top of the shared port tables. Each device gets a Guid, and
 * all devices on one port share one PipeLine, so calls to any of them run one at a time on that
 * port's worker thread. GetRegisteredDevices and Connect create a driver and a Guid for each new
 * port and address, add a new device to the PipeLine of a port already in use, and replace the
 * driver when the kind stored for an address differs. Every table change happens under
 * ShareObjects._locker. DoDeviceOperation waits on the PipeLine outside that lock, while
 * TestConnection waits inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
namespace Sydevia.Devices.ShareCOMAccessService
{
    /// <summary>
    /// One shared instance serves every client and allows concurrent calls, so the mutable state
    /// lives in ShareObjects behind its lock; exception details go back to clients inside faults.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode=ConcurrencyMode.Multiple,IncludeExceptionDetailInFaults=true,InstanceContextMode= InstanceContextMode.Single )]
    class WCFCOMAccess : ICOMAccess
    {
        /// <summary>
        /// Merges the ReleModule registry into the tables and returns one Guid for each registered
        /// parameter set, in registry order. It creates a driver and a Guid when the address is
        /// new, and replaces the driver when the address holds a driver of another kind.
        /// </summary>
        private Guid[] GetRegisteredReleModules()
        {
            List<Guid> result = new List<Guid>();

            // A null registry gives an empty array.
            Common.DeviceConnectionParams[] prms = ReleModuleLib.DrvReleModule.GetRegisteredDevices();
            
            if (prms != null)
            {
                foreach(Common.DeviceConnectionParams prm in prms)
                {
                    if (ShareObjects.Ports.ContainsKey(prm.PortNumber))
                    {
                        if (!ShareObjects.Ports[prm.PortNumber].ContainsKey(prm.DeviceAddress))
                        {
                            ReleModuleLib.DrvReleModule RM = new ReleModuleLib.DrvReleModule(prm);
                            Guid new_guid = Guid.NewGuid();
                            PipeLine _pipe;
                            // A port entry with no addresses gets a fresh PipeLine. Otherwise the
                            // new device joins the PipeLine of the port's first device, so all
                            // addresses on a port share one worker thread.
                            if (ShareObjects.Ports[prm.PortNumber].Count == 0)
                                _pipe = new PipeLine();
                            else
                                _pipe = ShareObjects.PipeLines[ShareObjects.Ports[prm.PortNumber].Values.First()];

                            _pipe.Add(new_guid, DType.RELEMODULE, RM);

                            // Every device Guid becomes its own key in PipeLines, even when
                            // several keys point to the same PipeLine.
                            ShareObjects.PipeLines.Add(new_guid, _pipe);
                            ShareObjects.Ports[prm.PortNumber].Add(prm.DeviceAddress, new_guid);
                            result.Add(new_guid);

                        }
                        else
                        {
                            PipeLine _pipe = ShareObjects.PipeLines[ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress]];
                            // The address is already known, so its Guid is kept. Only a driver of
                            // another kind is replaced, so clients that hold the Guid now reach
                            // the new ReleModule driver.
                            if( _pipe.GetDType(ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress])!=DType.RELEMODULE)
                            {
                                ReleModuleLib.DrvReleModule RM = new ReleModuleLib.DrvReleModule( prm);
                                _pipe.Add(ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress], DType.RELEMODULE, RM);
                            }
                            result.Add(ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress]);
                        }
                    }
                    else
                    {
                        // First device on this port: a new PipeLine and a new address table are
                        // created together.
                        ReleModuleLib.DrvReleModule RM = new ReleModuleLib.DrvReleModule(prm);
                        Guid new_guid = Guid.NewGuid();
                        PipeLine _pipe = new PipeLine();
                        _pipe.Add(new_guid, DType.RELEMODULE, RM);
                        ShareObjects.PipeLines.Add(new_guid, _pipe);
                        ShareObjects.Ports.Add(prm.PortNumber, new Dictionary<int, Guid>());
                        ShareObjects.Ports[prm.PortNumber].Add(prm.DeviceAddress, new_guid);
                        result.Add(new_guid);
                    }
                }
            }
            return result.ToArray();
        }


        /// <summary>
        /// Same steps as the ReleModule merge, but with CrossBoard drivers; a port can hold devices
        /// of both kinds, all on one PipeLine.
        /// </summary>
        private Guid[] GetRegisteredCrossBoards()
        {
            List<Guid> result = new List<Guid>();

            Common.DeviceConnectionParams[] prms = CrossBoardLib.DrvCrossBoard.GetRegisteredDevices();
            if (prms != null)
            {
                foreach (Common.DeviceConnectionParams prm in prms)
                {
                    if (ShareObjects.Ports.ContainsKey(prm.PortNumber))
                    {
                        if (!ShareObjects.Ports[prm.PortNumber].ContainsKey(prm.DeviceAddress))
                        {
                            CrossBoardLib.DrvCrossBoard CB = new CrossBoardLib.DrvCrossBoard(prm);
                            Guid new_guid = Guid.NewGuid();
                            PipeLine _pipe;
                            if (ShareObjects.Ports[prm.PortNumber].Count == 0)
                                _pipe = new PipeLine();
                            else
                                _pipe = ShareObjects.PipeLines[ShareObjects.Ports[prm.PortNumber].Values.First()];
                                
                            _pipe.Add(new_guid, DType.CROSSBOARD, CB);

                            ShareObjects.PipeLines.Add(new_guid, _pipe);
                            ShareObjects.Ports[prm.PortNumber].Add(prm.DeviceAddress, new_guid);
                            result.Add(new_guid);

                        }
                        else
                        {
                            PipeLine _pipe = ShareObjects.PipeLines[ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress]];
                            if (_pipe.GetDType(ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress]) != DType.CROSSBOARD)
                            {
                                CrossBoardLib.DrvCrossBoard CB = new CrossBoardLib.DrvCrossBoard(prm);
                                _pipe.Add(ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress], DType.CROSSBOARD, CB);
                            }
                            result.Add(ShareObjects.Ports[prm.PortNumber][prm.DeviceAddress]);
                        }
                    }
                    else
                    {
                        CrossBoardLib.DrvCrossBoard CB = new CrossBoardLib.DrvCrossBoard(prm);
                        Guid new_guid = Guid.NewGuid();
                        PipeLine _pipe = new PipeLine();
                        _pipe.Add(new_guid, DType.CROSSBOARD, CB);
                        ShareObjects.PipeLines.Add(new_guid, _pipe);
                        ShareObjects.Ports.Add(prm.PortNumber, new Dictionary<int, Guid>());
                        ShareObjects.Ports[prm.PortNumber].Add(prm.DeviceAddress, new_guid);
                        result.Add(new_guid);
                    }
                }
            }
            return result.ToArray();
        }


        /// <summary>
        /// Runs the whole registry merge under the shared lock, so concurrent calls cannot both add
        /// the same port or address. NONE, or any value other than the two kinds, throws
        /// NotSupportedException, which reaches the client as a fault.
        /// </summary>
        public Guid[] GetRegisteredDevices( DType type)
        {
            
            Guid[] retValue;
            lock (ShareObjects._locker)
            {
                switch (type)
                {
                    case DType.CROSSBOARD :
                    {
                        retValue = this.GetRegisteredCrossBoards();
                        break;
                    }
                    case DType.RELEMODULE:
                    {
                        retValue = this.GetRegisteredReleModules();
                        break;
                    }
                    default:
                        throw new NotSupportedException();
                }
            }
            
            return retValue;
        }

        /// <summary>
        /// Builds a new driver of the given kind without registering it anywhere; NONE throws
        /// NotSupportedException.
        /// </summary>
        object GetDevice(DType type, Common.DeviceConnectionParams parms)
        {
            switch (type)
            {
                case DType.CROSSBOARD :
                    {
                        return new Sydevia.Devices.CrossBoardLib.DrvCrossBoard(parms);
                        
                    }
                case DType.RELEMODULE:
                    {
                        return new Sydevia.Devices.ReleModuleLib.DrvReleModule(parms);
                        
                    }

                default :
                    throw new NotSupportedException();
            }
            
        }

        /// <summary>
        /// Returns the Guid for the port and address. It creates or reuses entries the same way the
        /// registry merge does, but with the requested kind instead of a fixed one. Connecting the
        /// same address twice with the same kind returns the same Guid and keeps the existing
        /// driver.
        /// </summary>
        public Guid Connect(DType type, Common.DeviceConnectionParams parms, bool isSaveSettings)
        {
            lock (ShareObjects._locker)
            {
                // Saving settings uses a separate driver built from the same parameters; that
                // driver is not stored and plays no part in the table update below.
                if (isSaveSettings)
                    ((Common.IDeviceSettings)GetDevice(type, parms)).SaveCurrentSettings();
                if (!ShareObjects.Ports.ContainsKey(parms.PortNumber))
                {
                    object dev = GetDevice(type,parms);

                    Guid new_guid = Guid.NewGuid();

                    PipeLine _pipe = new PipeLine();
                    _pipe.Add(new_guid, type, dev);
                    
                    ShareObjects.PipeLines.Add(new_guid, _pipe);
                    ShareObjects.Ports.Add(parms.PortNumber, new Dictionary<int, Guid>());
                    ShareObjects.Ports[parms.PortNumber].Add(parms.DeviceAddress, new_guid);

                    return new_guid;
                }
                else
                {
                    if (!ShareObjects.Ports[parms.PortNumber].ContainsKey(parms.DeviceAddress))
                    {
                        object dev = GetDevice(type, parms);
                        Guid new_guid = Guid.NewGuid();
                        
                        PipeLine _pipe;
                        
                        if (ShareObjects.Ports[parms.PortNumber].Count == 0)
                            _pipe = new PipeLine();
                        else
                            _pipe = ShareObjects.PipeLines[ShareObjects.Ports[parms.PortNumber].Values.First()];

                        _pipe.Add(new_guid, type, dev);

                        ShareObjects.PipeLines.Add(new_guid, _pipe);
                        ShareObjects.Ports[parms.PortNumber].Add(parms.DeviceAddress, new_guid);
                        return new_guid;
                    }
                    else
                    {
                        PipeLine _pipe = ShareObjects.PipeLines[ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress]];
                        // Example: an address first connected as CROSSBOARD and then as RELEMODULE
                        // keeps its Guid, and later operations on that Guid go to the RELEMODULE
                        // driver.
                        if (_pipe.GetDType(ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress]) != type)
                        {
                            object dev = GetDevice(type, parms);
                            _pipe.Add(ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress], type, dev);
                            
                        }

                        return ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress];
                    }
                }

                
            }
            
        }

        /// <summary>
        /// Tests a connection without registering anything. When the port is already in use, the
        /// test runs through that port's PipeLine so it does not overlap with other traffic on the
        /// port; otherwise a driver is built and tested directly on the calling thread. The shared
        /// lock is held throughout, including the wait of up to 30 seconds for the PipeLine.
        /// </summary>
        public bool TestConnection(DType type, Common.DeviceConnectionParams parms)
        {
            lock (ShareObjects._locker)
            {
                if (ShareObjects.Ports.ContainsKey(parms.PortNumber))
                {
                    PipeLine _pipe = null;
                    if (ShareObjects.Ports[parms.PortNumber].ContainsKey(parms.DeviceAddress))
                    {
                        _pipe = ShareObjects.PipeLines[ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress]];
                        
                        OperationResult res = null;
                        // An address registered with another kind is not tested and reports false.
                        if (_pipe.GetDType(ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress]) == type)
                        {
                            res = _pipe.DoOperation(ShareObjects.Ports[parms.PortNumber][parms.DeviceAddress], "Test", null);
                        }
                        // A timeout, a missing return value and a driver error all map to false;
                        // the cast assumes that Test returns a bool.
                        return (res != null && res.Ret_Value != null) ? (bool)res.Ret_Value : false;
                    }
                    else
                    {
                        
                        // Unknown address on a known port: a temporary driver is queued directly
                        // on the port's PipeLine with no Guid, so it is never stored.
                        object dev = this.GetDevice(type, parms);
                        Guid some_guid = ShareObjects.Ports[parms.PortNumber].Values.First();
                        _pipe = ShareObjects.PipeLines[some_guid];
                        PipeLine.Driver d_driver = new PipeLine.Driver();
                        d_driver.Drv = dev;
                        d_driver.type = type;
                        OperationResult res = _pipe.DoOperation(d_driver, "Test", null);
                        return (res != null && res.Ret_Value != null) ? (bool)res.Ret_Value : false;
                    }

                    
                }
                else
                {
                    switch (type)
                    {
                        case DType.CROSSBOARD :
                            {
                                CrossBoardLib.DrvCrossBoard CB = new CrossBoardLib.DrvCrossBoard(parms);
                                return CB.Test();
                                
                            }
                        case DType.RELEMODULE:
                            {
                                ReleModuleLib.DrvReleModule RM = new ReleModuleLib.DrvReleModule(parms);
                                return RM.Test();
                            }
                        default :
                            // NONE reports false here, while on the unknown-address path above
                            // GetDevice throws for it.
                            return false;

                    }
                }
            }
           
        }

        /// <summary>
        /// A null array gives null, which PipeLine passes to the reflected call as no arguments.
        /// Each element is read back through ParamsBinder, so one refused type fails the whole call
        /// with a SerializationException before anything is queued.
        /// </summary>
        object[] DeserializeParams(SerializedObject[] _params)
        {
            if (_params == null)
                return null;
            object[] res = new object[_params.Length];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = _params[i].Data;
            }
            return res;

        }



        /// <summary>
        /// An unknown Guid throws KeyNotFoundException from the dictionary lookup. A null result,
        /// from a timeout or a stopped PipeLine, becomes an exception, so the client gets a fault
        /// instead of null.
        /// </summary>
        public OperationResult DoDeviceOperation(Guid device, string op, SerializedObject[] _params)
        {
            PipeLine _pipe;
            lock (ShareObjects._locker)
            {
                _pipe = ShareObjects.PipeLines[device];
            }
            OperationResult res = _pipe.DoOperation(device, op, DeserializeParams(_params));
            if (res == null)
                throw new Exception("Операция не вернула результат");
            return res;
        }
    }
}
