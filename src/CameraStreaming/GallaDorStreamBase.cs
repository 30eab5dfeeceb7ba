/*
 * Runs a TCP substream that pulls H.264 video from a GallaDorClient. OpenStream creates and
 * connects the client, and ClearSources disconnects it. PlaybackLoop hands the client a callback
 * that splits each received buffer into NAL units for the assembler. PlaybackLoop relies on
 * OpenStream having set the client first.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.GallaDor.Models.GallaDor.Video;
using System;
using System.Threading;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class GallaDorStreamBase : TcpSubStreamBase
    {
        protected GallaDorClient gallaDorClient;

        public GallaDorStreamBase(
            ConnectionParameters connectionSettings,
            SubStreamParameters newSettings)
            : base(connectionSettings, newSettings)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            base.OpenStream(cancellationToken);

            gallaDorClient = new GallaDorClient(Credentials, Host, Port, DeviceSettings.IsNarrow, GallaDorStreamType.VideoOnly, DeviceSettings.IsIpv6Enabled);
            return gallaDorClient.Connect();
        }

        protected override void ClearSources()
        {
            try
            {
                // The field is cleared even when Disconnect throws, so a later call does not try
                // again on the failed client, and the exception is then rethrown.
                if (gallaDorClient != null)
                {
                    gallaDorClient.Disconnect();
                    gallaDorClient = null;
                }
            }
            catch (Exception)
            {
                gallaDorClient = null;
                throw;
            }
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            gallaDorClient.ReceiveData(OnVideoDataReceived, null, cancellationToken);
        }

        private void OnVideoDataReceived(byte[] d)
        {
            if (d == null) return;
            if (d.Length == 0) return;

            var avcHeader = new byte[] { 0x00, 0x00, 0x00, 0x01 };
            // Splits on the four-byte start code 00 00 00 01. Each unit except the last goes to
            // the assembler with false, and the last goes with true. A buffer holding three units
            // therefore makes calls flagged false, false, true, and an empty split adds nothing.
            var ls = NalUnitSplitter.Split(d, avcHeader);
            if (ls.Count > 0)
            {
                for (var i = 0; i < ls.Count - 1; i++)
                {
                    H264Assembler.AddNalUnit(ls[i], 0, ls[i].Length, false, VideoStreamId, ref VideoFrameIndex);
                }
                H264Assembler.AddNalUnit(ls[ls.Count - 1], 0, ls[ls.Count - 1].Length, true, VideoStreamId, ref VideoFrameIndex);
            }
        }
    }
}
