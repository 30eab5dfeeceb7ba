/*
 * Bundles what a connection needs into one value: a stop event, credentials, service names and
 * types, and a port. Because it is a struct, each copy gets its own Port but shares the same
 * ManualResetEvent, credential object and arrays, so setting the event through one copy is seen by
 * all copies.
 */
using System.Resources;
using Basic.IpDevices.Storage.ArchiveSource;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.IpDevices;
using Basic.Parsing.ContentLevel;
using Basic.Data;
using Basic;
using Basic.Diagnostics;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Program;
using Gardalor.IpDevices.Audio;
using Basic.Audio;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.DataChannel;
using Basic.Exceptions;
using System.Threading;
using System.Net;
using Basic.Net.Packets;

namespace Basic
{
    internal struct ConnectionContext
    {
        public ManualResetEvent StopEvent;

        public NetworkCredential NetworkCredentials;

        public string[] ServiceNames;

        public int Port;

        public string[] ServiceTypes;
        
    }
}
