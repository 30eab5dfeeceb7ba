/*
 * Reads an MPEG-4 HTTP body as content-length framed messages and splits each message at the
 * MPEG-4 frame start bytes. Every piece goes to an Mpeg4Sink, which assembles frames and reports
 * them through FrameReceived to OnMpeg4Frame for stamping and pushing. A null or empty message
 * ends the loop with a SubStreamException.
 */
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils;
using Basic.Utils.Network;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public abstract class Mpeg4SubStreamBase : AudioFrameReceiverBase
    {
        protected Mpeg4Sink mpeg4Sink;

        public Mpeg4SubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            // A new sink is built and reset at the start of each playback loop, so no partial data
            // survives a restart. The handler is attached before any data is pushed.
            mpeg4Sink = new Mpeg4Sink();
            mpeg4Sink.FrameReceived =
                new Mpeg4FrameAssembler.FrameReceivedHandler(OnMpeg4Frame);
            mpeg4Sink.Reset();
            CameraStreaming.ContentLengthStreamReader chunkByHeader = new CameraStreaming.ContentLengthStreamReader(networkStream);
            while (true)
            {
                byte[] array = chunkByHeader.ReadMessageBody();
                if (array == null || array.Length == 0)
                {
                    throw new SubStreamException(
                        "Aviosys9070_Mpeg4_SubStream. Парсер возвратил пустой массив.");
                }
                ProcessChunk(array);
            }
        }

        private void ProcessChunk(byte[] b)
        {
            if (b == null || b.Length == 0)
            {
                return;
            }
            // SplitAtStartMarkers drops bytes before the first start code. It keeps everything
            // from a marker that is followed by 182 as one piece.
            var list = JpegFrameSplitter.SplitAtStartMarkers(b,
                FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.MPEG4));
            foreach (var bb in list)
            {
                // startTicks is passed by ref, so the sink can update the timing base that the
                // provider holds.
                mpeg4Sink.PushData(bb, 0, bb.Length, 
                    StreamId, ref startTicks);
            }
        }

        protected void OnMpeg4Frame(RawMPEG4Frame b)
        {
            StampFrame(b);
            PushFrame(b);
        }
    }
}
