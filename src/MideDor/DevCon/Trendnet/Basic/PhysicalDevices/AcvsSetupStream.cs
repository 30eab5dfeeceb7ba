/*
 * Extends the ACVS MPEG-4 stream by feeding the frame parser two fixed byte sequences at the start
 * of every playback loop, before any camera data.
 */
using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Trendnet.Basic.PhysicalDevices
{
    public class AcvsSetupStream : AcvsCameraStream
    {
        public AcvsSetupStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            Byte[] endUserDataBytes = new byte[] { 0x00, 0x00, 0x01, 0xb0, 0x01 };
            FrameParser.HandleFrameData(endUserDataBytes, 0, endUserDataBytes.Length, StreamId, ref startTicks);

            Byte[] endVopBytes = new byte[] { 0x00, 0x00, 0x01, 0xb5, 0x89, 0x13 };
            FrameParser.HandleFrameData(endVopBytes, 0, endVopBytes.Length, StreamId, ref startTicks);

            // The injected bytes must reach the parser before base.PlaybackLoop starts handing it
            // the camera's packets, so this call has to stay last.
            base.PlaybackLoop(token);
        }
    }
}
