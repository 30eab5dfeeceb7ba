/*
 * Connects to a camera over RTSP and keeps negotiated state in an RtspSessionState. RTP data is
 * read from the same TCP connection. The base class checks each Describe, Setup and Play response
 * first, and the session parses the response only if that check passes. StartReceive builds one
 * RTP channel per media type from the channel numbers and payload types in the session. It gives
 * the SPS and PPS to the video handler and starts a receiver on the TCP stream.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
namespace CameraStreaming
{
    /// <summary>
    /// RTSP client receiving RTP data interleaved in the control connection
    /// </summary>
    public class RtspClient2 : RtspClientBase2
    {
        public RtspClient2(string login, string password, RtspStreamType streamType, string host, int port, string path, bool isNarrow, bool isIpv6Enabled)
          : base(login, password, streamType, host, port, path, isNarrow, isIpv6Enabled)
        {
            session = new RtspSessionState();
            session.RequestedStreamType = streamType;
            session.Url = string.Format("rtsp://{0}:{1}{2}", host, port, path);
        }
        protected override bool ProcessDescribeResponse(string response)
        {
            if (!base.ProcessDescribeResponse(response))
            {
                return false;
            }
            return session.ParseDescribe(response, false);
        }
        protected override bool ProcessSetupResponse(string response)
        {
            if (!base.ProcessSetupResponse(response))
            {
                return false;
            }
            return session.ParseSetup(response, false);
        }
        protected override bool ProcessPlayResponse(string response)
        {
            if (!base.ProcessPlayResponse(response))
            {
                return false;
            }
            return session.ParsePlay(response, false);
        }
        /// <summary>
        /// Starts receiving video and audio data
        /// </summary>
        /// <param name="videoHandler">Receiver of video data</param>
        /// <param name="audioHandler">Receiver of audio data</param>
        public override void StartReceive(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler)
        {
            var channels = new List<RtpChannel3>();
            // This checks the session's StreamType, not the RequestedStreamType set in the
            // constructor.
            if (session.StreamType == RtspStreamType.VideoAndAudio || session.StreamType == RtspStreamType.VideoOnly)
            {
                // Convert.ToByte throws if a channel number is outside 0 to 255.
                var videoChannel = new RtpChannel3(Convert.ToByte(session.VideoRtpChannel), Convert.ToByte(session.VideoRtcpChannel), session.VideoPayloadType, StreamHelpers.VideoFormatHelper.GetEncodingName(VideoStreamFormats.H264), false, videoHandler);
                channels.Add(videoChannel);
                // The SPS and PPS from the session go to the video handler with the marker set,
                // before the receiver starts delivering RTP data.
                videoHandler((session as RtspSessionState).Sps, true);
                videoHandler((session as RtspSessionState).Pps, true);
            }
            if (session.StreamType == RtspStreamType.VideoAndAudio || session.StreamType == RtspStreamType.AudioOnly)
            {
                var audioChannel = new RtpChannel3(Convert.ToByte(session.AudioRtpChannel), Convert.ToByte(session.AudioRtcpChannel), session.AudioPayloadType, null, false, audioHandler);
                channels.Add(audioChannel);
            }
            if (channels.Count > 0)
            {
                // One receiver gets every channel and reads from the TCP stream of the RTSP
                // connection.
                var receiver = new RtpReceiver(tcpClient.GetStream(), channels);
                receiver.Start();
                return;
            }
            // This is reached only when the session's stream type selects neither video nor audio,
            // so no receiver is started.
            throw new ApplicationException("Failed to start receiving data on RTSP");
        }
    }
}
