/*
 * Abstract frame provider that reads an RTSP camera stream over one TCP connection and turns its
 * payloads into video data and sound frames. OpenStream picks the tracks from the device settings
 * and connects once. It logs any exception and reports it as false. PlaybackLoop passes four
 * callbacks to tcpConnection, so it depends on OpenStream having assigned it. Sound packets are
 * decoded according to the audio track's format record; ClearSources disconnects and drops the
 * connection.
 */
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Deprecated;
using Basic.Properties;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

namespace CameraStreaming
{
    public abstract class RtspOverTcpStreamProvider : FrameProviderBase2
    {

        /// <summary>
        /// Handed to the connection constructor and not read anywhere else in this class.
        /// </summary>
        protected bool useSecureRequest;

        protected RtspConnection tcpConnection;

        protected bool enableAudioPayload = true;

        protected bool enableVideoPayload = true;

        protected bool enableMetadataPayload = true;

        protected bool enableKeepAlive = true;

        /// <summary>
        /// The mu-law and A-law branches share this buffer, so their bytes collect in one instance.
        /// </summary>
        protected FixedBlockBuffer g711Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public RtspOverTcpStreamProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
        }


        protected override Boolean OpenStream(CancellationToken cancellationToken)
        {
            // Audio follows IsSoundOn and metadata follows IsCamMDEnabled, giving video only,
            // video and audio, video and metadata, or all three.
            RtspStreamType requestedStreamType = RtspStreamType.None;
            if (DeviceSettings.IsSoundOn)
            {
                requestedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                requestedStreamType = RtspStreamType.VideoOnly;
            }
            if (DeviceSettings.IsCamMDEnabled)
            {
                if (requestedStreamType == RtspStreamType.VideoAndAudio)
                {
                    requestedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
                }
                else
                {
                    requestedStreamType = RtspStreamType.VideoAndMetadata;
                }
            }

            // Base setup runs first, outside the try, so an exception there is not caught below.
            base.OpenStream(cancellationToken);
            try
            {
                tcpConnection = new RtspOverTcpConnection(DeviceSettings.Login, DeviceSettings.Password, requestedStreamType, cameraHost, cameraPort, streamPath, DeviceSettings.IsNarrow, enableVideoPayload, useSecureRequest, enableAudioPayload, enableKeepAlive, enableMetadataPayload, DeviceSettings.IsIpv6Enabled);
                // Unlike the HTTP provider, there is no fallback transport: a false result or a
                // caught exception ends the attempt.
                return tcpConnection.Connect();
            }
            catch (Exception exc)
            {
                // The full exception text is logged before failure is reported as false.
                StreamHelpers.Logger.Write(string.Format("Unsuccessful establishment of a camera with a camera. \n{0}", exc.ToString()));
                return false;
            }
        }


