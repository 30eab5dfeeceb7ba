/*
 * Delegate signature for handlers that receive a CustomHeaderBase together with a ByteDataChunk
 * payload in a single call.
 */
using Basic.Parsing.TransportLevel.Custom;
using Basic.Data;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Program;
using Basic.Parsing.TransportLevel.Tcp;
using Basic.Parsing.ApplicationLevel;
using Gardalor.IpDevices.Audio;
using Basic.Audio;
using Gardalor.RealTimeFrameProviding;
using Basic.IpDevices.Bases;
using Basic.IpDevices.Trassir;
using Basic.IpDevices.Storage.ArchiveSource;

namespace Basic
{
    public delegate void CustomHeaderHandler(CustomHeaderBase header, ByteDataChunk payload);
}
