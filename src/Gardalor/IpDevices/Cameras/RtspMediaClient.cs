/*
 * Follows the same setup-and-stream flow as RtspConfiguredClient, but built on RtspClientBase and
 * shaped for H.264. The video channel gets H.264 frame-start bytes from StartCodeProvider. The SPS
 * and PPS from the session settings are pushed to the video handler before any RTP data.
 * StartStreaming then blocks in RtspInterleavedReader until the stream ends or fails, which shows
 * up as an exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Gardalor;

namespace Gardalor.IpDevices.Cameras
{
    public class RtspMediaClient : RtspClientBase
    {
        public RtspMediaClient(string username, string password, RtspStreamType stype, string url, int port, string defaultPass, bool axisfix, int metadataPayloadType, bool baseOption)
            : base(username, password, stype, url, port, defaultPass, axisfix, baseOption)
        {
            SessionInfo.MetadataPayloadType = metadataPayloadType;
        }

        /// <summary>
        /// The session check runs only after the base check passes, and the result is false if
        /// either one fails. The password and mount-path overrides work the same way.
        /// </summary>
        protected override bool ValidateUsername(string host)
        {
            bool result = false;
            result = base.ValidateUsername(host);
            if (result)
            {
                result = SessionInfo.CheckUsername(host,false);
            }
            return result;
        }
        protected override bool ValidatePassword(string host)
        {
            bool result = false;
            result = base.ValidatePassword(host);
            if (result)
            {
                result = SessionInfo.CheckPassword(host,false);
            }
            return result;
        }
        protected override bool ValidateMountPath(string host)
        {
            bool result = false;
            result = base.ValidateMountPath(host);
            if (result)
            {
                result = SessionInfo.CheckMountPath(host,false);
            }
            return result;
        }

        public void StartStreaming(Action<byte[], bool> videoHandler, Action<byte[], bool> audioHandler, Action<byte[], bool> metadataHandler)
        {
            List<RtpChannel> channels = new List<RtpChannel>();

            if (SessionInfo.StreamType == RtspStreamType.VideoAndAudio || SessionInfo.StreamType == RtspStreamType.VideoOnly)
            {
                // Convert.ToByte throws if a channel number does not fit in a byte. The
                // frame-start bytes become this channel's FrameStartBytes, which the reader places
                // in front of payloads.
                RtpChannel videoChannel = new RtpChannel(Convert.ToByte(SessionInfo.VideoRtpChannel), Convert.ToByte(SessionInfo.VideoRtcpChannel), SessionInfo.VideoPayloadType, StartCodeProvider.GetFrameStartBytes(VideoStreamFormats.H264), false, videoHandler);
                channels.Add(videoChannel);

                // SPS is sent before PPS, both flagged true, so the parameter sets reach the
                // handler ahead of the first H.264 slice.
                videoHandler((SessionInfo as VideoChannelSettings).Sps, true);
                videoHandler((SessionInfo as VideoChannelSettings).Pps, true);
            }
            if (SessionInfo.StreamType == RtspStreamType.VideoAndAudio || SessionInfo.StreamType == RtspStreamType.AudioOnly)
            {
                RtpChannel audioChannel = new RtpChannel(Convert.ToByte(SessionInfo.AudioRtpChannel), Convert.ToByte(SessionInfo.AudioRtcpChannel), SessionInfo.AudioPayloadType, null, false, audioHandler);
                channels.Add(audioChannel);
            }
            // This channel is added for every stream type, with channel ids 0 and 0. The reader
            // separates it from a media channel on the same id by payload type. Header extensions
            // whose type equals MetadataPayloadType also reach metadataHandler.
            RtpChannel metadataChannel = new RtpChannel(0, 0, SessionInfo.MetadataPayloadType, null, false, metadataHandler);
            channels.Add(metadataChannel);


            if (channels.Count > 0)
            {
                RtspInterleavedReader reader = new RtspInterleavedReader(RtspTransport.GetStream(), channels);
                reader.ProcessInterleavedStream();
            }
            else
                throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }


    }
}
