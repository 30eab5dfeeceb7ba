/*
 * Frame reader contract in which ReadFrame returns a ReadFrameStatus and hands the frame out
 * through an out parameter, while Seek moves the position by time. Because readers are
 * IDisposable, they must be disposed when done.
 */
using System;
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

namespace Basic
{
    public interface IFrameReader : IDisposable
    {
        ReadFrameStatus ReadFrame(out FrameData frame);
        void Seek(TimeSpan position);
    }
}
