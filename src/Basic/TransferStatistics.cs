/*
 * Six unsigned 64-bit counters for received packets and bytes, lost packets, dropped bytes, and
 * decoded and skipped frames. As a struct it is copied on assignment, so a copy is a snapshot that
 * later updates to the original do not change.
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
using Basic.Parsing.ContentLevel.Mjpeg;
using Basic.Auxiliary;

namespace Basic
{
    public struct TransferStatistics
    {
        public ulong PacketsReceived;

        public ulong BytesReceived;

        public ulong PacketsLost;

        public ulong BytesDropped;

        public ulong FramesDecoded;

        public ulong FramesSkipped;
    }
}
