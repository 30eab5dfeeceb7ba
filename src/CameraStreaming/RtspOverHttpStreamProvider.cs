/*
 * Abstract frame provider that reads an RTSP camera stream and turns its payloads into video data
 * and sound frames. OpenStream chooses the tracks to request from the device settings. It connects
 * over HTTP, retries once over TCP if that fails, and keeps whichever connection it built last in
 * activeConnection. PlaybackLoop hands four callbacks to that connection, so it relies on
 * OpenStream having set it. Video is split and pushed to the sink; sound is decoded according to
 * the audio track's format record and pushed as a frame.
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
    public abstract class RtspOverHttpStreamProvider : FrameProviderBase2
    {

        /// <summary>
        /// Passed to both connection constructors in the same argument slot; this class reads it
        /// nowhere else.
        /// </summary>
        protected bool useTcpTransport;

        protected RtspConnection activeConnection;

        protected bool enableAudioPayload = true;

        protected bool enableVideoPayload = true;

        protected bool enableMetadataPayload = true;

        protected bool enableKeepAlive = true;

        /// <summary>
        /// One buffer serves both the mu-law and A-law paths, so bytes from either encoding
        /// accumulate in the same instance.
        /// </summary>
        protected FixedBlockBuffer g711Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public RtspOverHttpStreamProvider(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
        }


        protected override Boolean OpenStream(CancellationToken cancellationToken)
        {
            // Sound adds an audio track and IsCamMDEnabled adds metadata. The four possible
            // results are video only, video and audio, video and metadata, or all three.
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

            // Base setup runs before any connection is created; its return value is not used.
            base.OpenStream(cancellationToken);
            bool connected = false;
            activeConnection = new RtspOverHttpConnection(DeviceSettings.Login, DeviceSettings.Password, requestedStreamType, cameraHost, cameraPort, streamPath, DeviceSettings.IsNarrow, enableVideoPayload, useTcpTransport, enableAudioPayload, enableKeepAlive, enableMetadataPayload, DeviceSettings.IsIpv6Enabled);
            // An exception from Connect is not caught here, so it leaves OpenStream without
            // reaching the TCP attempt.
            connected = activeConnection.Connect();

            // Only a false result triggers the fallback. The TCP connection gets the same
            // arguments, and its Connect result becomes the return value.
            if (connected == false)
            {
                StreamHelpers.Logger.Write(string.Format("Error connecting to the camera via RTP OVER HTTP, an attempt to connect to RTP OVER TCP will be performed."));
                activeConnection = new RtspOverTcpConnection(DeviceSettings.Login, DeviceSettings.Password, requestedStreamType, cameraHost, cameraPort, streamPath, DeviceSettings.IsNarrow, enableVideoPayload, useTcpTransport, enableAudioPayload, enableKeepAlive, enableMetadataPayload, DeviceSettings.IsIpv6Enabled);
                connected = activeConnection.Connect();
            }

            return connected;
        }


        protected override void ClearSources()
        {
            try
            {
                if (activeConnection != null)
                {
                    activeConnection.Disconnect();
                    activeConnection = null;
                }
            }
            catch (Exception)
            {
                // The field is cleared before rethrowing, so a failed Disconnect still leaves no
                // connection object behind.
                activeConnection = null;
                throw;
            }
        }


        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // Receiving is delegated to the connection, which reports each payload kind through
            // its own callback and gets the token for cancellation.
            activeConnection.ReceiveFrames(new Action<byte[], bool>(OnVideoFrame), new Action<byte[], bool>(OnSoundFrame), new Action<byte[], bool>(OnMetadataFrame), new Action<byte[]>(OnEventFrame), cancellationToken);
        }


        protected virtual void OnVideoFrame(byte[] data, bool frameEnd)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            // The splitter is given the JPEG frame format; the pieces are pushed in the order
            // returned.
            List<byte[]> list = VideoFrameSplitter.Split(data, StreamHelpers.VideoFormatHelper.ToFrameFormat(VideoStreamFormats.JPEG));

            // Only the last piece carries the caller's frameEnd flag. A split into three parts is
            // pushed as false, false, frameEnd.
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
            // The record starts with a 4-byte name length in the machine's byte order, followed by
            // that many UTF-8 bytes of encoding name and then a parameter text.
            byte[] formatData = activeConnection.GetAudioTrack().FormatData;
            if (formatData == null || formatData.Length < 4)
            {
                return;
            }
            int nameLength = BitConverter.ToInt32(formatData, 0);
            // Lengths that would run past the array are rejected; with a 10-byte record the name
            // may be 0 to 6 bytes.
            if (nameLength < 0 || nameLength > formatData.Length - 4)
            {
                return;
            }
            string encodingName = Encoding.UTF8.GetString(formatData, 4, nameLength).Trim();
            RawSoundFrame rawSoundFrame = null;
            // Names are compared case-insensitively with the ToString text of the EncodingFormats
            // values.
            if (string.Compare(encodingName, EncodingFormats.AAC.ToString(), ignoreCase: true) == 0)
            {
                // The parameter text is everything after the name: for a 3-byte name in a 40-byte
                // record, it is the 33 bytes from offset 7.
                string text = Encoding.ASCII.GetString(formatData, 4 + nameLength, formatData.Length - 4 - nameLength);
                // Each value is taken between '=' and ';' after its key. All four must parse as
                // integers or the packet is dropped. config is read as hex, so 1210 becomes 4624.
                if (!int.TryParse(TextParser.ExtractBetweenChars(text, "config", new char[] { '=' }, new char[] { ';' }), NumberStyles.AllowHexSpecifier, NumberFormatInfo.CurrentInfo, out int config)
                    || !int.TryParse(TextParser.ExtractBetweenChars(text, "SizeLength", new char[] { '=' }, new char[] { ';' }), out int sizeLength)
                    || !int.TryParse(TextParser.ExtractBetweenChars(text, "IndexLength", new char[] { '=' }, new char[] { ';' }), out int indexLength)
                    || !int.TryParse(TextParser.ExtractBetweenChars(text, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }), out int indexDeltaLength))
                {
                    return;
                }
                // bitrate is optional and stays 0 when it is missing or does not parse.
                int bitrate = 0;
                int.TryParse(TextParser.ExtractBetweenChars(text, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);
                rawSoundFrame = new RawRTPAACFrame(BufferConverter.ToFrameBuffer(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
            }
            else if (string.Compare(encodingName, EncodingFormats.PCM_u_.ToString(), ignoreCase: true) == 0)
            {
                // A null result means nothing is pushed for this packet.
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
                // For ADPCM the whole parameter text must parse as one integer, which is
                // multiplied by 1000 below, so 32 becomes 32000.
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
            // The frame is registered with the dispatcher before the base class receives it.
            StreamHelpers.FrameDispatcher.Register(rawSoundFrame);
            base.PushFrame(rawSoundFrame);
        }


        /// <summary>
        /// This empty virtual hook drops metadata payloads unless a subclass overrides it.
        /// </summary>
        protected virtual void OnMetadataFrame(byte[] data, bool frameEnd)
        {
        }


        /// <summary>
        /// Event payloads are likewise ignored unless a subclass overrides this hook.
        /// </summary>
        protected virtual void OnEventFrame(byte[] data)
        {
        }
    }
}
