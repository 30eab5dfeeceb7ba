/*
 * Extends a TCP RTSP video source so that each DESCRIBE and SETUP response is parsed by the base
 * first and then by StreamState, with success only when both parses succeed. After setup,
 * StartStreaming builds one channel record for video, one for audio (each only if the negotiated
 * stream type includes it) and always a keep record. It hands these records to an interleaved
 * reader on the RTSP connection's stream, which blocks until the reader returns.
 */
using System;
using TrncnfItem = PendingFrameRecord;
using System.Collections.Generic;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;

public class RtspClient4 : TcpRtspVideoSource
    {
        public RtspClient4(string userName, string password, RtspStreamType streamType, string host, int port, string path, bool isNarrow, int frameCounter, bool isIpv6Enabled)
            : base(userName, password, streamType, host, port, path, isNarrow, isIpv6Enabled)
        {
            // Stored on the stream state and later placed in the third slot of the keep record.
            StreamState.FrameCounter = frameCounter;
        }



        /// <summary>
        /// Short-circuits, so StreamState parses the media description only after the base parse
        /// succeeds.
        /// </summary>
        protected override bool ParseDescribeResponse(string response)
        {
            if (!base.ParseDescribeResponse(response)) { return false; }
            return StreamState.ParseMediaDescription(response, false);
        }



        protected override bool ParseSetupVideoResponse(string response)
        {
            if (!base.ParseSetupVideoResponse(response)) { return false; }
            return StreamState.ParseSessionTransport(response, false);
        }



        protected override bool ParseSetupAudioResponse(string response)
        {
            if (!base.ParseSetupAudioResponse(response)) { return false; }
            // Audio setup is parsed with ParseSetupResponse, while video setup uses
            // ParseSessionTransport.
            return StreamState.ParseSetupResponse(response, false);
        }



        public void StartStreaming(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, Action<byte[], bool> onKeep, System.Threading.CancellationToken token)
        {
            List<TrncnfItem> sendData = new List<TrncnfItem>();
            TrncnfItem trnKeepItem;
            // Video is included for VideoAndAudio or VideoOnly.
            if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.VideoOnly)
            {
                TrncnfItem trnItem = new TrncnfItem(
                    Convert.ToByte(StreamState.InterleavedRtpChannel),
                    Convert.ToByte(StreamState.InterleavedRtcpChannel),
                    StreamState.VideoPayloadType,
                    FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264),
                    false,
                    onVideo
                );
                sendData.Add(trnItem);
                // Requires StreamState to be an H264SdpParser2. The SPS and then the PPS reach
                // onVideo with the flag true before any packet is read, so the consumer receives
                // the parameter sets first.
                onVideo((StreamState as H264SdpParser2).SpsBytes, true);
                onVideo((StreamState as H264SdpParser2).PpsBytes, true);
            }
            if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio || StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly)
            {
                TrncnfItem trnItem = new TrncnfItem(
                    Convert.ToByte(StreamState.SetupInterleavedRtpChannel),
                    Convert.ToByte(StreamState.SetupInterleavedRtcpChannel),
                    StreamState.AudioPayloadType,
                    null,
                    false,
                    onAudio
                );
                sendData.Add(trnItem);
            }
            //keep
            trnKeepItem = new TrncnfItem(
                0,
                0,
                StreamState.FrameCounter,
                null,
                false,
                onKeep
            );
            sendData.Add(trnKeepItem);

            if (sendData.Count > 0)
            {
                // ReadFrames blocks until the token or the stream ends it.
                InterleavedStreamReader2 reader = new InterleavedStreamReader2(RtspConnection.GetStream(), sendData);
                reader.ReadFrames(token);
                return;
            }
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
