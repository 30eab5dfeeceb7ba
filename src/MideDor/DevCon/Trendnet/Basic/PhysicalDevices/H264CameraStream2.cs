/*
 * Streams H.264 video from a Trendnet camera over HTTP. OpenStream resets the frame assembler and
 * builds the ACVS-H264 URL. PlaybackLoop wraps the provider stream in a packet reader that calls
 * OnPacketReceived for each packet. Each packet is cut at the H.264 start bytes and its pieces go
 * to the assembler as NAL units. The assembler's FrameReceived callback, OnH264Frame, then
 * publishes and pushes each finished frame.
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
    class H264CameraStream2 : HttpStreamProviderBase2
    {
        protected DLinkPacketStreamReader FrameReader;
        protected H264FrameAssembler Decoder = new H264FrameAssembler();

        public H264CameraStream2(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            // The assembler field is created before this constructor body runs, so the handler can
            // be attached here once for the object's whole life.
            Decoder.FrameReceived = new H264FrameAssembler.FrameReceivedHandler(OnH264Frame);
        }

        protected override Boolean OpenStream(System.Threading.CancellationToken token)
        {
            // Reset runs on every open, before the new connection supplies any data.
            Decoder.Reset();

            host = NetworkAddressHelper.GetAddressPart(base.conParams.Address,
                AddressPart.Host, conParams.Address);
            port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port,
                "80"));

            // Main selects profile 1 and every other stream type selects profile 2; for example,
            // an Extra stream gets the path ending in profileid=2.
            Path2 = String.Format("/video/ACVS-H264.cgi?profileid={0}", subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2);
            ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);

            return base.OpenStream(token);
        }

        protected override void PlaybackLoop(System.Threading.CancellationToken token)
        {
            // A new reader is created on each run of the loop and is bound to the ProviderStream
            // that is current at that moment.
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

            // A single packet can carry several NAL units, so it is split at the start bytes and
            // each piece is handed over in its order.
            List<Byte[]> frameBytes = FrameAssembler4.SplitOnDelimiter(data, FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264));
            foreach (Byte[] chunk in frameBytes)
            {
                Decoder.ProcessNalUnit(chunk, 0, chunk.Length, false, StreamId, ref startTicks);
            }
            // The flush runs once per non-empty packet, after all of its pieces, so the assembler
            // is flushed at every packet boundary.
            Decoder.FlushFrame(StreamId, ref startTicks);
        }

        protected void OnH264Frame(RawH264Frame frame)
        {
            // The same frame object is published as raw first and only then pushed into the base
            // provider's frame flow.
            PublishRawFrame(frame);

            base.PushFrame(frame);
        }

        protected String GetPrimaryPath()
        {
            return null;
        }

        protected String GetSecondaryPath()
        {
            return null;
        }
    }
}
