/*
 * Shared base for Trendnet MPEG-4 HTTP streams. Subclasses set Path2 and ContentBase and then call
 * OpenStream here, which resets the parser before the HTTP base opens the stream. PlaybackLoop
 * hands ProviderStream to a packet reader. Each packet is split at the MPEG-4 start bytes and the
 * non-empty pieces go to the parser. The parser's FrameReceived callback, OnMpeg4Frame, publishes
 * and pushes each frame.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.PHY;
using Gardalor.Frames.Video;

using Basic.Device.CameraService;
using Basic.Utils.Network;
using Basic.Utils.Extensions;
using MideDor.DevCon.Trendnet.Basic.VideoStream;

namespace MideDor.DevCon.Trendnet.Basic.PhysicalDevices
{
    public abstract class Mpeg4StreamBase : HttpStreamProviderBase2
    {
        protected DLinkPacketStreamReader FrameReader;
        /// <summary>
        /// One parser instance lives for the whole life of the object and is reused across
        /// reconnects; OpenStream resets it each time.
        /// </summary>
        protected Mpeg4FrameParser5 FrameParser = new Mpeg4FrameParser5();

        public Mpeg4StreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            FrameParser.FrameReceived = new Mpeg4FrameParser5.FrameHandler(OnMpeg4Frame);
        }

        protected override Boolean OpenStream(System.Threading.CancellationToken token)
        {
            FrameParser.Reset();
            return base.OpenStream(token);
        }

        protected override void PlaybackLoop(System.Threading.CancellationToken token)
        {
            FrameReader = new DLinkPacketStreamReader(base.ProviderStream, OnPacketReceived);
            FrameReader.ProcessStream(token);
        }

        // Note: packets in Trendnet may be split.
        private void OnPacketReceived(Byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            // A packet can hold several frame parts, so it is cut at the MPEG-4 start bytes and
            // the parts are handed over in order.
            List<Byte[]> frameBytes = FrameAssembler4.SplitOnDelimiter(data, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.MPEG4));
            foreach (Byte[] chunk in frameBytes)
            {
                // Only non-empty pieces reach the parser. No flush follows the packet here; frame
                // output is left entirely to the parser's callback.
                if (chunk != null && chunk.Length > 0)
                {
                    FrameParser.HandleFrameData(chunk, 0, chunk.Length, StreamId, ref startTicks);
                }
            }
        }

        protected void OnMpeg4Frame(RawMPEG4Frame frame)
        {
            PublishRawFrame(frame);

            base.PushFrame(frame);
        }
    }
}
