/*
 * Receives RTSP media over the client's TCP connection, with an RtspSessionParser6 as the shared
 * session state. Each response-parse override runs the base parser first and, only if that
 * succeeds, lets the session state parse the same text. StartReceiving then reads the resolved
 * stream type, interleaved channel numbers and payload types from that state, so it relies on the
 * parse steps having filled them in. It builds one StreamChunk per media kind that the type
 * includes and passes the list, with the connection stream, to InterleavedRtpReceiver.
 */
using System;
using System.Collections.Generic;

using MideDor.DevCon.Caldabex.Basic.RTP.RTP.Net;
using MideDor.DevCon.Caldabex.Basic.RTP;
using System.Threading;

namespace MideDor.DevCon.Caldabex.Basic.RTP.RTP
{
    public class RtspStreamSource3 : RtspClient
    {
        /// <summary>
        /// Forwards the connection settings to the base client and stores the remaining flags and
        /// strings on a new session state.
        /// </summary>
        public RtspStreamSource3(string address, string userName, Core.RtspStreamType streamType, string host, int port, string path, bool multiCast, bool multiChannel, bool gb28181, bool useUdp, bool allowIndex, bool rtcp, bool receiveAlarm)
            : base(address, userName, streamType, host, port, path, multiCast, receiveAlarm)
        {
            // The session state must be created first because every following line writes to it.
            this.SessionState = new RtspSessionParser6();

            this.SessionState.HasAudio = false;
            this.SessionState.AudioEncoding = address;
            this.SessionState.MetadataEncoding = userName;
            this.SessionState.IsRtcpEnabled = multiChannel;
            this.SessionState.UseConfig = rtcp;
            this.SessionState.UseRtcp = useUdp;
            this.SessionState.StreamType = streamType;
            this.SessionState.HasMetadata = gb28181;
            // Starts with no tracks selected.
            this.SessionState.Tracks = default(TrackFlags);
            this.SessionState.AllowIndex = allowIndex;

            this.SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", host, port, this.StreamPath);            
        }

        /// <summary>
        /// Adds nothing to the base check and returns its result unchanged.
        /// </summary>
        protected override bool ParseOptionsResponse(string streamSetupString)
        {
            if (!base.ParseOptionsResponse(streamSetupString))
                return false;                 
            return true;              
        }
        /// <summary>
        /// A false result from the base parser stops here, so the session state never sees a
        /// response the base rejected.
        /// </summary>
        protected override bool ParseDescribeResponse(string responseSetupString)
        {
            if (!base.ParseDescribeResponse(responseSetupString))
                return false;
            return this.SessionState.ParseDescribe(responseSetupString, false);
        }

        /// <summary>
        /// Same two-step order as the describe parse: base first, then the session state parser
        /// with the same text.
        /// </summary>
        protected override bool ParseSetupVideoResponse(string stale)
        {
            if (!base.ParseSetupVideoResponse(stale))
                return false;
            return this.SessionState.ParseSetupVideo(stale, false);
            
        }

        /// <summary>
        /// The audio setup reply is parsed by the session state only after the base accepts it.
        /// </summary>
        protected override bool ParseSetupAudioResponse(string r)
        {
            if (!base.ParseSetupAudioResponse(r))
                return false;          
            return this.SessionState.ParseSetupAudio(r, false);
        }
        /// <summary>
        /// The metadata setup reply follows the same base-then-session-state order.
        /// </summary>
        protected override bool ParseSetupMetadataResponse(string r)
        {
            if (!base.ParseSetupMetadataResponse(r))
                return false;              
            return this.SessionState.ParseSetupMetadata(r, false);
        }

        /// <summary>
        /// Сформировать список данных сессии по заданным заранее параметрам
        /// </summary>
        public override void StartReceiving(System.Action<byte[], bool> videoData, System.Action<byte[], bool> audioData, System.Action<byte[], bool> metadata, System.Action<byte[]> headerData, CancellationToken cancellationToken)
        {
            // Gets one entry per media kind chosen below, and may stay empty.
            List<StreamChunk> sessionData = new List<StreamChunk>();
          

            //видеопоток и/или
            if (this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoAndAudio
                || this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoOnly
                || this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoaAndAudioAndMetadata
                || this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoAndMetadata)
            {

                // The video chunk is the only one given frame start bytes, here those for the JPEG
                // format.
                StreamChunk videoPacket = new StreamChunk
                (
                   Convert.ToByte(this.SessionState.AudioInterleavedStart),
                   Convert.ToByte(this.SessionState.AudioInterleavedEnd),

                   this.SessionState.VideoPayloadType,

                   FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.JPEG),

                   false,

                   videoData,
                   headerData
                );

                sessionData.Add(videoPacket);

                // Both header blocks go to the video callback, flagged true, before any frames
                // arrive. The cast depends on SessionState still holding the RtspSessionParser6
                // set in the constructor.
                videoData((this.SessionState as RtspSessionParser6).VideoHeaderBytes, true);
                videoData((this.SessionState as RtspSessionParser6).AudioHeaderBytes, true);         
            }

            if (this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoAndAudio
                || this.SessionState.ResolvedStreamType == Core.RtspStreamType.AudioOnly)
            {
                // Audio gets no start bytes (null), so only its channel range and payload type
                // describe it.
                StreamChunk audioPacket = new StreamChunk
                (
                   Convert.ToByte(this.SessionState.VideoInterleavedStart),
                   Convert.ToByte(this.SessionState.VideoInterleavedEnd),

                   this.SessionState.AudioPayloadType,

                   null,
                   false,

                   audioData,
                   headerData
                );

                sessionData.Add(audioPacket);
            }

            if (this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoaAndAudioAndMetadata
                || this.SessionState.ResolvedStreamType == Core.RtspStreamType.VideoAndMetadata)
            {
                // The metadata chunk is built like the audio one, with its own channel range,
                // payload type and callback.
                StreamChunk metadataPacket = new StreamChunk
                (
                   Convert.ToByte(this.SessionState.MetadataInterleavedStart),
                   Convert.ToByte(this.SessionState.MetadataInterleavedEnd),

                   this.SessionState.MetadataPayloadType,

                   null,
                   false,

                   metadata,
                   headerData
                );

                sessionData.Add(metadataPacket);
            }

            // The list is empty when the resolved type matches none of the values checked above.
            if (sessionData.Count > 0)
            {
                // The same network stream is passed for both stream arguments.
                InterleavedRtpReceiver _session = new InterleavedRtpReceiver(this.Client.GetStream(), this.Client.GetStream(), sessionData, this.SessionState);

                //использовать токен отмены
                _session.ReceiveFrames(cancellationToken);

                // Reached only after ReceiveFrames returns.
                return;
            }
            else
            {
                //нет источников
                throw new ApplicationException("Не удалось запустить прием данных по RTSP");
            }
        }
    }
  
}
