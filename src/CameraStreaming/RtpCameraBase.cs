/*
 * Opens an RTSP session for a camera and turns the callbacks of the blocking receive loop into
 * frames. OpenStream chooses video, audio and metadata tracks from device settings, then creates
 * and connects the RtspClient. PlaybackLoop uses that client, so OpenStream must succeed first,
 * and ClearSources disconnects it and clears the field. Video data is split at the H.264 start
 * code and fed unit by unit to the frame builder. Audio is handled according to the encoding name
 * stored at the start of the session's AudioFormatInfo, while the metadata and RTCP handlers are
 * empty and can be overridden.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using DevCon.Common;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Pictures;
using Gardalor.Frames.Sound;
using Basic.Deprecated;
using MideDor.DevCon.IPc.Basic.RTP.Core;

namespace CameraStreaming
{
    /// <summary>
    /// RTP Camera Abstraction
    /// </summary>
    public abstract class RtpCameraBase : FrameProviderBase
    {
        /// <summary>
        /// These flags are passed unchanged to RtspClient in OpenStream; trackSsrc defaults to
        /// false and the others to true.
        /// </summary>
        protected bool trackSsrc;
        protected IRtspClient rtspClient;

        protected bool sendRtcpReports = true;
        protected bool keepAliveEnabled = true;
        protected bool retryOnError = true;
        protected bool extendedOption = true;

        /// <summary>
        /// Created once per instance, so data buffered here is kept across calls and is not reset
        /// by ClearSources.
        /// </summary>
        protected FixedBlockBuffer g711Decoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public RtpCameraBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters) { }

        protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
        {
            // IsSoundOn chooses between audio and video or video only, and IsCamMDEnabled adds
            // metadata to that choice, giving one of four types.
            RtspStreamType streamType = RtspStreamType.None;

            if (DeviceSettings.IsSoundOn)
            {
                streamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                streamType = RtspStreamType.VideoOnly;
            }

            if (DeviceSettings.IsCamMDEnabled)
            {
                if (streamType == RtspStreamType.VideoAndAudio)
                {
                    streamType = RtspStreamType.VideoaAndAudioAndMetadata;
                }
                else
                {
                    streamType = RtspStreamType.VideoAndMetadata;
                }
            }

            base.OpenStream(cancellationToken);

            try
            {
                // Exceptions from construction or from Connect are logged and reported as false.
                rtspClient
                    = new RtspClient(DeviceSettings.Login, DeviceSettings.Password, streamType, Host, Port, RtspPath, DeviceSettings.IsNarrow, keepAliveEnabled, trackSsrc, sendRtcpReports, extendedOption, retryOnError, DeviceSettings.IsIpv6Enabled);

                return rtspClient.Connect();
            }
            catch (Exception ex)
            {
                StreamHelpers.Logger.Error($"Unsuccessful establishment of a camera with a camera. \n{ex.ToString()}");
                return false;
            }
        }

        protected override void ClearSources()
        {
            try
            {
                if (rtspClient != null)
                {
                    rtspClient.Disconnect();
                    rtspClient = null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
        {
            // Blocks in the interleaved reader until cancellation or an exception; rtspClient must
            // already have been set by OpenStream.
            rtspClient.StartReceiving(
                OnVideoFrame, OnAudioFrame, OnMetadataFrame, OnRtcpPacket, cancellationToken);
        }

        protected virtual void OnVideoFrame(byte[] data, bool isLast)
        {
            // Null data (a sequence gap reported by the reader) and empty data are both ignored.
            if (data != null && data.Length != 0)
            {
                List<byte[]> units = NalUnitSplitter.Split(data, StreamHelpers.VideoFormatHelper.GetStartCode(VideoStreamFormats.H264));
                if (units.Count > 0)
                {
                    // Only the last unit carries the caller's isLast; earlier units pass false.
                    for (int i = 0; i < units.Count - 1; i++)
                    {
                        RawFrameBuilder.Append(units[i], 0, units[i].Length, false, FrameHandler, ref PendingFrame);
                    }

                    RawFrameBuilder.Append(units[units.Count - 1], 0, units[units.Count - 1].Length, isLast, FrameHandler, ref PendingFrame);
                }
            }
        }

        /// <summary>
        /// Processing of the incoming media-stream packages
        /// </summary>
        /// <param name="data">Package</param>
        /// <param name="isLast">Indicates whether this package is the last?</param>
        protected virtual void OnAudioFrame(byte[] data, bool isLast)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            // AudioFormatInfo holds an Int32 name length in platform byte order, then the name in
            // UTF-8, then the fmtp text. For example, a length of 5 puts the name in bytes 4 to 8
            // and the fmtp text from byte 9.
            int nameLength = BitConverter.ToInt32(rtspClient.GetSession().AudioFormatInfo, 0);
            string encodingName = System.Text.Encoding.UTF8.GetString(rtspClient.GetSession().AudioFormatInfo, 4, nameLength).Trim();

            RawSoundFrame frame = null;

            if (string.Compare(encodingName, EncodingFormats.MPEG4GENERIC.ToString(), true) == 0)
            {
                string fmtp
                    = System.Text.Encoding.ASCII.GetString(rtspClient.GetSession().AudioFormatInfo, 4 + nameLength, rtspClient.GetSession().AudioFormatInfo.Length - 4 - nameLength);

                // config is parsed as hex, and these three fields use int.Parse, which throws on
                // non-numeric text; bitrate falls back to 0 when TryParse fails.
                int config
                    = int.Parse(TextParser.ExtractBetweenChars(fmtp, "config", new char[] { '=' }, new char[] { ';' }), System.Globalization.NumberStyles.AllowHexSpecifier);
                int sizeLength
                    = int.Parse(TextParser.ExtractBetweenChars(fmtp, "SizeLength", new char[] { '=' }, new char[] { ';' }));
                int indexLength
                    = int.Parse(TextParser.ExtractBetweenChars(fmtp, "IndexLength", new char[] { '=' }, new char[] { ';' }));
                int indexDeltaLength
                    = int.Parse(TextParser.ExtractBetweenChars(fmtp, "IndexDeltaLength", new char[] { '=' }, new char[] { ';' }));
                int bitrate = 0;
                int.TryParse(TextParser.ExtractBetweenChars(fmtp, "bitrate", new char[] { '=' }, new char[] { ';' }), out bitrate);

                frame = new RawRTPAACFrame(BufferConverter.Wrap(data), config, indexDeltaLength, indexLength, sizeLength, bitrate);
            }
            else if (string.Compare(encodingName, EncodingFormats.G711U.ToString(), true) == 0)
            {
                // Nothing is pushed while Push yields null.
                byte[] decoded = g711Decoder.Push(data);

                if (decoded == null)
                {
                    return;
                }

                frame = new RawG711UFrame(BufferConverter.Wrap(decoded));
            }
            else if (string.Compare(encodingName, EncodingFormats.G726_24.ToString(), true) == 0)
            {
                string fmtp
                    = System.Text.Encoding.ASCII.GetString(rtspClient.GetSession().AudioFormatInfo, 4 + nameLength, rtspClient.GetSession().AudioFormatInfo.Length - 4 - nameLength);

                // The fmtp remainder is read as a whole number times 1000; for example, "24" gives
                // 24000.
                frame
                    = new RawG726Frame(
                        BufferConverter.Wrap(data), int.Parse(fmtp) * 1000, GBitOrder.Reversed);
            }
            else if (string.Compare(encodingName, EncodingFormats.AMR.ToString(), true) == 0)
            {
                frame = new RawGSMAMRFrame(BufferConverter.Wrap(data));
            }

            StreamHelpers.FrameDispatcher.Dispatch(frame);
            PushFrame(frame);
        }

        protected virtual void OnMetadataFrame(byte[] data, bool isLast)
        {
        }

        protected virtual void OnRtcpPacket(byte[] data)
        {
        }
    }
}
