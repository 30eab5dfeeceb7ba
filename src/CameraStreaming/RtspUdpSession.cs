/*
 * Runs an RTSP session whose media arrive over UDP, following the same steps as the TCP session.
 * The constructor fills a new UdpSessionSettings object, and the Validate overrides add track
 * parsing after the base check. StartReceiving builds RtpChannel2 entries and runs an
 * InterleavedStreamReader over streams taken from UdpStreamProvider.
 */
using System;
using System.Collections.Generic;
using System.Net.Cache;
using System.Net.Sockets;
using System.Threading;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using StreamHelpers;

namespace CameraStreaming
{
    public class RtspUdpSession : RtspUdpSessionBase
    {
        public RtspUdpSession(
             string hostName,
             string networkLogin,
             RtspStreamType rtspStreamType,
             string deviceIp,
             int serverPort,
             string deviceRtspStreamUrlPath,
             bool mainStream,
             bool rtpTunnel,
             bool autoReconnect,
             bool translateAudio,
             bool convertJpeg,
             bool translateVideo,
             bool wantUsePTZ)
            : base(
               hostName,
               networkLogin,
               rtspStreamType,
               deviceIp,
               serverPort,
               deviceRtspStreamUrlPath,
               mainStream,
               wantUsePTZ)
        {
            _MyParams = new UdpSessionSettings();
            // IsTcp is false, and the Parse calls below pass false to match.
            _MyParams.IsTcp = false;
            _MyParams.HostName = hostName;
            _MyParams.NetworkLogin = networkLogin;
            _MyParams.RtpTunnel = rtpTunnel;
            _MyParams.TranslateAudio = translateAudio;
            _MyParams.TranslateVideo = translateVideo;
            _MyParams.StreamType = rtspStreamType;
            _MyParams.AutoReconnect = autoReconnect;
            _MyParams.ConvertJpeg = convertJpeg;
            // Same address form as the TCP session: scheme, device address, port, then
            // RtspUrlPath.
            _MyParams.RtspUrl = string.Format(
               "rtsp://{0}:{1}{2}",
               deviceIp,
               serverPort,
               RtspUrlPath);
        }


        /// <summary>
        /// Adds nothing beyond the base result.
        /// </summary>
        protected override bool ValidateRtspUrl(
                  string response)
        {
            if (!base.ValidateRtspUrl(response))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parsing runs only after the base check passes; if either fails, the method returns
        /// false.
        /// </summary>
        protected override bool ValidateVideoTrack(
                   string response)
        {
            if (!base.ValidateVideoTrack(response))
            {
                return false;
            }
            return _MyParams.ParseVideoTrack(
                response,
                false);
        }

        /// <summary>
        /// Audio follows the same pattern.
        /// </summary>
        protected override bool ValidateAudioTrack(
                   string response)
        {
            if (!base.ValidateAudioTrack(response))
            {
                return false;
            }

            return _MyParams.ParseAudioTrack(
                response,
                false);
        }

        /// <summary>
        /// Metadata is parsed here but gets no channel entry in StartReceiving.
        /// </summary>
        protected override bool ValidateMetadataTrack(
                   string response)
        {
            if (!base.ValidateMetadataTrack(response))
            {
                return false;
            }
            return _MyParams.ParseMetadataTrack(
                   response,
                   false);
        }

        public override void StartReceiving(
                   Action<byte[], bool> receiveVideoData,
                   Action<byte[], bool> receiveAudioData,
                   Action<byte[]> receiveVideoDataJpeg,
                   CancellationToken cancellationToken)
        {
            var streamingParams = new List<RtpChannel2>();

            // Video is added for VideoAndAudio and VideoOnly, and audio for VideoAndAudio and
            // AudioOnly. Channel numbers must fit in a byte (0 to 255), or Convert.ToByte throws.
            if (_MyParams.ActiveStreamType == RtspStreamType.VideoAndAudio ||
                _MyParams.ActiveStreamType == RtspStreamType.VideoOnly)
            {
                var streamingParams1 = new RtpChannel2(
                          Convert.ToByte(_MyParams.VideoRtpChannel),
                          Convert.ToByte(_MyParams.VideoRtcpChannel),
                          _MyParams.VideoCodec,
                          null,
                          false,
                          receiveVideoData,
                          receiveVideoDataJpeg);
                // Unlike the TCP session, no stored video header is sent to the callback before
                // reading.
                streamingParams.Add(streamingParams1);
            }

            if (_MyParams.ActiveStreamType == RtspStreamType.VideoAndAudio ||
               _MyParams.ActiveStreamType == RtspStreamType.AudioOnly)
            {
                // add audio stream
                var streamingParams2 = new RtpChannel2(
                                          Convert.ToByte(_MyParams.AudioRtpChannel),
                                          Convert.ToByte(_MyParams.AudioRtcpChannel),
                                          _MyParams.AudioCodec,
                                          null,
                                          false,
                                          receiveAudioData,
                                          receiveVideoDataJpeg);
                streamingParams.Add(streamingParams2);
            }

            if (streamingParams.Count > 0)
            {
                // Both stream arguments are taken from UdpStreamProvider.GetStream(), and the
                // reader runs with the channel list until ReceiveLoop returns.
                var result = new InterleavedStreamReader(
                           UdpStreamProvider.GetStream(),
                           UdpStreamProvider.GetStream(),
                           streamingParams,
                           _MyParams);
                result.ReceiveLoop(cancellationToken);
            }
            else
            {
                // An empty channel list means neither video nor audio is active.
                throw new ApplicationException(
                    "Failed to start receiving data on RTSP");
            }
        }
    }
}
