/*
 * Parses the text of RTSP responses into fields of the base parser, and builds
 * digest-authentication values from a server challenge. ParseDescribeResponse reads the SDP text
 * section by section (video, then audio, then metadata), narrowing the working text as it goes. It
 * records payload types, track ids and control URLs, packs the audio codec into a byte blob, and
 * sets the presence flags and DetectedStreamType from what it found. The three transport parsers
 * each handle one SETUP reply (video, audio, metadata) and store channel or port numbers.
 * DigestAuthChallenge takes realm, nonce and qop from the challenge header and makes a random
 * client nonce.
 */
using System;
using System.Text.RegularExpressions;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System.IO;
using Basic.Deprecated;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using SdpParser = StreamHelpers.SdpParser;
using Logger = StreamHelpers.Logger;

namespace CameraStreaming
{
    /// <summary>
    /// Fills the fields inherited from RtspResponseParserBase, so the later RTSP requests can use
    /// them. Every numeric field is read with int.Parse, so a non-numeric value throws instead of
    /// returning false.
    /// </summary>
    public class DescribeResponseParser : RtspResponseParserBase
    {
        public DescribeResponseParser()
            : base()
        {
        }

        /// <summary>
        /// Returns false only when the video media line has no payload type after RTP/AVP. A
        /// missing audio or metadata section is logged and recorded in StreamPresence, and the
        /// method still returns true.
        /// </summary>
        public override bool ParseDescribeResponse(string SDP, bool receiveAudio)
        {
            // The input is cloned and CR and LF are replaced with '%', so every line end becomes
            // one stop character for the extractions below; "a=control:track1\r\n" becomes
            // "a=control:track1%%".
            string sdp = (string)SDP.Clone();

            sdp = sdp.Replace("\r", "%");
            sdp = sdp.Replace("\n", "%");

            string pt1 = string.Empty;
            string pt2 = string.Empty;
            string val = string.Empty;

            // Content-Base is taken from the full response before any narrowing. It is assigned
            // only when it is non-empty, so an earlier ContentBase value is kept.
            string control = TextParser.ExtractBetweenChars(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            if (!string.IsNullOrEmpty(control))
            {
                base.ContentBase = control;
            }


            // The pattern allows optional whitespace around '=', so both "m=video" and "m = video"
            // match. After this, sdp holds only the text that follows the video media line, and
            // every later search runs on that narrowed text.
            Regex regEx = new Regex("m\\s?=\\s?video");
            Match match = regEx.Match(sdp);
            sdp = TextParser.ExtractBetweenChars(sdp, match.Value, new char[] { ' ' }, new char[0]);
            base.FirstTrackId = TextParser.ExtractBetweenChars(sdp, "0", new char[] { ' ' }, new char[] { ' ' });//ID rtsp-track-first
            // Reads the payload type after RTP/AVP, up to a space, '%' or '?'; "m=video 0 RTP/AVP
            // 96%" gives "96".
            pt1 = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(pt1))
            {
                base.VideoPayloadType = int.Parse(pt1);// video pt number
            }
            else
            {
                // Returning here leaves ContentBase set but no video fields or presence flags
                // updated.
                return false;
            }

            if (base.UseTrackIds)
            {
                // With key "trac" and start char 'k', "a=control:track1%" yields "1", so the id
                // becomes "track1". An empty result leaves just "track", which triggers the
                // videoID= form below.
                base.VideoTrackId = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });//video trackid
                if (base.VideoTrackId == "track")
                {
                    base.VideoTrackId = "videoID=" + TextParser.ExtractBetweenChars(sdp, "videoID", new char[] { '=' }, new char[] { '%', '?' });
                }
            }
            base.VideoControlUrl = TextParser.ExtractBetweenChars(sdp, "control", new char[] { ':' }, new char[] { '%' });
            // A control value is kept only when it contains "rtsp". A relative value such as
            // "track1" becomes empty, so callers must build the URL from ContentBase and the track
            // id.
            base.VideoControlUrl = base.VideoControlUrl.Contains("rtsp") ? base.VideoControlUrl : "";



