/*
 * Abstract base that holds the public, mutable state of one RTSP session negotiation. This state
 * covers payload types, track ids, control URLs, interleaved channels, client and server ports,
 * session id and timeout, and the requested and negotiated stream types. It has no logic of its
 * own. A subclass fills these fields from a session description and from the transport replies
 * through the four parse methods, and each method reports success as a bool. Callers set the
 * request-side fields, such as RequestedStreamType, UseTrackIds and HasConfig, before parsing and
 * read the rest afterwards.
 */
using System;
using System.CodeDom;
using System.Net.Sockets;
using Basic.Deprecated;
using MideDor.DevCon.Novus.Basic.RTP.Core;

namespace MideDor.DevCon.Novus.Cameras.RTSP
{
    public abstract class RtspParserBase2
    {
        /// <summary>
        /// Default used until ParseSdp reads a payload type from the video media line; the audio
        /// and metadata defaults below work the same way.
        /// </summary>
        public int VideoPayloadType = 96;
        public string VideoRtpChannel;
        public string VideoRtcpChannel;
        public int VideoClientRtpPort;
        public int VideoClientRtcpPort;
        public int VideoServerRtpPort;
        public int VideoServerRtcpPort;
        public int AudioClientRtpPort;
        public int AudioClientRtcpPort;
        public int AudioServerRtpPort;
        public int AudioServerRtcpPort;
        public bool AllowRedirect = true;
        public string VideoTrackId;
        /// <summary>
        /// When true, the SDP parser builds VideoTrackId, AudioTrackId and MetadataTrackId from the
        /// description; when false they are left as they were.
        /// </summary>
        public bool UseTrackIds = true;
        public int AudioPayloadType = 97;
        public string AudioTrackId;
        public int MetadataPayloadType = 69;
        public string MetadataTrackId;
        public int ProtocolVersion = 1;
        public string AudioRtpChannel;
        public string AudioRtcpChannel;
        public string MetadataRtpChannel;
        public string MetadataRtcpChannel;
        public string VideoControlUrl = "";
        public string SessionId;
        public string AudioControlUrl = "";
        public string MetadataControlUrl = "";
        public byte[] AudioDecoderConfig;
        /// <summary>
        /// When true, ParseSdp requires a config attribute in the video section and returns false
        /// without it.
        /// </summary>
        public bool HasConfig = true;
        public string TrackUri;
        /// <summary>
        /// Set by the caller; ParseSdp uses it to decide which extra media sections to look for.
        /// </summary>
        public RtspStreamType RequestedStreamType;
        /// <summary>
        /// Written by ParseSdp from the audio and metadata flags in StreamState, not copied from
        /// RequestedStreamType.
        /// </summary>
        public RtspStreamType NegotiatedStreamType;

        public MediaTrackState StreamState;

        public int SessionTimeout;
        public bool UseKeepAlive;
        public int RetryCount;

        public RtspTransportInfo Transport;
        public string MediaPort;
        public string ContentBase;
        public string Description;
        public string ServerName;
        public string Origin;
        public bool HasVideo;
        public bool HasMetadata;

        public string Range;

        public RtspParserBase2()
        {
        }

        /// <summary>
        /// Each parse method returns false when a required value is missing, and fields assigned
        /// before that point keep their new values.
        /// </summary>
        public abstract bool ParseSdp(string response, bool flag);

        public abstract bool ParseVideoTransport(string response, bool flag);

        public abstract bool ParseAudioTransport(string response, bool flag);

        public abstract bool ParseMetadataTransport(string response, bool flag);
    }
}