        protected override void ClearSources()
        {
            try
            {
                if (tcpConnection != null)
                {
                    tcpConnection.Disconnect();
                    tcpConnection = null;
                }
            }
            catch (Exception)
            {
                // If Disconnect throws, the exception propagates and tcpConnection keeps its
                // value.
                throw;
            }
        }


        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // The connection delivers each payload kind to its own callback and receives the token
            // so it can stop.
            tcpConnection.ReceiveFrames(new Action<byte[], bool>(OnVideoFrame), new Action<byte[], bool>(OnSoundFrame), new Action<byte[], bool>(OnMetadataFrame), new Action<byte[]>(OnEventFrame), cancellationToken);
        }


        protected virtual void OnVideoFrame(byte[] data, bool frameEnd)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // The data is split as JPEG frame format and the pieces are pushed in order.
            List<byte[]> list = VideoFrameSplitter.Split(data, StreamHelpers.VideoFormatHelper.ToFrameFormat(VideoStreamFormats.JPEG));

            // Only the final piece carries frameEnd, so two pieces are pushed as false, then
            // frameEnd.
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count - 1; i++)
                {
                    FrameSink.PushVideoData(list[i], 0, list[i].Length, false, frameContext, ref frameState);
                }
                FrameSink.PushVideoData(list[list.Count - 1], 0, list[list.Count - 1].Length, frameEnd, frameContext, ref frameState);
            }
        }


        protected virtual void OnSoundFrame(byte[] data, bool frameEnd)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // The format record holds a 4-byte name length in the machine's byte order, then the
            // UTF-8 encoding name, then parameter text.
            byte[] formatData = tcpConnection.GetAudioTrack().FormatData;
            if (formatData == null || formatData.Length < 4)
            {
                return;
            }
            int nameLength = BitConverter.ToInt32(formatData, 0);
            // This keeps the name inside the array: a 12-byte record allows names of 0 to 8 bytes.
            if (nameLength < 0 || nameLength > formatData.Length - 4)
            {
                return;
            }
            string encodingName = Encoding.UTF8.GetString(formatData, 4, nameLength).Trim();
            RawSoundFrame rawSoundFrame = null;
            if (string.Compare(encodingName, EncodingFormats.AAC.ToString(), ignoreCase: true) == 0)
            {
                // Parameters start right after the name; a 4-byte name in a 30-byte record leaves
                // 22 bytes from offset 8.
                string text = Encoding.ASCII.GetString(formatData, 4 + nameLength, formatData.Length - 4 - nameLength);
                // Four keys are required and any parse failure drops the packet. config is parsed
                // as hex, so 11 becomes 17.
                if (!int.TryParse(TextParser.ExtractBetweenChars(text, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier, NumberFormatInfo.CurrentInfo, out int config)
                    || !int.TryParse(TextParser.ExtractBetweenChars(text, "SizeLength", new char[] { '=' }, new char[] { ';' }), out int sizeLength)
                    || !int.TryParse(TextParser.ExtractBetweenChars(text, "IndexLength", new char[] { '=' }, new char[] { ';' }), out int indexLength)
                    || !int.TryParse(TextParser.ExtractBetweenChars(text, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }), out int indexDeltaLength))
                {
                    return;
                }
                int bitrate = 0;
                // A missing or unparsable bitrate leaves 0.
                int.TryParse(TextParser.ExtractBetweenChars(text, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
                rawSoundFrame = new RawRTPAACFrame(BufferConverter.ToFrameBuffer(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
            }
            else if (string.Compare(encodingName, EncodingFormats.PCM_u_.ToString(), ignoreCase: true) == 0)
            {
                // When Push returns null, this packet produces no frame.
                byte[] muLawData = g711Decoder.Push(data);
                if (muLawData == null)
                {
                    return;
                }
                rawSoundFrame = new RawG711UFrame(BufferConverter.ToFrameBuffer(muLawData));
            }
            else if (string.Compare(encodingName, EncodingFormats.PCM_A_.ToString(), ignoreCase: true) == 0)
            {
                byte[] aLawData = g711Decoder.Push(data);
                if (aLawData == null)
                {
                    return;
                }
                rawSoundFrame = new RawG711AFrame(BufferConverter.ToFrameBuffer(aLawData));
            }
            else if (string.Compare(encodingName, EncodingFormats.ADPCM.ToString(), ignoreCase: true) == 0)
            {
                // The ADPCM parameter text must be a bare integer; it is scaled by 1000 below, so
                // 24 becomes 24000.
                string bitrateText = Encoding.ASCII.GetString(formatData, 4 + nameLength, formatData.Length - 4 - nameLength);
                if (!int.TryParse(bitrateText, out int adpcmBitrate))
                {
                    return;
                }
                rawSoundFrame = new RawG726Frame(BufferConverter.ToFrameBuffer(data), adpcmBitrate * 1000, GBitOrder.Big);
            }
            else if (string.Compare(encodingName, EncodingFormats.GSM_AMR.ToString(), ignoreCase: true) == 0)
            {
                rawSoundFrame = new RawGSMAMRFrame(BufferConverter.ToFrameBuffer(data));
            }
            // Registration with the dispatcher happens before the frame is handed to the base
            // class.
            StreamHelpers.FrameDispatcher.Register(rawSoundFrame);
            base.PushFrame(rawSoundFrame);
        }


        /// <summary>
        /// Metadata payloads reach this empty hook and are discarded unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual void OnMetadataFrame(byte[] data, bool frameEnd)
        {
        }


        /// <summary>
        /// Event payloads are discarded the same way unless overridden.
        /// </summary>
        protected virtual void OnEventFrame(byte[] data)
        {
        }
    }
}
