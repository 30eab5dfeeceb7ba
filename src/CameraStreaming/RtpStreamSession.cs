/*
 * Runs one RTSP session on top of RtspSessionBase2 and turns its negotiated result into RTP
 * receive channels. The constructor fills an RtpSessionState with credentials, transport choices
 * and the request URL. Each Validate override first runs the base check and then lets that state
 * parse the DESCRIBE, SETUP, PLAY or TEARDOWN reply, so a reply fails if either step rejects it.
 * StartReceiving reads the stream type and channel numbers held by the state, builds one channel
 * per media kind, and hands them to an RtpReceiveLoop run with the caller's token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

namespace CameraStreaming
{
    public class RtpStreamSession : RtspSessionBase2
    {
        public RtpStreamSession(string login, string password, NetworkStreamType streamType, string host, int port, string path, bool useAuthentication, bool useTcpTransport, bool useDigestAuth, bool sendRtcpReports, bool ignoreSdpErrors, bool sendKeepAlive, bool isIpv6Enabled)
            : base(login, password, streamType, host, port, path, useAuthentication, isIpv6Enabled)
        {
            // Flags start cleared and IsPlaying false; nothing here marks any media as present.
            sessionState = new RtpSessionState();
            sessionState.IsPlaying = false;
            sessionState.Login = login;
            sessionState.Password = password;
            sessionState.UseTcpTransport = useTcpTransport;
            sessionState.SendKeepAlive = sendKeepAlive;
            sessionState.SendRtcpReports = sendRtcpReports;

            sessionState.RequestedStreamType = streamType;
            sessionState.UseDigestAuth = useDigestAuth;
            sessionState.Flags = default(StreamFlags);
            sessionState.IgnoreSdpErrors = ignoreSdpErrors;
            sessionState.Url = string.Format("rtsp://{0}:{1}{2}", host, port, RequestPath);
        }

        /// <summary>
        /// Adds nothing to the base check; the result always equals base.ValidateBaseSetup.
        /// </summary>
        protected override bool ValidateBaseSetup(string response)
        {
            if (!base.ValidateBaseSetup(response))
            {
                return false;
            }
            return true;
        }

        protected override bool ValidateDescribeResponse(string response)
        {
            if (!base.ValidateDescribeResponse(response))
            {
                return false;
            }
            // The false argument is passed to every parse call in this class.
            return sessionState.ParseDescribe(response, false);
        }

        protected override bool ValidateSetupResponse(string response)
        {
            if (!base.ValidateSetupResponse(response))
            {
                return false;
            }
            return sessionState.ParseSetup(response, false);
        }

        protected override bool ValidatePlayResponse(string response)
        {
            if (!base.ValidatePlayResponse(response))
            {
                return false;
            }
            return sessionState.ParsePlay(response, false);
        }

        protected override bool ValidateTeardownResponse(string response)
        {
            if (!base.ValidateTeardownResponse(response))
            {
                return false;
            }
            return sessionState.ParseTeardown(response, false);
        }

        public override void StartReceiving(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler, Action<byte[]> rtcpHandler, CancellationToken token)
        {
            List<RtpChannel> channels = new List<RtpChannel>();

            // ActualStreamType is tested here, not RequestedStreamType; each of the four
            // video-bearing types gets one video channel.
            if (sessionState.ActualStreamType == NetworkStreamType.VideoAndAudio ||
                sessionState.ActualStreamType == NetworkStreamType.VideoOnly ||
                sessionState.ActualStreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
                sessionState.ActualStreamType == NetworkStreamType.VideoAndMetadata)
            {
                // Convert.ToByte throws OverflowException for channel numbers above 255.
                RtpChannel videoChannel = new RtpChannel(Convert.ToByte(sessionState.VideoRtpChannel),
                    Convert.ToByte(sessionState.VideoRtcpChannel), sessionState.VideoSsrc, null, false, videoHandler, rtcpHandler);
                channels.Add(videoChannel);

                // Stored video configuration longer than 4 bytes is passed to the video handler
                // with true before the receive loop starts, so the handler gets it ahead of any
                // packet data.
                if ((sessionState as RtpSessionState).VideoConfigData != null && (sessionState as RtpSessionState).VideoConfigData.Length > 4)
                {
                    videoHandler((sessionState as RtpSessionState).VideoConfigData, true);
                }
            }

            // Only VideoAndAudio and AudioOnly open an audio channel.
            if (sessionState.ActualStreamType == NetworkStreamType.VideoAndAudio ||
                sessionState.ActualStreamType == NetworkStreamType.AudioOnly)
            {
                RtpChannel audioChannel = new RtpChannel(Convert.ToByte(sessionState.AudioRtpChannel),
                    Convert.ToByte(sessionState.AudioRtcpChannel), sessionState.AudioSsrc, null, false, audioHandler, rtcpHandler);
                channels.Add(audioChannel);
            }

            if (sessionState.ActualStreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
                sessionState.ActualStreamType == NetworkStreamType.VideoAndMetadata)
            {
                RtpChannel metadataChannel = new RtpChannel(Convert.ToByte(sessionState.MetadataRtpChannel),
                    Convert.ToByte(sessionState.MetadataRtcpChannel), sessionState.MetadataSsrc, null, false, metadataHandler, rtcpHandler);
                channels.Add(metadataChannel);
            }

            // Any other stream type leaves the list empty and ends in ApplicationException.
            if (channels.Count > 0)
            {
                // NetworkStreamFactory.GetStream() is called twice and both results go to the loop
                // along with the channels and the session state.
                RtpReceiveLoop receiveLoop = new RtpReceiveLoop(NetworkStreamFactory.GetStream(), NetworkStreamFactory.GetStream(), channels, sessionState);
                receiveLoop.Run(token);
            }
            else
            {
                throw new ApplicationException("Failed to start receiving data on RTSP");
            }
        }
    }
}
