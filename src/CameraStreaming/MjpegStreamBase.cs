/*
 * Reads MJPEG frames from an HTTP response stream until cancellation and forwards each frame that
 * starts with a JPEG start-of-image marker as a RawMJPEGFrame.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using System.Threading;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class MjpegStreamBase : HttpSubStreamBase
    {
        public MjpegStreamBase(ConnectionParameters connectionSettings, SubStreamParameters newSettings)
            : base(connectionSettings, newSettings)
        {
        }

        #region Прием кадров

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            var parser = new MjpegParser(ResponseStream);
            while (!cancellationToken.IsCancellationRequested)
            {
                var frameBuffer = parser.ReadFrame();
                // A null frame and an empty frame both throw SubStreamException with the same
                // message, which ends the loop.
                if (frameBuffer == null)
                {
                    throw new SubStreamException("Linksys_mjpeg_substream.Parser returned an empty array.");
                }
                else if (frameBuffer.Length == 0)
                {
                    throw new SubStreamException("Linksys_mjpeg_substream.Parser returned an empty array.");
                }

                ProcessFrame(frameBuffer);
            }
        }

        private void ProcessFrame(byte[] b)
        {
            if (b == null) return;
            if (b.Length == 0) return;

            // 0xFF 0xD8 is the JPEG start-of-image marker, and buffers that don't start with it
            // are dropped without error. A matching frame is set up by FrameDispatcher before its
            // data is attached, then passed to OnFrameReceived.
            if (b[0] == 0xFF && b[1] == 0xD8)
            {
                var f = new RawMJPEGFrame();
                FrameDispatcher.InitializeFrame(f);

                f.UndecodedRefData = BufferConverter.ToRefData(b);

                base.OnFrameReceived(f);
            }
        }

        #endregion
    }
}