            // Presence is reset first so flags from a previous DESCRIBE do not survive. Video is
            // then marked present because a payload type was found above.
            this.StreamPresence.Reset();
            this.StreamPresence.HasVideo = true;

            // The audio section is read only when the requested StreamType includes audio. The
            // search runs in the text after the video line, so an audio line placed before it is
            // not seen.
            if (StreamType == NetworkStreamType.AudioOnly
                || StreamType == NetworkStreamType.VideoAndAudio
                || StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
            {
                Regex regEx2 = new Regex("m\\s?=\\s?audio");
                match = regEx2.Match(sdp);
                if (!string.IsNullOrEmpty(match.Value))
                {
                    // sdp is narrowed again to the text after the audio media line. The metadata
                    // block below works on this shorter text.
                    sdp = TextParser.ExtractBetweenChars(sdp, match.Value, new char[] { ' ' }, new char[0]);
                    pt2 = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                    if (!string.IsNullOrEmpty(pt2))
                    {


                        base.AudioPayloadType = int.Parse(pt2);

                        if (base.UseTrackIds)
                        {
                            base.AudioTrackId = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });//audio trackid
                            if (base.AudioTrackId == "track")
                            {
                                base.AudioTrackId = "audioID=" + TextParser.ExtractBetweenChars(sdp, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                            }
                        }
                        base.AudioControlUrl = TextParser.ExtractBetweenChars(sdp, "control", new char[] { ':' }, new char[] { '%' });
                        base.AudioControlUrl = base.AudioControlUrl.Contains("rtsp") ? base.AudioControlUrl : "";

                        // Codec names are matched in lower case. temp is the text after "rtpmap"
                        // between a space and '/', so "a=rtpmap:97 MPEG4-GENERIC/16000" gives
                        // "mpeg4-generic", which selects AAC.
                        string sdp1 = sdp.ToLower();

                        string temp = TextParser.ExtractBetweenChars(sdp1, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                        // The codec blob is a 4-byte length written by BinaryWriter, then the
                        // UTF-8 codec name, then optional parameter bytes with no length prefix.
                        // For AAC that is 03 00 00 00, then 'A' 'A' 'C', then the mode text. The
                        // length counts chars, which equals bytes only for single-byte names.
                        MemoryStream memStream = new MemoryStream();
                        BinaryWriter bw = new BinaryWriter(memStream);
                        string dataStr = string.Empty;

                        // The order of these tests decides the codec when several substrings could
                        // match; "mpeg" is checked first, then "726", "amr", "g7231", "pcma" and
                        // "pcmu".
                        if (temp.Contains("mpeg"))
                        {
                            dataStr = EncodingFormats.AAC.ToString();
                            // For AAC, the text after "mode" between ';' and the line end is
                            // appended as raw bytes after the name.
                            string mode = TextParser.ExtractBetweenChars(sdp1, "mode", new char[] { ';' }, new char[] { '%' });
                            bw.Write(dataStr.Length);
                            bw.Write(Encoding.UTF8.GetBytes(dataStr));
                            bw.Write(Encoding.UTF8.GetBytes(mode));
                        }
                        else
                        {
                            if (temp.Contains("726"))
                            {
                                dataStr = EncodingFormats.ADPCM.ToString();
                                // The G.726 variant is read between '-' and '/', so "g726-32/8000"
                                // appends "32" after the ADPCM name.
                                string g726 = TextParser.ExtractBetweenChars(sdp1, "726", new char[] { '-' }, new char[] { '/' });

                                bw.Write(dataStr.Length);
                                bw.Write(Encoding.UTF8.GetBytes(dataStr));
                                bw.Write(Encoding.UTF8.GetBytes(g726));
                            }
                            else
                            {
                                if (temp.Contains("amr"))
                                {
                                    dataStr = EncodingFormats.AMR.ToString();
                                    bw.Write(dataStr.Length);
                                    bw.Write(Encoding.UTF8.GetBytes(dataStr));
                                }
                                else
                                {
                                    if (temp.Contains("g7231"))
                                    {
                                        dataStr = EncodingFormats.G723.ToString();
                                        bw.Write(dataStr.Length);
                                        bw.Write(Encoding.UTF8.GetBytes(dataStr));
                                    }
                                    else
                                    {
                                        if (temp.Contains("pcma"))
                                        {
                                            dataStr = EncodingFormats.G711_A.ToString();
                                            bw.Write(dataStr.Length);
                                            bw.Write(Encoding.UTF8.GetBytes(dataStr));
                                        }
                                        else
                                        {
                                            if (temp.Contains("pcmu"))
                                            {
                                                dataStr = EncodingFormats.G711_U.ToString();
                                                bw.Write(dataStr.Length);
                                                bw.Write(Encoding.UTF8.GetBytes(dataStr));
                                            }
                                            else
                                            {
                                                // An unknown codec still produces a blob, holding
                                                // the NonSoundEncoding name, and HasAudio is still
                                                // set to true below.
                                                Logger.Warning("Macroscop does not support codec type " + temp);
                                                dataStr = EncodingFormats.NonSoundEncoding.ToString();
                                                bw.Write(dataStr.Length);
                                                bw.Write(Encoding.UTF8.GetBytes(dataStr));
                                            }

                                        }

                                    }

                                }
                            }
                        }

                        // The writer leaves the stream position at the end, so it is rewound
                        // before the whole content is copied into AudioCodecInfo in one Read call.
                        this.AudioCodecInfo = new byte[(int)memStream.Length];
                        memStream.Seek(0, SeekOrigin.Begin);
                        memStream.Read(this.AudioCodecInfo, 0, (int)memStream.Length);
                        bw.Close();
                        memStream.Close();
                        this.StreamPresence.HasAudio = true;


                    }else
                    {
                        this.StreamPresence.HasAudio = false;
                        Logger.Info("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                    }
                }
                else
                {
                    this.StreamPresence.HasAudio = false;
                    Logger.Info("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                }
            }

            if (StreamType == NetworkStreamType.MetadataOnly
                || StreamType == NetworkStreamType.VideoAndMetadata
                || StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
            {
                // The metadata section is located by first skipping past the audio media line and
                // then past the next "m=" line, so this expects the metadata media line to follow
                // the audio one.
                Regex regEx3 = new Regex("m\\s?=\\s?audio");
                match = regEx3.Match(sdp);
                sdp = TextParser.ExtractBetweenChars(sdp, match.Value, new char[] { ' ' }, new char[0]); //begin
                sdp = TextParser.ExtractBetweenChars(sdp, "m=", new char[] { ' ' }, new char[0]);
                val = TextParser.ExtractBetweenChars(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(val))
                {
                    // As for video and audio, a non-numeric payload type makes int.Parse throw.
                    this.MetadataPayloadType = int.Parse(val);


                    if (base.UseTrackIds)
                    {
                        // Unlike video and audio, there is no fallback id form here, so an empty
                        // result leaves MetadataTrackId as "track".
                        this.MetadataTrackId = "track" + TextParser.ExtractBetweenChars(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }
                    this.MetadataControlUrl = TextParser.ExtractBetweenChars(sdp, "control", new char[] { ':' }, new char[] { '%' });
                    this.MetadataControlUrl = this.MetadataControlUrl.Contains("rtsp") ? this.MetadataControlUrl : "";

                    this.StreamPresence.HasMetadata = true;
                }
                else
                {
                    this.StreamPresence.HasMetadata = false;
                    Logger.Info("The RTP message does not have information for metadata.Perhaps the device does not support metadata.");
                }


            }

            // For a video-only request, audio and metadata are forced off whatever the SDP
            // contains.
            if (StreamType == NetworkStreamType.VideoOnly)
            {

                this.StreamPresence.HasAudio = false;
                this.StreamPresence.HasMetadata = false;

            }


            // The flags are mapped to DetectedStreamType. A combination not listed here leaves
            // DetectedStreamType as it was before the call.
            if (this.StreamPresence.HasVideo == true && this.StreamPresence.HasAudio == true && this.StreamPresence.HasMetadata == true)
            { //video&sound&metadata

                DetectedStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;

            }
            else if (this.StreamPresence.HasVideo == true && this.StreamPresence.HasAudio == true && this.StreamPresence.HasMetadata == false)
            { //video&sound

                DetectedStreamType = NetworkStreamType.VideoAndAudio;

            }
            else if (this.StreamPresence.HasVideo == true && this.StreamPresence.HasAudio == false && this.StreamPresence.HasMetadata == true)
            { //video&metadata

                DetectedStreamType = NetworkStreamType.VideoAndMetadata;

            }
            else if (this.StreamPresence.HasVideo == true && this.StreamPresence.HasAudio == false && this.StreamPresence.HasMetadata == false)
            { //video

                DetectedStreamType = NetworkStreamType.VideoOnly;

            }
            else if (this.StreamPresence.HasVideo == false && this.StreamPresence.HasAudio == false && this.StreamPresence.HasMetadata == true)
            { //metadata

                DetectedStreamType = NetworkStreamType.MetadataOnly;

            }
            else if (this.StreamPresence.HasVideo == false && this.StreamPresence.HasAudio == true && this.StreamPresence.HasMetadata == false)
            { //sound

                DetectedStreamType = NetworkStreamType.AudioOnly;

            }

            return true;
        }

        /// <summary>
        /// Handles the reply to the video SETUP. It returns false when the Session id is missing,
        /// or when neither an interleaved pair nor a client_port pair is present.
        /// </summary>
        public override bool ParseSessionResponse(string lineParam, bool bRequest)
        {
            string val;

            val = TextParser.ExtractBetweenChars(lineParam, "timeout", new char[] { '=' }, new char[0]);
            // With no timeout attribute the session timeout defaults to 15. The value is read from
            // after '=' to the end of the line text, so any trailing text would make int.Parse
            // throw.
            if (string.IsNullOrEmpty(val)) this.SessionTimeout = 15;
            else
            {
                this.SessionTimeout = int.Parse(val);
            }

            base.SessionId = TextParser.ExtractBetweenChars(lineParam, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

            if (string.IsNullOrEmpty(base.SessionId))
            {
                return false;
            }

            // For "interleaved=0-1" the RTP channel is "0" and the RTCP channel is "1". For UDP
            // transport the client_port pair, such as "client_port=5000-5001", fills the same
            // fields instead.
            base.VideoInterleavedRtp = TextParser.ExtractBetweenChars(lineParam, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(base.VideoInterleavedRtp))
            {
                base.VideoInterleavedRtp = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(base.VideoInterleavedRtp))
                {
                    return false;
                }
            }
            base.VideoInterleavedRtcp = TextParser.ExtractBetweenChars(lineParam, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(base.VideoInterleavedRtcp))
            {
                base.VideoInterleavedRtcp = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(base.VideoInterleavedRtcp))
                {
                    return false;
                }
            }




            // The numeric ports are set only when present, so with interleaved transport the
            // client and server port fields keep their earlier values.
            val = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(val))
            {
                base.VideoClientRtpPort = int.Parse(val);
            }
            val = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(val))
            {
                base.VideoClientRtcpPort = int.Parse(val);
            }


            val = TextParser.ExtractBetweenChars(lineParam, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(val))
            {
                base.VideoServerRtpPort = int.Parse(val);
            }
            val = TextParser.ExtractBetweenChars(lineParam, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(val))
            {
                // The server RTCP port is written through this rather than base. It is the same
                // inherited member unless a derived class hides it.
                this.VideoServerRtcpPort = int.Parse(val);
            }


            return true;
        }


        /// <summary>
        /// Does for the audio SETUP reply what ParseSessionResponse does for video, without
        /// touching the session id or timeout. It fails only when no channel pair can be found.
        /// </summary>
        public override bool ParseTransportHeader(string lineParam, bool bRequest)
        {
            this.AudioInterleavedRtp = TextParser.ExtractBetweenChars(lineParam, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.AudioInterleavedRtp))
            {
                this.AudioInterleavedRtp = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(this.AudioInterleavedRtp))
                {
                    return false;
                }
            }
            this.AudioInterleavedRtcp = TextParser.ExtractBetweenChars(lineParam, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.AudioInterleavedRtcp))
            {
                this.AudioInterleavedRtcp = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(this.AudioInterleavedRtcp))
                {
                    return false;
                }
            }



