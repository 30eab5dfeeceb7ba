/*
 * Parses the session description and the transport replies by cutting substrings out around fixed
 * keys with TextParser.ExtractBetweenChars, then stores the results in the inherited fields.
 * ParseSdp turns line ends into '%' markers and reads the video section first. Depending on
 * RequestedStreamType it then hands a narrowed text to ParseAudioMedia and passes that method's
 * returned text on to ParseMetadataMedia, so the metadata search starts where the audio search
 * left off. The three transport methods share the channel and port helpers, and a channel falls
 * back to client_port when no interleaved pair is present.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Basic.Deprecated;
using MideDor.DevCon.Novus.Basic.RTP.Core;

namespace MideDor.DevCon.Novus.Cameras.RTSP
{
    public class RtspSessionParser : RtspParserBase2
    {
        private const string NoAudioMessage = "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.";
        private const string NoMetadataMessage = "В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.";
        private const string AudioMediaPattern = "m\\s?=\\s?audio";

        public byte[] ConfigBytes;

        public RtspSessionParser()
        {
        }

        public override bool ParseSdp(string response, bool flag)
        {
            // SDP line ends become '%' so the end-char sets below can stop at a line boundary;
            // "a=control:trackID=1\r\n" becomes "a=control:trackID=1%%".
            string text = response.Replace("\r", "%").Replace("\n", "%");

            // Only a non-empty Content-Base replaces the stored value, so a value from an earlier
            // parse survives a reply without one.
            string contentBase = TextParser.ExtractBetweenChars(text, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
            if (!string.IsNullOrEmpty(contentBase))
                ContentBase = contentBase;

            Match videoMedia = Regex.Match(text, "m\\s?=\\s?video");
            text = TextParser.ExtractBetweenChars(text, videoMedia.Value, new[] { ' ' }, new char[0]);
            MediaPort = TextParser.ExtractBetweenChars(text, "0", new[] { ' ' }, new[] { ' ' });

            // Reads the token after "RTP/AVP " up to '%', '?' or a space, so "m=video 0 RTP/AVP
            // 96%" gives "96"; int.Parse throws if that token is not numeric.
            string payload = TextParser.ExtractBetweenChars(text, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (string.IsNullOrEmpty(payload))
                return false;
            VideoPayloadType = int.Parse(payload);

            if (UseTrackIds)
            {
                // With "a=control:trackID=1%", the extracted part is appended to "track"; a result
                // of exactly "track" means nothing was found, so the videoID= form is tried
                // instead.
                VideoTrackId = "track" + TextParser.ExtractBetweenChars(text, "trac", new[] { 'k' }, new[] { '%', '?' });
                if (VideoTrackId == "track")
                    VideoTrackId = "videoID=" + TextParser.ExtractBetweenChars(text, "videoID", new[] { '=' }, new[] { '%', '?' });
            }

            // Only absolute URLs that contain "rtsp" are kept; a relative control value yields "".
            VideoControlUrl = ReadControlUrl(text);

            if (HasConfig)
            {
                // The value stops at the first separator or line end and is upper-cased because
                // HexDigitValue only recognises 'A' to 'F'.
                string config = TextParser.ExtractBetweenChars(text, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
                if (config == string.Empty)
                    return false;
                ConfigBytes = HexToBytes(config.ToUpper());
            }

            // Clears the flags before the audio and metadata steps set them, so results from a
            // previous description cannot carry over.
            StreamState.Reset();

            if (RequestedStreamType == RtspStreamType.AudioOnly
                || RequestedStreamType == RtspStreamType.VideoAndAudio
                || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                // The returned text is narrowed to the audio section, or is unchanged when no
                // audio line exists, and metadata parsing continues from it.
                text = ParseAudioMedia(text);
            }

            if (RequestedStreamType == RtspStreamType.MetadataOnly
                || RequestedStreamType == RtspStreamType.VideoAndMetadata
                || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                ParseMetadataMedia(text);
            }

            if (RequestedStreamType == RtspStreamType.VideoOnly)
            {
                StreamState.HasAudio = false;
                StreamState.HasMetadata = false;
            }

            // Video is always assumed present; for example, a request for AudioOnly with an audio
            // section found yields VideoAndAudio.
            if (StreamState.HasMetadata && StreamState.HasAudio)
                NegotiatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            else if (StreamState.HasMetadata)
                NegotiatedStreamType = RtspStreamType.VideoAndMetadata;
            else if (StreamState.HasAudio)
                NegotiatedStreamType = RtspStreamType.VideoAndAudio;
            else
                NegotiatedStreamType = RtspStreamType.VideoOnly;

            return true;
        }

        public override bool ParseVideoTransport(string response, bool flag)
        {
            string timeout = TextParser.ExtractBetweenChars(response, "timeout", new[] { '=' }, new char[0]);
            // A missing timeout parameter gives a default of 15; the value is stored even if the
            // session check below then fails.
            SessionTimeout = string.IsNullOrEmpty(timeout) ? 15 : int.Parse(timeout);

            // The Session value runs up to ';' or the line end, so "Session: 1234;timeout=60"
            // keeps the timeout out of the id.
            SessionId = TextParser.ExtractBetweenChars(response, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionId))
                return false;

            // From "interleaved=0-1" the RTP channel is "0" and the RTCP channel is "1"; without
            // interleaved, the client_port pair is used.
            VideoRtpChannel = ReadChannelStart(response);
            if (string.IsNullOrEmpty(VideoRtpChannel))
                return false;

            VideoRtcpChannel = ReadChannelEnd(response);
            if (string.IsNullOrEmpty(VideoRtcpChannel))
                return false;

            // Each port keeps its current value when the key is absent; "client_port=5000-5001"
            // gives 5000 and 5001.
            VideoClientRtpPort = ReadPort(response, "client_port", new[] { '=' }, new[] { '-' }, VideoClientRtpPort);
            VideoClientRtcpPort = ReadPort(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' }, VideoClientRtcpPort);
            VideoServerRtpPort = ReadPort(response, "server_port", new[] { '=' }, new[] { '-' }, VideoServerRtpPort);
            VideoServerRtcpPort = ReadPort(response, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' }, VideoServerRtcpPort);
            return true;
        }

        public override bool ParseAudioTransport(string response, bool flag)
        {
            AudioRtpChannel = ReadChannelStart(response);
            if (string.IsNullOrEmpty(AudioRtpChannel))
                return false;

            AudioRtcpChannel = ReadChannelEnd(response);
            if (string.IsNullOrEmpty(AudioRtcpChannel))
                return false;

            AudioClientRtpPort = ReadPort(response, "client_port", new[] { '=' }, new[] { '-' }, AudioClientRtpPort);
            AudioClientRtcpPort = ReadPort(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' }, AudioClientRtcpPort);
            AudioServerRtpPort = ReadPort(response, "server_port", new[] { '=' }, new[] { '-' }, AudioServerRtpPort);
            AudioServerRtcpPort = ReadPort(response, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' }, AudioServerRtcpPort);
            return true;
        }

        /// <summary>
        /// Only the channel pair is read for metadata; no ports are parsed.
        /// </summary>
        public override bool ParseMetadataTransport(string response, bool flag)
        {
            MetadataRtpChannel = ReadChannelStart(response);
            if (string.IsNullOrEmpty(MetadataRtpChannel))
                return false;

            MetadataRtcpChannel = ReadChannelEnd(response);
            if (string.IsNullOrEmpty(MetadataRtcpChannel))
                return false;

            return true;
        }

        /// <summary>
        /// Fills the audio fields and sets HasAudio, or clears HasAudio and logs a warning when
        /// there is no audio line or no payload type.
        /// </summary>
        private string ParseAudioMedia(string text)
        {
            Match audioMedia = Regex.Match(text, AudioMediaPattern);
            if (string.IsNullOrEmpty(audioMedia.Value))
            {
                StreamState.HasAudio = false;
                Logger.Warn(NoAudioMessage);
                return text;
            }

            text = TextParser.ExtractBetweenChars(text, audioMedia.Value, new[] { ' ' }, new char[0]);
            string payload = TextParser.ExtractBetweenChars(text, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (string.IsNullOrEmpty(payload))
            {
                StreamState.HasAudio = false;
                Logger.Warn(NoAudioMessage);
                return text;
            }

            AudioPayloadType = int.Parse(payload);
            if (UseTrackIds)
            {
                AudioTrackId = "track" + TextParser.ExtractBetweenChars(text, "trac", new[] { 'k' }, new[] { '%', '?' });
                if (AudioTrackId == "track")
                    AudioTrackId = "audioID=" + TextParser.ExtractBetweenChars(text, "audioID", new[] { '=' }, new[] { '%', '?' });
            }

            AudioControlUrl = ReadControlUrl(text);
            // Lower-cased so codec detection in BuildAudioDecoderConfig can match names regardless
            // of case.
            AudioDecoderConfig = BuildAudioDecoderConfig(text.ToLower());
            StreamState.HasAudio = true;
            return text;
        }

        /// <summary>
        /// Skips past the audio marker, then to the next "m=" line, and takes that section as the
        /// metadata section.
        /// </summary>
        private void ParseMetadataMedia(string text)
        {
            Match audioMedia = Regex.Match(text, AudioMediaPattern);
            text = TextParser.ExtractBetweenChars(text, audioMedia.Value, new[] { ' ' }, new char[0]);
            text = TextParser.ExtractBetweenChars(text, "m=", new[] { ' ' }, new char[0]);

            string payload = TextParser.ExtractBetweenChars(text, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (string.IsNullOrEmpty(payload))
            {
                StreamState.HasMetadata = false;
                Logger.Warn(NoMetadataMessage);
                return;
            }

            MetadataPayloadType = int.Parse(payload);
            if (UseTrackIds)
                MetadataTrackId = "track" + TextParser.ExtractBetweenChars(text, "trac", new[] { 'k' }, new[] { '%', '?' });

            MetadataControlUrl = ReadControlUrl(text);
            StreamState.HasMetadata = true;
        }

        /// <summary>
        /// Builds a blob that starts with the codec name, taken from rtpmap between the space and
        /// '/'; AAC and G726 also get their mode or bitrate bytes appended without a length prefix.
        /// </summary>
        private static byte[] BuildAudioDecoderConfig(string lowerText)
        {
            string codec = TextParser.ExtractBetweenChars(lowerText, "rtpmap", new[] { ' ' }, new[] { '/' });

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Checked in this order; an empty or unrecognised codec name falls through to
                // G711.
                if (codec.Contains("mpeg"))
                {
                    string mode = TextParser.ExtractBetweenChars(lowerText, "mode", new[] { ';' }, new[] { '%' });
                    WriteFormat(writer, EncodingFormats.AAC.ToString());
                    writer.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (codec.Contains("726"))
                {
                    // For "g726-32/8000" this yields "32".
                    string bitrate = TextParser.ExtractBetweenChars(lowerText, "726", new[] { '-' }, new[] { '/' });
                    WriteFormat(writer, EncodingFormats.G726.ToString());
                    writer.Write(Encoding.UTF8.GetBytes(bitrate));
                }
                else if (codec.Contains("amr"))
                {
                    WriteFormat(writer, EncodingFormats.AMR.ToString());
                }
                else
                {
                    WriteFormat(writer, EncodingFormats.G711.ToString());
                }

                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes a 4-byte little-endian length followed by the UTF-8 bytes; "AAC" becomes 03 00 00
        /// 00 41 41 43.
        /// </summary>
        private static void WriteFormat(BinaryWriter writer, string format)
        {
            writer.Write(format.Length);
            writer.Write(Encoding.UTF8.GetBytes(format));
        }

        private static string ReadControlUrl(string text)
        {
            string url = TextParser.ExtractBetweenChars(text, "control", new[] { ':' }, new[] { '%' });
            return url.Contains("rtsp") ? url : "";
        }

        private static string ReadChannelStart(string response)
        {
            string value = TextParser.ExtractBetweenChars(response, "interleaved", new[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(value))
                value = TextParser.ExtractBetweenChars(response, "client_port", new[] { '=' }, new[] { '-' });
            return value;
        }

        private static string ReadChannelEnd(string response)
        {
            string value = TextParser.ExtractBetweenChars(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(value))
                value = TextParser.ExtractBetweenChars(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            return value;
        }

        /// <summary>
        /// Returns current when the value is missing, so earlier port values stay unchanged.
        /// </summary>
        private static int ReadPort(string response, string key, char[] start, char[] end, int current)
        {
            string value = TextParser.ExtractBetweenChars(response, key, start, end);
            return string.IsNullOrEmpty(value) ? current : int.Parse(value);
        }

        /// <summary>
        /// Combines digit pairs into bytes, high digit first, and drops an odd trailing digit; the
        /// output has at least 29 bytes, padded with zeros, so "1210" gives 0x12, 0x10 and then 27
        /// zero bytes.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            byte[] nibbles = new byte[hex.Length];
            for (int i = 0; i < hex.Length; i++)
                nibbles[i] = HexDigitValue(hex[i]);

            byte[] result = new byte[Math.Max(29, nibbles.Length / 2)];
            for (int i = 0; i < nibbles.Length / 2; i++)
                result[i] = (byte)(nibbles[i * 2] * 16 + nibbles[i * 2 + 1]);
            return result;
        }

        /// <summary>
        /// Any character outside '0'-'9' and 'A'-'F', including lower-case hex, maps to 0.
        /// </summary>
        private static byte HexDigitValue(char digit)
        {
            if (digit >= '0' && digit <= '9')
                return (byte)(digit - '0');
            if (digit >= 'A' && digit <= 'F')
                return (byte)(digit - 'A' + 10);
            return 0;
        }
    }
}
