/*
 * Reads an MJPEG HTTP body from networkStream as a series of content-length framed messages. Each
 * message that begins with the bytes 255 and 216 becomes a stamped RawMJPEGFrame. A null or empty
 * message ends the loop with a SubStreamException.
 */
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils;
using Basic.Utils.Network;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public abstract class MjpegSubStreamBase : AudioFrameReceiverBase
    {
        public MjpegSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            CameraStreaming.ContentLengthStreamReader pageSeparator =
                new CameraStreaming.ContentLengthStreamReader(networkStream);
            while (true)
            {
                byte[] array = pageSeparator.ReadMessageBody();
                if (array == null || array.Length == 0)
                {
                    throw new SubStreamException(
                        "Aviosys_Mjpeg_SubStream. Парсер возвратил пустой массив.");
                }
                // Messages that do not begin with 255 and 216 are dropped without an error. This
                // lets the loop continue past the non-image parts of the body.
                if (array[0] == 255)
                {
                    if (array[1] == 216)
                    {
                        var rawMJPEGFrame = new RawMJPEGFrame();
                        StampFrame(rawMJPEGFrame);
                        rawMJPEGFrame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(array);
                        PushFrame(rawMJPEGFrame);
                    }
                }
            }
        }
    }
}
