/*
 * Fills an RtspSessionOptions from the connection settings and applies each RTSP response to it.
 * Every response override calls the base first and updates Session only if the base accepted the
 * response. StartReceiving builds one StreamChannel per track of the negotiated stream type and
 * sends the session's Sps and Pps to the video callback. It then blocks in an InterleavedRtpReader
 * over the client's stream.
 */
using System;
using System.Collections.Generic;
using DevCon.Common;
using Gardalor.Config;
using MideDor.DevCon.IPc.Basic.RTP.Core;
using CameraStreaming;

namespace CameraStreaming
{
    public class RtspClient : RtspClientBase2
    {
        /// <param name="login">Login to camera</param>
        /// <param name="password">Password to camera</param>
        /// <param name="streamType">Stream settings</param>
        /// <param name="host">IP camera</param>
        /// <param name="port">Camera port</param>
        /// <param name="path">Adress on the server</param>
        /// <param name="isNarrow">
        /// Indicates whether to use a narrow band signal
        /// (by default, using a broadband signal).
        /// </param>
        public RtspClient(
            string login, string password, RtspStreamType streamType,
            string host, int port, string path, bool isNarrow,
            bool keepAliveEnabled, bool trackSsrc, bool sendRtcpReports, bool extendedOption, bool retryOnError,
            bool ipv6Enabled
            ) :
            base(login, password, streamType, host, port, path, isNarrow, ipv6Enabled)
        {
            Session = new RtspSessionOptions();
            // Base64Encode is fixed off; the other options copy the constructor arguments.
            Session.Base64Encode = false;
            Session.Login = login;
            Session.Password = password;

            Session.KeepAliveEnabled = keepAliveEnabled;
            Session.RetryOnError = retryOnError;
            Session.SendRtcpReports = sendRtcpReports;

            Session.RequestedStreamType = streamType;

            Session.TrackSsrc = trackSsrc;

            Session.Transport = default(RtspTransportInfo);
            Session.ExtendedOption = extendedOption;

            // Uses ServerPath rather than the path argument, with no separator after the port, so
            // ServerPath needs its own leading '/'.
            Session.Url = string.Format("rtsp://{0}:{1}{2}", host, port, ServerPath);
        }

        /// <summary>
        /// Adds nothing beyond the base check.
        /// </summary>
        protected override bool ProcessOptionsResponse(string cmd)
        {
            if (!base.ProcessOptionsResponse(cmd))
            {
                return false;
            }

            return true;
        }

        protected override bool ProcessDescribeResponse(string cmd)
        {
            // A false result from the base short-circuits, leaving Session unchanged.
            return base.ProcessDescribeResponse(cmd) ? Session.ApplyDescribeResponse(cmd, false) : false;
        }

        protected override bool ProcessSetupResponse(string cmd)
        {
            return base.ProcessSetupResponse(cmd) ? Session.ApplySetupResponse(cmd, false) : false;
        }

        protected override bool ProcessPlayResponse(string cmd)
        {
            return base.ProcessPlayResponse(cmd) ? Session.ApplyPlayResponse(cmd, false) : false;
        }

        protected override bool ProcessGetParameterResponse(string cmd)
        {
            return base.ProcessGetParameterResponse(cmd) ? Session.ApplyGetParameterResponse(cmd, false) : false;
        }

        public override void StartReceiving(
            Action<byte[], bool> onVideo,
            Action<byte[], bool> onAudio,
            Action<byte[], bool> onMetadata,
            Action<byte[]> onRtcp,
            System.Threading.CancellationToken cancellationToken
            )
        {
            List<StreamChannel> channels = new List<StreamChannel>();

            // Configure and start start receiving data streams
            if (Session.StreamType == (RtspStreamType.VideoAndAudio)
                || Session.StreamType == (RtspStreamType.VideoOnly)
                || Session.StreamType == (RtspStreamType.VideoaAndAudioAndMetadata)
                || Session.StreamType == (RtspStreamType.VideoAndMetadata))
            {
                // Passing the H.264 start code with prependPrefix false makes the reader prefix
                // every video payload with it, which lets RtpCameraBase split the data on that
                // code.
                StreamChannel videoChannel = new StreamChannel(
                    Convert.ToByte(Session.VideoChannel), Convert.ToByte(Session.VideoRtcpChannel),
                    Session.VideoPayloadType, StreamHelpers.VideoFormatHelper.GetStartCode(VideoStreamFormats.H264), false,
                    onVideo, onRtcp);
                channels.Add(videoChannel);

                // Sent with isLast true before the reader starts, so they reach the video callback
                // ahead of any RTP data.
                onVideo(((RtspSessionOptions)Session).Sps, true);
                onVideo(((RtspSessionOptions)Session).Pps, true);
            }

            if (Session.StreamType == (RtspStreamType.VideoAndAudio)
                || Session.StreamType == (RtspStreamType.VideoaAndAudioAndMetadata)
                || Session.StreamType == (RtspStreamType.AudioOnly))
            {
                // Audio and metadata channels have no prefix and receive raw payloads.
                StreamChannel audioChannel = new StreamChannel(
                    Convert.ToByte(Session.AudioChannel), Convert.ToByte(Session.AudioRtcpChannel),
                    Session.AudioPayloadType, null, false,
                    onAudio, onRtcp);

                channels.Add(audioChannel);
            }

            if (Session.StreamType == (RtspStreamType.VideoaAndAudioAndMetadata)
                || Session.StreamType == (RtspStreamType.VideoAndMetadata))
            {
                StreamChannel metadataChannel = new StreamChannel(
                    Convert.ToByte(Session.MetadataChannel), Convert.ToByte(Session.MetadataRtcpChannel),
                    Session.MetadataPayloadType, null, false,
                    onMetadata, onRtcp);

                channels.Add(metadataChannel);
            }

            // A stream type with no matching branch, such as None, leaves the list empty and this
            // throws.
            if (channels.Count <= 0)
            {
                throw new ApplicationException("Failed to start receiving data on RTSP");
            }

            // Both streams come from separate GetStream calls; the reader writes RTCP keep-alives
            // to the second one.
            InterleavedRtpReader reader
                = new InterleavedRtpReader(
                    StreamSource.GetStream(),
                    StreamSource.GetStream(),
                    channels,
                    Session
                    );

            // Blocks until cancellation or an exception ends the loop.
            reader.ReceiveLoop(cancellationToken);
        }
    }
}
