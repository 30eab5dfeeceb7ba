/*
 * The base RTSP-over-TCP client. It owns the session state, chains SETUP and PLAY requests onto
 * the inherited negotiation steps and, once playing, passes interleaved video and audio data to
 * callbacks. The constructor creates the RtspSessionState and its DESCRIBE URL, and each override
 * step stops at the first failure in the chain. ReceiveStreams relies on the negotiated StreamType
 * and channel numbers, and reads from the same TcpConnection used for the requests.
 */
namespace CameraStreaming
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Exceptions;
    using Gardalor.Frames;
    using Gardalor.Frames.Id;
    using Gardalor.RealTimeFrameProviding;
    using MideDor.DevCon.Vivotek.Basic.RTP.Core;
    using System.Net.Sockets;

    public class RtspStreamClient : RtspClientBase
    {

        #region Объявление конструктора

        //====================================================
        /// <summary>
        /// базовый класс для работы с RTSP
        /// </summary>
        /// <param name="userName">Login account</param>
        /// <param name="password">Login password</param>
        //====================================================
        public RtspStreamClient(string userName, string password, RtspStreamType rtspStreamType, string remoteHost, int remoteRtspPort, string subURL, bool isNarrow, bool isIpv6Enabled)
            : base(userName, password, rtspStreamType, remoteHost, remoteRtspPort, subURL, isNarrow, isIpv6Enabled)
        {
            // init
            MediaSession = new RtspSessionState();

            // subURL is appended directly after the port in the DESCRIBE URL, so it has to begin
            // with '/'.
            MediaSession.RequestedStreamType = rtspStreamType;

            // DescribeRequest URL format : "rtsp://host:554/subURL"
            MediaSession.DescribeUrl = String.Format("rtsp://{0}:{1}{2}", remoteHost, remoteRtspPort, subURL);
        }
        #endregion

        #region Обратный вызов

        protected override bool ValidateVideo(string subURL)
        {
            if (!base.ValidateVideo(subURL))
                return false;

            // A SETUP for subURL is sent only after the inherited validation succeeds, and its
            // result is the result of this step.
            return MediaSession.SendSetup(subURL, false);
        }

        protected override bool StartPlayback(string subURL)
        {
            if (!base.StartPlayback(subURL))
                return false;

            // Likewise, PLAY is sent only after the inherited start step succeeds.
            return MediaSession.SendPlay(subURL, false);
        }

        protected override bool ValidateMetadata(string subURL)
        {
            if (!base.ValidateMetadata(subURL))
                return false;
            return MediaSession.SendSetup(subURL, false);
        }

        public override void ReceiveStreams(Action<byte[], bool> videoChannelCallBack, Action<byte[], bool> audioChannelCallBack, System.Threading.CancellationToken cancellationToken)
        {
            //start receive data
            List<RtpChannelReceiver> receiver = new List<RtpChannelReceiver>();
            if (MediaSession.StreamType == RtspStreamType.VideoAndAudio || MediaSession.StreamType == RtspStreamType.VideoOnly)
            {
                // Convert.ToByte throws OverflowException for a channel number outside 0..255.
                var videoReceiver = new RtpChannelReceiver(
                  Convert.ToByte(MediaSession.VideoRtpChannel),
                  Convert.ToByte(MediaSession.VideoRtcpChannel),
                  MediaSession.VideoCaptureTimeout,
                  StreamHelpers.VideoFormatHelper.GetFormatParser(VideoStreamFormats.H264from31), false,
                  videoChannelCallBack);
                receiver.Add(videoReceiver);
                // SPS and then PPS are pushed to the video callback with true before receiving
                // starts, so the downstream parser sees its parameter sets before the first frame.
                videoChannelCallBack((MediaSession as RtspSessionState).VideoSps, true);
                videoChannelCallBack((MediaSession as RtspSessionState).VideoPps, true);
            }
            if (MediaSession.StreamType == RtspStreamType.VideoAndAudio ||
                MediaSession.StreamType == RtspStreamType.AudioOnly)
            {
                var audioReceiver = new RtpChannelReceiver(
                  Convert.ToByte(MediaSession.AudioRtpChannel),
                  Convert.ToByte(MediaSession.AudioRtcpChannel),
                  MediaSession.AudioCaptureTimeout,
                  null, false,
                  audioChannelCallBack);
                receiver.Add(audioReceiver);
            }

            // The list is empty only when StreamType is none of the video or audio types checked
            // above, which ends in the ApplicationException.
            if (receiver.Count > 0)
            {
                // START RTSP_OVER_TCP RECEIVE
                RtspOverTcpReceiveHandler rtspOverTcpClientReceiveHandler = new RtspOverTcpReceiveHandler(TcpConnection.GetStream(), receiver);
                // Run is given the cancellation token, and the method returns once Run returns.
                rtspOverTcpClientReceiveHandler.Run(cancellationToken);
                return;
            }
            else
                throw new System.ApplicationException("Failed to start receiving data on RTSP");
        }

        #endregion
    }
}
