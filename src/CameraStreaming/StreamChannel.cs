/*
 * Holds one interleaved channel's id, payload type, optional prefix and callbacks, plus the last
 * sequence number and marker flag. InterleavedRtpReader updates these after every delivered packet
 * and reads them to detect gaps.
 */
using System;
using DevCon.Common;

namespace CameraStreaming
{
    public class StreamChannel
    {
        public ushort lastSequence = 0;
        /// <summary>
        /// Starting true makes the reader accept a channel's first packet whatever its sequence
        /// number.
        /// </summary>
        public bool lastMarker = true;
        public byte channelId;
        public byte rtcpChannelId;
        public int payloadType;
        /// <summary>
        /// Copied ahead of payloads; prependPrefix set true limits this to packets that follow a
        /// marker.
        /// </summary>
        public byte[] prefixData;
        public bool prependPrefix;

        public Action<byte[], bool> frameCallback;
        public Action<byte[]> endCallback;

        // The names 006's Caldabex interleaved reader (gardalor.cs's InterleavedRtpReceiver) gives these fields.
        public byte PayloadType { get { return channelId; } set { channelId = value; } }
        /// <summary>
        /// Each alias reads and writes the field it wraps, so setting PayloadType changes channelId
        /// and Timestamp changes payloadType, both of which the reader matches on.
        /// </summary>
        public int Timestamp { get { return payloadType; } set { payloadType = value; } }
        public ushort SequenceNumber { get { return lastSequence; } set { lastSequence = value; } }
        public bool IsEnabled { get { return lastMarker; } set { lastMarker = value; } }
        public byte[] Data { get { return prefixData; } set { prefixData = value; } }
        public bool IsKeyFrame { get { return prependPrefix; } set { prependPrefix = value; } }
        public Action<byte[], bool> OnData { get { return frameCallback; } set { frameCallback = value; } }
        public Action<byte[]> OnMetadata { get { return endCallback; } set { endCallback = value; } }

        public StreamChannel(
            byte channelId, byte rtcpChannelId, int payloadType, byte[] prefixData, bool prependPrefix, Action<byte[], bool> frameCallback, Action<byte[]> endCallback)
        {
            this.channelId = channelId;
            this.rtcpChannelId = rtcpChannelId;
            this.payloadType = payloadType;
            this.prefixData = prefixData;
            this.prependPrefix = prependPrefix;

            this.frameCallback = frameCallback;
            this.endCallback = endCallback;
        }
    }
}
