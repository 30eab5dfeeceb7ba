/*
 * Extends the TCP RTSP client so that each RTSP answer is also parsed into the shared StreamState,
 * and then reads interleaved RTP data off the same connection. Each Parse override runs the base
 * parser first and passes the response text to StreamState only when that succeeds, so a false
 * from either stops negotiation. StartStreaming needs DESCRIBE and SETUP to have run, because it
 * reads the negotiated stream type, channels and payload types from StreamState to build the
 * channel records it hands, with the connection's network stream, to the interleaved reader.
 */
using System;
using System.Collections.Generic;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Basic.RTP;
using MideDor.DevCon.Vivotek.DevCon.Primitives.Video;
using System.Threading;
// Joined: its base RtspClientBase is the built Vivotek TCP client that makes the RtspTrackParser3 state and
// reads video and audio (TcpRtspSource3, on TcpRtspSourceBase/RtspClientBase13); its channel records RTPFrameDescr =
// PendingFrameRecord (the same channel, RTCP channel, payload type, prefix, flag, callback).
using RtspClientBase = TcpRtspSource3;
using RTPFrameDescr = PendingFrameRecord;

namespace MideDor.DevCon
{
    public class RtspReceiver3 : RtspClientBase
    {
        /// <summary>
        /// The a_FrameTimeout value is kept in StreamState.FrameCounter, and StartStreaming later
        /// passes that same value as the third argument of the RTCP channel record.
        /// </summary>
        public RtspReceiver3(
            string a_address,
            string a_login,
            RtspStreamType a_streamType,
            string a_rtspMediaPath,
            int a_port,
            string a_passAes,
            bool isNarrow,
            int a_FrameTimeout,
            bool isIpv6Enabled)
            : base(a_address, a_login, a_streamType, a_rtspMediaPath, a_port, a_passAes, isNarrow, isIpv6Enabled)
        {
            StreamState.FrameCounter = a_FrameTimeout;
        }

        protected override bool ParseDescribeResponse(string a_debug)
        {
            if (!base.ParseDescribeResponse(a_debug))
                return false;
            return StreamState.ParseMediaDescription(a_debug, false);
        }

        protected override bool ParseSetupVideoResponse(string a_debug)
        {
            if (!base.ParseSetupVideoResponse(a_debug))
                return false;
            return StreamState.ParseSessionTransport(a_debug, false);
        }

        protected override bool ParseSetupAudioResponse(string a_debug)
        {
            if (!base.ParseSetupAudioResponse(a_debug))
                return false;
            return StreamState.ParseSetupResponse(a_debug, false);
        }

        public void StartStreaming(Action<byte[], bool> a_videoAction, Action<byte[], bool> a_audioAction, Action<byte[], bool> a_rtcpAction, CancellationToken a_cancel)
        {
            List<RTPFrameDescr> _descriptors = new List<RTPFrameDescr>();

            if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.VideoOnly)
            {
                // Channel numbers come from the SETUP transport, and values outside the byte range
                // make Convert.ToByte throw OverflowException. Every record built here has a null
                // prefix and a false flag.
                RTPFrameDescr _camVideo = new RTPFrameDescr(Convert.ToByte(StreamState.InterleavedRtpChannel), Convert.ToByte(StreamState.InterleavedRtcpChannel), StreamState.VideoPayloadType, null, false, a_videoAction);
                _descriptors.Add(_camVideo);
                // Configuration bytes longer than four bytes go to the video callback with the
                // flag set before any frame is read, so the consumer gets the codec setup first;
                // shorter or missing data is skipped.
                if ((StreamState as RtspTrackParser3).ConfigBytes != null && (StreamState as RtspTrackParser3).ConfigBytes.Length > 4)
                {
                    a_videoAction((StreamState as RtspTrackParser3).ConfigBytes, true);
                }
            }
            if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly)
            {
                // Audio uses the channels recorded by the audio SETUP, kept apart from the video
                // ones; VideoAndAudio passes both checks and yields both records.
                RTPFrameDescr _camAudio = new RTPFrameDescr(Convert.ToByte(StreamState.SetupInterleavedRtpChannel), Convert.ToByte(StreamState.SetupInterleavedRtcpChannel), StreamState.AudioPayloadType, null, false, a_audioAction);
                _descriptors.Add(_camAudio);

            }
            // The RTCP record is added for every stream type, on channels 0 and 0.
            RTPFrameDescr _camRtcp = new RTPFrameDescr(0, 0, StreamState.FrameCounter, null, false, a_rtcpAction);
            _descriptors.Add(_camRtcp);
            if (_descriptors.Count > 0)
            {
                InterleavedStreamReader2 _camReceive = new InterleavedStreamReader2(RtspConnection.GetStream(), _descriptors);
                _camReceive.ReadFrames(a_cancel);
            }
            else
            {
                throw new ApplicationException("Не удалось запустить прием данных по RTSP");
            }
        }
    }
}
