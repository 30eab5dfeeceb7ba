/*
 * An RTSP-over-TCP client that routes a third data channel to its own callback, besides the video
 * and audio channels. Each setup step first runs the inherited chain and adds its own SETUP or
 * PLAY request only when that chain succeeds. StartReceiving then builds per-channel receivers
 * from the session state and runs a multi-channel handler over the shared TCP stream with the
 * cancellation token.
 */
namespace CameraStreaming
{
    using Gardalor.Config;
    using MideDor.DevCon.Vivotek.Basic.RTP;
    using MideDor.DevCon.Vivotek.Basic.RTP.Core;
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;

    public class RtspMediaSession : RtspStreamClient
    {
        public RtspMediaSession(string userName, string password, RtspStreamType rtspStreamType, string remoteHost, int remoteRtspPort, string subURL, bool isNarrow, int captureTimeout, bool isIpv6Enabled) : base(userName, password, rtspStreamType, remoteHost, remoteRtspPort, subURL, isNarrow, isIpv6Enabled)
        {
            // CaptureTimeout is the timeout that the data-channel receiver in StartReceiving uses.
            MediaSession.CaptureTimeout = captureTimeout;
        }

        #region Обратный вызов

        protected override bool ValidateVideo(string subURL)
        {
            if (!base.ValidateVideo(subURL))
                return false;

            // Reached only when the base validation succeeded; the result of the SETUP becomes the
            // result of this step.
            return MediaSession.SendSetup(subURL, false);
        }

        protected override bool StartPlayback(string subURL)
        {
            if (!base.StartPlayback(subURL))
                return false;

            return MediaSession.SendPlay(subURL, false);
        }

        protected override bool ValidateMetadata(string subURL)
        {
            if (!base.ValidateMetadata(subURL))
                return false;
            
            return MediaSession.SendSetup(subURL, false);
        }

        public void StartReceiving(Action<byte[], bool> videoRtpFrameReceiver, Action<byte[], bool> audioRtpFrameReceiver, Action<byte[], bool> subsystemDataReceiver, System.Threading.CancellationToken cancellationToken)
        {
            List<RtpChannelReceiver> receivers = new List<RtpChannelReceiver>();
            if (MediaSession.StreamType == RtspStreamType.VideoAndAudio || MediaSession.StreamType == RtspStreamType.VideoOnly)
            {
                RtpChannelReceiver videoReceiver = new RtpChannelReceiver(Convert.ToByte(this.MediaSession.VideoRtpChannel), Convert.ToByte(this.MediaSession.VideoRtcpChannel), this.MediaSession.VideoCaptureTimeout, StreamHelpers.VideoFormatHelper.GetFormatParser(VideoStreamFormats.H264from31), false, videoRtpFrameReceiver);
                receivers.Add(videoReceiver);
                // The SPS and PPS stored in the session state are passed to the video callback,
                // flagged true, before receiving starts, so downstream parsing gets the parameter
                // sets first.
                videoRtpFrameReceiver(((this.MediaSession) as RtspSessionState).VideoSps, true);
                videoRtpFrameReceiver(((this.MediaSession) as RtspSessionState).VideoPps, true);
            }
            if (this.MediaSession.StreamType == RtspStreamType.VideoAndAudio || this.MediaSession.StreamType == RtspStreamType.AudioOnly)
            {
                RtpChannelReceiver audioReceiver = new RtpChannelReceiver(Convert.ToByte(this.MediaSession.AudioRtpChannel), Convert.ToByte(this.MediaSession.AudioRtcpChannel), this.MediaSession.AudioCaptureTimeout, null, false, audioRtpFrameReceiver);
                receivers.Add(audioReceiver);
            }
            
            // The data receiver is added regardless of stream type, with channel bytes 0 and 0 and
            // the general capture timeout.
            RtpChannelReceiver dataReceiver = new RtpChannelReceiver(0, 0, this.MediaSession.CaptureTimeout, null, false, subsystemDataReceiver);
            receivers.Add(dataReceiver);

            if (receivers.Count > 0)
            {
                // All receivers share one handler that reads from the stream of the TCP connection
                // used for the RTSP requests.
                MultiChannelReceiveHandler multiChannelReceiveHandler = new MultiChannelReceiveHandler(this.TcpConnection.GetStream(), receivers);
                multiChannelReceiveHandler.Run(cancellationToken);
            }
            else
            {
                throw new System.ApplicationException("Failed to start receiving data on RTSP");
            }
        }

        #endregion
    }
}
