/*
 * Runs an RTSP session whose media arrive over TCP. The constructor fills a new
 * RtspDescriptionBase with the session settings and the RTSP address. The Validate overrides run
 * the base check first and, only if it passes, parse the matching track from the server response
 * into that object. StartReceiving then turns the parsed channel numbers and codecs into
 * RtpChannel2 entries and hands them, with the TCP and RTCP streams, to an InterleavedStreamReader
 * whose ReceiveLoop runs under the given token.
 */
using System;
using System.Collections.Generic;
using System.Net.Cache;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Config;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using StreamHelpers;


namespace CameraStreaming
{
    public class RtspTcpSession : RtspStreamSessionBase
    {
        public RtspTcpSession(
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
            _MyParams = new RtspDescriptionBase();

            // IsTcp is true here, and each Parse call below passes true to match.
            _MyParams.IsTcp = true;
            _MyParams.HostName = hostName;
            _MyParams.NetworkLogin = networkLogin;
            _MyParams.RtpTunnel = rtpTunnel;
            _MyParams.TranslateVideo = translateVideo;
            _MyParams.TranslateAudio = translateAudio;
            _MyParams.StreamType = rtspStreamType;
            _MyParams.AutoReconnect = autoReconnect;
            _MyParams.ConvertJpeg = convertJpeg;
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
        /// The track is parsed only when the base check passes; a failed parse also returns false.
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
                true);
        }

        /// <summary>
        /// Same pattern as the video check, applied to the audio track.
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
                true);
        }

        /// <summary>
        /// Same pattern for the metadata track, which gets no RtpChannel2 entry in StartReceiving.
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
                   true);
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
                // add video stream
                var streamingParams1 = new RtpChannel2(
                                          Convert.ToByte(_MyParams.VideoRtpChannel),
                                          Convert.ToByte(_MyParams.VideoRtcpChannel),
                                          _MyParams.VideoCodec,
                                          null,
                                          false,
                                          receiveVideoData,
                                          receiveVideoDataJpeg);
                streamingParams.Add(streamingParams1);
                // Stored header data longer than 4 bytes is sent to the video callback, flagged
                // true, before any stream data is read.
                if ((_MyParams as RtspDescriptionBase).VideoHeaderData is { Length: > 4 })
                {
                    receiveVideoData((_MyParams as RtspDescriptionBase).VideoHeaderData, true);
                }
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
                // The TCP stream and the separate RTCP stream feed the reader, together with the
                // channel list.
                var result = new InterleavedStreamReader(
                            TcpStreamProvider.GetStream(),
                            RtcpStreamProvider.GetStream(),
                            streamingParams,
                            _MyParams);
                // ReceiveLoop is the last step, so StartReceiving returns only when it does.
                result.ReceiveLoop(cancellationToken);
            }
            else
            {
                // Neither video nor audio is active, so there is nothing to read.
                throw new ApplicationException("Failed to start receiving data on RTSP");
            }
        }
    }
}
