/*
 * Opens an RTSP live stream from a camera and chooses the media path from the stream type, the
 * video format and an optional channel or area number. Before the RTSP stream opens, OpenStream
 * creates a control session, records its session id in a registry keyed by device id, and applies
 * any panoramic mode. ClearSources closes that session and clears the registry entry. The network
 * stream type is video only for multi-channel servers and when sound is off; otherwise it carries
 * audio as well.
 */
namespace CameraStreaming
{
    using Gardalor.Config;
    using Gardalor.Frames.Sound;
    using Gardalor.Frames.Video;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Protocols.RtspRtp.Rtsp;
    using StreamHelpers;
    using System;
    using System.Threading;

    public class RtspChannelStream : RealTimeConnectionBase
    {
        private CameraControlSession controlSession;
        public RtspChannelStream(ConnectionParameters connectionParameters, SubStreamParameters streamParameters)
         : base(connectionParameters, streamParameters)
        {
            // Limits the connection types this stream accepts to Play, Default and Tcp.
            SupportedConnectionTypes = new[] { ConnectionType.Play, ConnectionType.Default, ConnectionType.Tcp };
            // Sets byte swapping, signed samples and most-significant-bit-first order on
            // Diagnostics2 for every instance.
            Diagnostics2.SetSwapBytes(true);
            Diagnostics2.SetSignedSamples(true);
            Diagnostics2.BitOrder = GBitOrder.MSB;
        }
        protected override string BuildRtspPath()
        {
            // The main stream maps to 1; any other stream type maps to 2.
            var intStreamType = GetStreamParameters().StreamType == Gardalor.StreamTypes.Main ? 1 : 2;
            // H.265 uses /MediaInput/stream_N and every other format uses
            // /MediaInput/h264/stream_N. For example, main H.264 on channel 3 gives
            // /MediaInput/h264/stream_1/ch_3.
            var url = VideoSettings.StreamFormat == VideoStreamFormats.H265 ? string.Format("/MediaInput/stream_{0}", intStreamType) : string.Format("/MediaInput/h264/stream_{0}", intStreamType);

            if (TryGetChannelId(GetConnectionParameters(), out var channelId))
            {
                var add = string.Format("/ch_{0}", channelId);
                url += add;
            }
            return url;
        }
        protected override bool OpenStream(CancellationToken abort)
        {
            controlSession = new CameraControlSession(GetConnectionParameters());

            // The session id must be registered before the base class opens the stream, and
            // ClearSources resets it to null.
            SessionRegistry<Guid, string>.GetInstance().Set(DeviceSettings.Id, controlSession.GetSessionId());

            //Задание панорамного местоположения камеры.
            if (GetConnectionParameters().PanoramicMode != null)
            {
                controlSession.SetPanoramicMode(GetConnectionParameters().PanoramicMode);
            }

            // The RTSP stream opens only after the control session has been set up.
            return base.OpenStream(abort);
        }

        private static bool TryGetChannelId(ConnectionParameters connectionParameters, out int channelId)
        {
            channelId = 0;

            // A multi-channel server's channel number takes precedence over a panoramic area
            // number.
            if (connectionParameters.IsMultiChannelServer)
            {
                channelId = connectionParameters.ChannelNum;
                return true;
            }

            if (connectionParameters.PanoramicMode is PanoramicModeAreaNumber panoramicMode)
            {
                channelId = panoramicMode.AreaNumber;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Closes the control session first and clears the registry entry last.
        /// </summary>
        protected override void ClearSources()
        {
            controlSession.Close();
            base.ClearSources();
            SessionRegistry<Guid, string>.GetInstance().Set(DeviceSettings.Id, null);
        }

        protected override NetworkStreamType GetNetworkStreamType()
        {
            if (DeviceSettings.IsMultiChannelServer)
            {
                // A multi-channel server always gets video only, even when sound is on.
                return NetworkStreamType.FixedVideo;
            }
            else if (DeviceSettings.IsSoundOn)//Если с поддержкой аудио
            {
                return NetworkStreamType.MediaSound; //В видеопотоке - графика и аудиоинформация
            }
            else
            {
                return NetworkStreamType.FixedVideo; //Будем запрашивать чисто видеопоток
            }
        }

    }
}
