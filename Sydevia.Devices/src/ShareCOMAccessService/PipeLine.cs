/*
 * Runs all driver calls for one serial port, one at a time, on a single worker thread. A caller
 * enqueues a command that names a method or property of a registered driver and then blocks on an
 * event. The worker dequeues the command, invokes the member by reflection, collects the driver's
 * status, error and traffic text into an OperationResult, files the result under the command's
 * Guid and signals the caller. The driver table, the queue and the result table share one lock,
 * and several device Guids can map to the same PipeLine when their devices share a port.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sydevia.Devices.Common;
using System.Reflection;
namespace Sydevia.Devices.ShareCOMAccessService
{
    public class PipeLine
    {
        /// <summary>
        /// The worker loop reads this flag; clearing it ends the loop after the current pass.
        /// </summary>
        bool isWork;
        /// <summary>
        /// Pairs a driver object with its kind, so that callers can check the kind behind a Guid
        /// before reusing it.
        /// </summary>
        public class Driver
        {
            public object Drv;
            public DType type;
        }
        Dictionary<Guid, Driver> drivers = new Dictionary<Guid, Driver>();

        /// <summary>
        /// Replaces the driver for an existing Guid instead of throwing, which is how a driver of
        /// another kind is swapped in at the same address.
        /// </summary>
        public void Add(Guid guid, DType type, object drv)
        {
            lock (_locker)
            {
                Driver _driver = new Driver();
                _driver.Drv = drv;
                _driver.type = type;
                if (drivers.ContainsKey(guid))
                {
                    drivers[guid] = _driver;
                }
                else
                    drivers.Add(guid, _driver);
            }
        }

        Queue<QueryCommand> q_queries = new Queue<QueryCommand>();
        Dictionary<Guid, OperationResult> results = new Dictionary<Guid, OperationResult>();
        object _locker = new object();

        /// <summary>
        /// The worker starts during construction, so each new PipeLine owns a running thread from
        /// then on.
        /// </summary>
        public PipeLine()
        {
            _thread = new Thread(new ThreadStart(this.Thread_Proc));
            Start();
        }


        /// <summary>
        /// A Thread cannot be started twice, and the constructor already calls this method, so
        /// calling it again throws.
        /// </summary>
        public void Start()
        {
            this.isWork = true;
            _thread.Start();
        }

        /// <summary>
        /// Only clears the flag. Commands still queued are never answered, so their callers get
        /// null after the 30-second wait.
        /// </summary>
        public void Stop()
        {
            this.isWork = false;
        }


 

        Thread _thread;
        private struct QueryCommand
        {
            public Driver driver;
            public string command;
            public Object[] _params;
            public AutoResetEvent _event;
            public Guid QGuid;
        }

        /// <summary>
        /// Blocks the caller for up to 30 seconds. It returns null when drv is null or the worker
        /// does not answer in time. Otherwise it returns the result the worker stored under the
        /// query's Guid and removes that entry from the table.
        /// </summary>
        public OperationResult DoOperation(Driver drv, string op, Object[] _params)
        {
            OperationResult result = null;
            
                QueryCommand _query = new QueryCommand();
                if (drv != null)
                {
                    _query.driver = drv;
                    _query.QGuid = Guid.NewGuid();
                    _query._params = _params;
                    _query.command = op;
                    // The event starts unset, and the worker sets it only after storing the
                    // result, so once WaitOne succeeds the lookup below finds the entry.
                    _query._event = new AutoResetEvent(false);


                    lock (_locker)
                    {
                        q_queries.Enqueue(_query);
                    }

                    if (_query._event.WaitOne(30000))
                    {
                        lock (_locker)
                        {
                            results.TryGetValue(_query.QGuid, out result);
                            results.Remove(_query.QGuid);
                        }
                        _query._event.Close();
                    }
                }
            
            return result;
        }

        /// <summary>
        /// Looks up the Guid under the lock. An unknown Guid gives a null driver, and so a null
        /// result with nothing enqueued.
        /// </summary>
        public OperationResult DoOperation(Guid guid, string op, Object[] _params)
        {
            
            Driver drv = null;
            lock (_locker)
            {
                drivers.TryGetValue(guid, out drv);
            }
            
            return this.DoOperation(drv, op, _params);
        }

        void Thread_Proc()
        {
            // Polls every 2 ms instead of waiting on a signal, and runs the commands strictly one
            // at a time in the order they were enqueued.
            while (this.isWork)
            {
                
                // Count is read outside the lock, but only this thread dequeues, so a nonzero
                // count still means an item is there when Dequeue runs.
                if (q_queries.Count > 0)
                {
                    
                    QueryCommand qComm;
                    lock (_locker)
                    {
                        qComm = q_queries.Dequeue();
                    }

                    OperationResult result = new OperationResult();
                    try
                    {
                        bool isFunctionResult = false;
                        Object retVal = null;
                        // First tries a public method with the command's name. If that method
                        // throws, its inner exception is rethrown to the outer catch. Any other
                        // failure, such as no such method (a null MethodInfo) or ambiguous
                        // overloads, falls through to the property lookup.
                        try
                        {
                            MethodInfo mi = qComm.driver.Drv.GetType().GetMethod(qComm.command);
                            retVal = mi.Invoke(qComm.driver.Drv, qComm._params);
                            isFunctionResult = true;
                        }
                        catch (TargetInvocationException e)
                        {
                            throw e.InnerException;
                        }
                        catch (Exception)
                        {

                        }
                        if (!isFunctionResult)
                        {
                            // For a property, _params are treated as index arguments. If no
                            // property has that name either, pi is null, and the resulting
                            // exception reaches the outer catch and becomes the DriverException.
                            PropertyInfo pi = qComm.driver.Drv.GetType().GetProperty(qComm.command);
                            retVal = pi.GetValue(qComm.driver.Drv, qComm._params);

                        }

                        // The driver must implement IErrorController, ITimeController and IDevice.
                        // If one is missing, the cast throws, the exception becomes the
                        // DriverException and the return value is not stored.
                        IErrorController err = (IErrorController)qComm.driver.Drv;
                        ITimeController tm = (ITimeController)qComm.driver.Drv;
                        IDevice dev = (IDevice)qComm.driver.Drv;
                        
                        result.isSuccess = dev.LastResult;
                        result.Received = tm.ReceivedBytesStr;
                        result.Sent = tm.SentBytesStr;
                        // A null driver exception is ignored by the setter, so this result's
                        // exception stays unset.
                        result.DriverException = err.DriverException;
                        result.ErrorCode = err.DeviceErrorCode;
                        result.ErrorDescription = err.DeviceErrorCodeDescription;
                        result.Ret_Value = retVal;
                        
                    }
                    catch (Exception e)
                    {
                        result.DriverException = e;
                    }
                    
                    lock (_locker)
                    {
                        // The entry is added before the event is set, so the caller finds it as
                        // soon as it wakes.
                        results.Add(qComm.QGuid, result);
                    }
                    qComm._event.Set();
                }
                Thread.Sleep(2);
            }
            
        }

        /// <summary>
        /// Returns NONE for an unknown Guid; callers compare the result with the kind they want to
        /// decide whether to replace the driver.
        /// </summary>
        public DType GetDType(Guid guid)
        {
            Driver drv;
            lock (_locker)
            {
                drivers.TryGetValue(guid, out drv);
            }
            if (drv != null)
                return drv.type;
            else
                return DType.NONE;
        } 
    }
}