            string val = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(val))
            {
                this.AudioClientRtpPort = int.Parse(val);
            }
            val = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(val))
            {
                this.AudioClientRtcpPort = int.Parse(val);
            }


            val = TextParser.ExtractBetweenChars(lineParam, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(val))
            {
                this.AudioServerRtpPort = int.Parse(val);
            }
            val = TextParser.ExtractBetweenChars(lineParam, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(val))
            {
                this.AudioServerRtcpPort = int.Parse(val);
            }

            return true;
        }

        /// <summary>
        /// Metadata SETUP handling stores only the channel pair, falling back to client_port, and
        /// reads no numeric ports.
        /// </summary>
        public override bool ParseInterleavedChannels(string lineParam, bool bRequest)
        {
            this.MetadataInterleavedRtp = TextParser.ExtractBetweenChars(lineParam, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.MetadataInterleavedRtp))
            {
                this.MetadataInterleavedRtp = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(this.MetadataInterleavedRtp))
                {
                    return false;
                }
            }
            this.MetadataInterleavedRtcp = TextParser.ExtractBetweenChars(lineParam, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.MetadataInterleavedRtcp))
            {
                this.MetadataInterleavedRtcp = TextParser.ExtractBetweenChars(lineParam, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(this.MetadataInterleavedRtcp))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Holds the values needed for an HTTP digest response (RFC 2617) to a server's
    /// WWW-Authenticate challenge, for the given request URI.
    /// </summary>
    public class DigestAuthChallenge
    {
        public string Realm;
        public string Nonce;
        public string Uri;
        public string Qop;
        public string CNonce;
        public string NonceCount;

        public DigestAuthChallenge(string sAuthenticate, string uri)
        {
            // Realm and nonce are taken from inside their double quotes. If a key is absent, the
            // field gets whatever ExtractBetweenChars returns for a missing key.
            this.Realm = TextParser.ExtractBetweenChars(sAuthenticate, "realm=", new char[] { '"' }, new char[] { '"' });
            this.Nonce = TextParser.ExtractBetweenChars(sAuthenticate, "nonce=", new char[] { '"' }, new char[] { '"' });

            // Qop is read only when the challenge mentions it, so otherwise it stays null. The
            // value ends at a quote or a comma, so "auth,auth-int" gives "auth".
            if (sAuthenticate.Contains("qop"))
            {
                this.Qop = TextParser.ExtractBetweenChars(sAuthenticate, "qop=", new char[] { '"' }, new char[] { '"', ',' });
            }
            this.Uri = uri;
            // The nonce count is fixed at the first use, written as 8 hex digits.
            this.NonceCount = "00000001";

            byte[] randomPart1 = new byte[16];
            byte[] randomPart2 = new byte[16];
            byte[] randomPart3 = new byte[16];
            RandomNumberGenerator.Create().GetBytes(randomPart1);
            RandomNumberGenerator.Create().GetBytes(randomPart2);
            RandomNumberGenerator.Create().GetBytes(randomPart3);
            // Each random buffer contributes only its first 4 bytes, as an Int32 formatted in hex
            // with at least 2 digits. For example, 26 gives "1a" and a negative value gives 8
            // digits, so the cnonce is 6 to 24 hex characters long.
            this.CNonce = BitConverter.ToInt32(randomPart1, 0).ToString("x2") + BitConverter.ToInt32(randomPart2, 0).ToString("x2") + BitConverter.ToInt32(randomPart3, 0).ToString("x2");
        }


    }
}
