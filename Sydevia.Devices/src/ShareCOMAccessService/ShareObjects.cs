/*
 * Shared tables that map each port number to its device addresses and their Guids, and each Guid
 * to its port's PipeLine; callers guard both with _locker.
 */
using System;
using System.Collections.Generic;

namespace Sydevia.Devices.ShareCOMAccessService
{
    public class ShareObjects
    {
        public static object _locker = new object();
        public static Dictionary<Guid, PipeLine> PipeLines = new Dictionary<Guid,PipeLine>();
        public static Dictionary<int, Dictionary<int, Guid>> Ports = new Dictionary<int, Dictionary<int, Guid>>();
    }
}
