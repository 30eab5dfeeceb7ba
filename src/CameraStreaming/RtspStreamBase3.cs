/*
 * Opens an RTSP stream by trying RTSP over HTTP first and falling back to RTSP over TCP, then
 * receives data through callbacks. Video buffers go to a FrameChannel that raises OnFrameReceived.
 * The handler in the client's metadata slot reads the audio track description to pick an audio
 * format and feeds a SoundChannel. Both channels are created in PlaybackLoop, after OpenStream has
 * connected. ClearSources disconnects the client and clears the field.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using MideDor.DevCon.CALLEVEL.Basic.RTP.Core;
using System;
using System.Text;
using System.Threading;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class RtspStreamBase3 : RtpSubStreamBase
    {
        protected RtspTransportClient rtspClient;
        /// <summary>
        /// Passed to both transport clients; a derived class can change it before OpenStream runs.
        /// </summary>
        protected bool isTcpEnabled = true;

        readonly AlarmTriggerSink chunkPool = new ChunkPool();

        public RtspStreamBase3(
            ConnectionParameters connectionSettings,
            SubStreamParameters newSettings)
            : base(connectionSettings, newSettings)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            base.OpenStream(cancellationToken);

            var isSuccess = false;

            #region Пробуем подключиться по http

            // The port comes from the device address, or 80 if the address has none, and it
            // overwrites Port along with RtspUrl. The fallback below does the same with a default
            // of 554.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Port, "80"));
            RtspUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, StreamPath);
            // With sound enabled the client requests video and audio, otherwise video only; all
            // other arguments are the same.
            if (DeviceSettings.IsSoundOn)
                rtspClient = new RtspOverHttpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoAndAudio, Host,
                Port, StreamPath, DeviceSettings.IsNarrow, isTcpEnabled, DeviceSettings.IsIpv6Enabled);
            else
                rtspClient = new RtspOverHttpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoOnly, Host,
                Port, StreamPath, DeviceSettings.IsNarrow, isTcpEnabled, DeviceSettings.IsIpv6Enabled);

            isSuccess = rtspClient.Connect();
            #endregion

            #region RTP over TCP, если не получилось по http
            // Only a failed HTTP connect leads to the TCP attempt, and the result of that second
            // Connect becomes the return value.
            if (!isSuccess)
            {
                Logger.Error("Error When connecting to the camera via RTP OVER HTTP, the RTP OVER TCP connection will be completed.");

                Port = int.Parse(NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Port, "554"));
                RtspUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, StreamPath);
                if (DeviceSettings.IsSoundOn)
                    rtspClient = new RtspOverTcpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoAndAudio, Host,
                    Port, StreamPath, DeviceSettings.IsNarrow, isTcpEnabled, DeviceSettings.IsIpv6Enabled);
                else
                    rtspClient = new RtspOverTcpClient(DeviceSettings.Login, DeviceSettings.Password, RtspStreamType.VideoOnly, Host,
                    Port, StreamPath, DeviceSettings.IsNarrow, isTcpEnabled, DeviceSettings.IsIpv6Enabled);

                isSuccess = rtspClient.Connect();
            }
            #endregion

            return isSuccess;
        }

        protected override void ClearSources()
        {
            try
            {
                // The field is cleared whether or not Disconnect throws, and any exception is
                // rethrown after clearing.
                if (rtspClient != null)
                {
                    rtspClient.Disconnect();
                    rtspClient = null;
                }
            }
            catch (Exception)
            {
                rtspClient = null;
                throw;
            }
        }

        #region Прием кадров

        FrameChannel videoChannel;
        SoundChannel soundChannel;

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            // Both channels are created anew on every PlaybackLoop call, and each subscribes its
            // handler again.
            videoChannel = new FrameChannel(BufferConverter);
            videoChannel.FrameReady += OnFrameReceived;

            soundChannel = new SoundChannel(BufferConverter);
            soundChannel.FrameReady += OnSoundFrameReceived;

            // The three handlers fill the client's video, metadata and audio callback slots in
            // that order.
            rtspClient.ReceiveData(OnVideoDataReceived, OnMetadataReceived, OnAudioDataReceived, cancellationToken);
        }

        protected virtual void OnVideoDataReceived(byte[] rawData, bool v)
        {
            // A null or empty buffer resets the video channel instead of being processed.
            if (rawData == null)
            {
                videoChannel.Reset();
                return;
            }
            if (rawData.Length == 0)
            {
                videoChannel.Reset();
                return;
            }

            videoChannel.ProcessData(rawData, v, chunkPool);
        }

        protected virtual void OnMetadataReceived(byte[] rawData, bool v)
        {
            if (rawData == null) return;
            if (rawData.Length == 0) return;

            // The description starts with a 4-byte name length read by BitConverter in machine
            // byte order, followed by that many UTF-8 bytes of encoding name. The rest is format
            // text. For a 3-byte name such as "AAC", the text begins at byte 7.
            var nameLength = BitConverter.ToInt32(rtspClient.GetAudioTrack().Description, 0);
            var encodingFormat = Encoding.UTF8.GetString(rtspClient.GetAudioTrack().Description, 4, nameLength);
            // Names are compared case-insensitively against enum names, and data with an unmatched
            // encoding is not processed.
            if (string.Compare(encodingFormat, EncodingFormats.AAC.ToString(), true) == 0)
            {
                var text = Encoding.UTF8.GetString(rtspClient.GetAudioTrack().Description, 4 + nameLength, rtspClient.GetAudioTrack().Description.Length - 4 - nameLength);
                var config = TextParser.ExtractBetweenChars(text, "config", new[] { '=' }, new[] { ';' });
                // int.Parse throws if these fields are not numeric, while bitrate uses TryParse
                // and falls back to 0.
                var sizeLength = int.Parse(TextParser.ExtractBetweenChars(text, "SizeLength", new[] { '=' }, new[] { ';' }));
                var indexLength = int.Parse(TextParser.ExtractBetweenChars(text, "IndexLength", new[] { '=' }, new[] { ';' }));
                var indexDeltaLength = int.Parse(TextParser.ExtractBetweenChars(text, "IndexDeltaLength", new[] { '=' }, new[] { ';' }));
                int.TryParse(TextParser.ExtractBetweenChars(text, "bitrate", new[] { '=' }, new[] { ';' }), out int bitrate);
                soundChannel.ProcessData(rawData,
                    new AacAudioFormat(config, indexDeltaLength, indexLength, sizeLength, bitrate));
            }
            else if (string.Compare(encodingFormat, EncodingFormats.G726.ToString(), true) == 0)
                soundChannel.ProcessData(rawData, new G726AudioFormat());
            else if (string.Compare(encodingFormat, EncodingFormats.G711_uLaw.ToString(), true) == 0)
            {
                // The whole remainder is parsed as an integer and multiplied by 1000, so text "64"
                // gives 64000; non-numeric text throws.
                var bitrateText = Encoding.UTF8.GetString(rtspClient.GetAudioTrack().Description, 4 + nameLength, rtspClient.GetAudioTrack().Description.Length - 4 - nameLength);
                soundChannel.ProcessData(rawData,
                    new AudioFormat(int.Parse(bitrateText) * 1000, Gardalor.Frames.Sound.GBitOrder.BigEndian, 8000));
            }
            else if (string.Compare(encodingFormat, EncodingFormats.G711_aLaw.ToString(), true) == 0)
                soundChannel.ProcessData(rawData, new ALawAudioFormat());
        }

        protected virtual void OnAudioDataReceived(byte[] d)
        {
            // Returns after the empty checks without using the data; audio is fed to soundChannel
            // by the metadata-slot handler above.
            if (d == null) return;
            if (d.Length == 0) return;
        }

        #endregion
    }
}
