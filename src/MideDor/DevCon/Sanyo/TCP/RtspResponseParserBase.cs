/*
 * Holds the state that the RTSP reply parsers share, and the four abstract parse methods a
 * subclass implements to fill it. The subclass reads the SDP body into the track ids, control
 * URLs, payload types and decoder configuration. It reads the Session and Transport headers into
 * the session id, channel numbers and port pairs. RequestedStreamType, UseTrackIds and
 * IncludeConfig are inputs that must be set before parsing. StreamType, Availability and the other
 * fields are outputs.
 */
using MideDor.DevCon.Sanyo.Basic.RTP.Core;
namespace MideDor.DevCon.Sanyo.TCP
{
    public abstract class RtspResponseParserBase
    {
        public string InterleavedStart;
        public string InterleavedEnd;
        public int ClientRtpPort;
        public int ClientRtcpPort;
        public int ServerRtpPort;
        public int ServerRtcpPort;
        public int ClientRtpPortTwo;
        public int ClientRtcpPortTwo;
        public int ServerRtpPortTwo;
        public int ServerRtcpPortTwo;
        public string VideoTrackId;
        public string AudioTrackId;
        public string MetadataTrackId;
        public string VideoInterleavedStart;
        public string VideoInterleavedEnd;
        public string MetadataInterleavedStart;
        public string MetadataInterleavedEnd;
        public string SessionId;
        public byte[] AudioConfigBytes;
        public string ReservedText1;
        public RtspStreamType RequestedStreamType;
        public RtspStreamType StreamType;
        public StreamAvailability Availability;
        /// <summary>
        /// These payload type defaults stay in place unless an SDP lookup finds a number. Audio and
        /// metadata keep them when their media line is absent.
        /// </summary>
        public int VideoPayloadType = 96;
        public int AudioPayloadType = 97;
        public int MetadataPayloadType = 69;
        public int ChannelStep = 1;
        public int SessionTimeout;
        public bool ReservedFlag1;
        public int ReservedCounter;
        public bool ReservedFlag4 = true;
        /// <summary>
        /// When false, the track id fields are not written, and whatever they held before stays.
        /// </summary>
        public bool UseTrackIds = true;
        /// <summary>
        /// The control URLs start empty. SdpResponseParser keeps a value here only if it contains
        /// "rtsp", so a relative control stays "".
        /// </summary>
        public string VideoControlUrl = "";
        public string AudioControlUrl = "";
        public string MetadataControlUrl = "";
        public bool IncludeConfig = true;
        public DigestChallenge4 DigestChallenge;
        public string VideoChannel;
        public string ContentBase;
        public string ReservedText2;
        public string ReservedText3;
        public string ReservedText4;
        public bool ReservedFlag2;
        public bool ReservedFlag3;
        public string ReservedText5;
        /// <summary>
        /// Each method takes reply text and returns false when a required field is absent;
        /// SdpResponseParser never reads the bool argument.
        /// </summary>
        public abstract bool ParseSdpMedia(string p0, bool p1);
        public abstract bool ParseSessionHeader(string p0, bool p1);
        public abstract bool ParseTransportPorts(string p0, bool p1);
        public abstract bool ParseInterleavedOnly(string p0, bool p1);
    }
}
