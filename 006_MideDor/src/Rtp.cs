/*
 * Parses RTSP replies and joins or splits binary payloads. RtspResponseParser7 fills properties it
 * inherits from its base class. ParseSdpMedia reads the SDP body for the video, audio and metadata
 * media sections, sets the Availability flags and derives StreamType from them.
 * ParseSessionHeader, ParseTransportPorts and ParseInterleavedOnly read session and transport
 * fields into three separate sets of channel and port properties. FragmentAssembler keeps
 * fragments between calls and concatenates them when the last one arrives, and its static methods
 * cut a buffer into pieces that start at a delimiter.
 */
using System;
using System.Linq;
using System.IO;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;
using System.Collections.Generic;

public class RtspResponseParser7 : RtspResponseParserBase
{
    public override bool ParseSdpMedia(string response, bool option)
    {
        string str = (string)response.Clone();

        // Both line-break characters become '%', so later lookups that pass '%' as a terminator
        // stop at the end of an SDP line, whichever line endings the device sends.
        str = str.Replace("\r", "%");
        str = str.Replace("\n", "%");

        string temp;
        // The optional whitespace lets both "m=video" and "m = video" match. The matched text is
        // reused as the lookup key below.
        var regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
        var match = regex.Match(str);

        #region SETUP Base URL

        var baseURL = FieldParser.GetFieldValue(str, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();

        if (!string.IsNullOrEmpty(baseURL))
        {
            ContentBase = baseURL;
        }

        #endregion

        // From here on str is narrowed to the text after the video media line, so video fields are
        // not taken from the session-level header text before it.
        str = FieldParser.GetFieldValue(str, match.Value, new char[] { ' ' }, new char[0]);

        #region Video

        VideoChannel = FieldParser.GetFieldValue(str, "0", new char[] { ' ' }, new char[] { ' ' });

        // For a line such as "m=video 0 RTP/AVP 96" this yields "96". int.Parse throws if the text
        // is not numeric. An empty result makes the whole parse fail.
        temp = FieldParser.GetFieldValue(str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        if (!string.IsNullOrEmpty(temp))
        {
            VideoPayloadType = int.Parse(temp);
        }
        else
        {
            //error
            return false;
        }

        if (UseTrackIds)
        {
            VideoTrackId = "track" + FieldParser.GetFieldValue(str, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        VideoControlUrl = FieldParser.GetFieldValue(str, "control", new char[] { ':' }, new char[] { '%' });
        // Only an absolute URL containing "rtsp" is kept. A relative value such as "trackID=1"
        // becomes empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        // Reset runs before the audio and metadata sections so that each one sets its own
        // Availability flag.
        Availability.Reset();

        #endregion

        #region Audio

        if (RequestedStreamType == RtspStreamType.AudioOnly ||
                RequestedStreamType == RtspStreamType.VideoAndAudio ||
                RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            match = regex.Match(str);

            // No audio media line means the device offers no audio. HasAudio is cleared and an
            // error is logged, but parsing continues.
            if (!string.IsNullOrEmpty(match.Value))
            {
                // This narrows str again to the audio section. The metadata section below then
                // searches within this narrowed text.
                str = FieldParser.GetFieldValue(str, match.Value, new char[] { ' ' }, new char[0]);

                var format = FieldParser.GetFieldValue(str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

                if (!string.IsNullOrEmpty(format))
                {
                    AudioPayloadType = int.Parse(format);

                    if (UseTrackIds)
                    {
                        AudioTrackId = "track" + FieldParser.GetFieldValue(str, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }

                    AudioControlUrl = FieldParser.GetFieldValue(str, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    // The lowercase copy lets "MPEG4-GENERIC", "AMR" and similar names match the
                    // lowercase tokens checked below. It is also the text the AAC "mode" lookup
                    // reads.
                    var strAudioForAudioType = str.ToLower();
                    var rtpmap = FieldParser.GetFieldValue(strAudioForAudioType, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    var ms = new MemoryStream();
                    var bw = new BinaryWriter(ms);
                    var audioType = String.Empty;

                    // AudioConfigBytes layout: a 4-byte little-endian int with the format name's
                    // length, the UTF-8 name, then an optional parameter string with no length
                    // prefix that runs to the end. For AAC the parameter string is the fmtp text
                    // after the ';' that follows "mode" (sizelength, indexlength, config, ...), which
                    // the sound handlers parse. The length prefix equals the byte count only while
                    // the enum names stay ASCII.
                    if (rtpmap.Contains("mpeg"))
                    {
                        audioType = Basic.Deprecated.EncodingFormats.AAC.ToString();
                        var modestring = FieldParser.GetFieldValue(strAudioForAudioType, "mode", new char[] { ';' }, new char[] { '%' });

                        bw.Write(audioType.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(audioType));
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(modestring));
                    }
                    else if (rtpmap.Contains("726"))
                    {
                        audioType = Basic.Deprecated.EncodingFormats.G726.ToString();

                        var bitrate = FieldParser.GetFieldValue(strAudioForAudioType, "726", new char[] { '-' }, new char[] { '/' });

                        bw.Write(audioType.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(audioType));
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (rtpmap.Contains("amr"))
                    {
                        audioType = Basic.Deprecated.EncodingFormats.AMR.ToString();

                        bw.Write(audioType.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(audioType));
                    }
                    else
                    {
                        // Any rtpmap that does not match the earlier tokens, including an empty
                        // one, is treated as G711.
                        audioType = Basic.Deprecated.EncodingFormats.G711.ToString();

                        bw.Write(audioType.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(audioType));
                    }

                    // Seek is needed because the writer leaves the stream position at the end.
                    // Without it, Read would copy nothing into the array.
                    AudioConfigBytes = new byte[ms.Length];
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    ms.Read(AudioConfigBytes, 0, (int)ms.Length);

                    bw.Close();
                    ms.Close();

                    Availability.HasAudio = true;
                }
                else
                {
                    Availability.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Availability.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        #endregion

        #region Metadata


        if (RequestedStreamType == RtspStreamType.MetadataOnly ||
                RequestedStreamType == RtspStreamType.VideoAndMetadata ||
                RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // The metadata section is located by skipping past the audio media line, then past the
            // next "m=" after it, before the payload type is read.
            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            match = regex.Match(str);

            str = FieldParser.GetFieldValue(str, match.Value, new char[] { ' ' }, new char[0]);

            str = FieldParser.GetFieldValue(str, "m=", new char[] { ' ' }, new char[0]);

            var format = FieldParser.GetFieldValue(str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(format))
            {
                MetadataPayloadType = int.Parse(format);

                if (UseTrackIds)
                {
                    MetadataTrackId = "track" + FieldParser.GetFieldValue(str, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                MetadataControlUrl = FieldParser.GetFieldValue(str, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                Availability.HasMetadata = true;
            }
            else
            {
                Availability.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }

        }

        #endregion

        // A video-only request clears both flags, whatever the sections above found.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            Availability.HasAudio = false;
            Availability.HasMetadata = false;
        }

        // StreamType reflects what was found, not what was requested. For example, an AudioOnly
        // request whose audio section parses sets HasAudio, and if HasMetadata is false the result
        // is VideoAndAudio.
        if (Availability.HasMetadata && Availability.HasAudio)
        {
            StreamType = MideDor.DevCon.Sanyo.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Availability.HasMetadata && !Availability.HasAudio)
        {
            StreamType = MideDor.DevCon.Sanyo.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
        }
        else if (!Availability.HasMetadata && Availability.HasAudio)
        {
            StreamType = MideDor.DevCon.Sanyo.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        }
        else if (!Availability.HasMetadata && !Availability.HasAudio)
        {
            StreamType = MideDor.DevCon.Sanyo.Basic.RTP.Core.RtspStreamType.VideoOnly;
        }

        return true;
    }

    public override bool ParseSessionHeader(string response, bool option)
    {
        // The timeout value from the Session header is read here. When it is absent the default is
        // 15, and a non-numeric value makes int.Parse throw.
        var temp = FieldParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[0]);

        if (string.IsNullOrEmpty(temp))
        {
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(temp);
        }

        // The session id runs from the ':' to the first ';' or line break, so ";timeout=..." is
        // excluded.
        SessionId = FieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // TCP interleaving is tried first. If there is no "interleaved" field, the client_port
        // pair is used for the same start and end values. For "client_port=5000-5001" they become
        // "5000" and "5001".
        InterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedStart))
        {
            InterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(InterleavedStart))
            {
                return false;
            }
        }

        InterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(InterleavedEnd))
        {
            InterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

            if (string.IsNullOrEmpty(InterleavedEnd))
            {
                return false;
            }
        }

        // Ports are optional: a missing field leaves the previous property value untouched and
        // does not fail the parse.
        temp = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            ClientRtpPort = int.Parse(temp);
        }

        temp = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            ClientRtcpPort = int.Parse(temp);
        }

        temp = FieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            ServerRtpPort = int.Parse(temp);
        }

        temp = FieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            ServerRtcpPort = int.Parse(temp);
        }

        return true;
    }

    public override bool ParseTransportPorts(string response, bool option)
    {
        // This works like ParseSessionHeader but stores results in the Video*Interleaved and *Two
        // port properties. It does not read the session id or timeout.
        VideoInterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(VideoInterleavedStart))
        {
            VideoInterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(VideoInterleavedStart))
            {
                return false;
            }
        }

        VideoInterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(VideoInterleavedEnd))
        {
            VideoInterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

            if (string.IsNullOrEmpty(VideoInterleavedEnd))
            {
                return false;
            }
        }

        var temp = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            ClientRtpPortTwo = int.Parse(temp);
        }

        temp = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            ClientRtcpPortTwo = int.Parse(temp);
        }

        temp = FieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            ServerRtpPortTwo = int.Parse(temp);
        }

        temp = FieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            ServerRtcpPortTwo = int.Parse(temp);
        }

        return true;
    }

    public override bool ParseInterleavedOnly(string response, bool option)
    {
        // Only the channel pair is read, into the Metadata* properties, with the same
        // interleaved-then-client_port fallback. No port numbers are stored.
        MetadataInterleavedStart = FieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(MetadataInterleavedStart))
        {
            MetadataInterleavedStart = FieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(MetadataInterleavedStart))
            {
                return false;
            }
        }

        MetadataInterleavedEnd = FieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(MetadataInterleavedEnd))
        {
            MetadataInterleavedEnd = FieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

            if (string.IsNullOrEmpty(MetadataInterleavedEnd))
            {
                return false;
            }
        }

        return true;
    }
}

public class FragmentAssembler
{
    /// <summary>
    /// This is 40 × 1024 × 1024 bytes. Once buffered fragments exceed it without a last fragment,
    /// all of them are discarded.
    /// </summary>
    private const long MaxBufferSize = 41943040;//40 MB
    /// <summary>
    /// This is the running byte count of the buffered fragments and the size of the array built
    /// when the last one arrives.
    /// </summary>
    private long _totalLength;
    private List<byte[]> _fragments = new List<byte[]>();

    public void Reset()
    {
        _fragments.Clear();
        _totalLength = 0;
    }

    /// <summary>
    /// Non-last fragments are stored by reference and the method returns null. A null fragment is
    /// ignored even when isLast is true, and buffered data is kept. The size cap is checked only
    /// for non-last fragments, so a last fragment always completes the result.
    /// </summary>
    public byte[] AddFragment(byte[] fragment, bool isLast)
    {
        if (fragment != null)
        {
            _fragments.Add(fragment);
            _totalLength += fragment.Length;

            if (isLast)
            {
                // For example, fragments of 3, 5 and 2 bytes give a 10-byte array with copies at
                // offsets 0, 3 and 8.
                var result = new byte[_totalLength];

                var offset = 0;

                for (int i = 0; i < _fragments.Count; i++)
                {
                    var segment = _fragments[i];

                    Buffer.BlockCopy(segment, 0, result, offset, segment.Length);

                    offset += segment.Length;
                }

                // Clearing the state after assembly makes the next call start a new message.
                Reset();

                return result;
            }
            else if (_totalLength > MaxBufferSize)
            {
                Reset();
            }
        }

        return null;
    }

    /// <summary>
    /// Each piece begins at a delimiter and runs up to the next delimiter. Bytes before the first
    /// delimiter are dropped.
    /// </summary>
    public static List<byte[]> SplitFrames(byte[] data, byte[] delimiter)
    {
        List<byte[]> ret = new List<byte[]>(4);

        if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1)
        {
            return ret;
        }

        int indexOf = ByteSearch.IndexOf2(data, delimiter, 0, data.Length);
        while (indexOf >= 0)
        {
            // A delimiter in the final bytes with no byte after it is not emitted, because the
            // check below needs that following byte.
            if (indexOf + delimiter.Length >= data.Length)
            {
                break;
            }

            // When the byte after a delimiter is 0xB6, the rest of the buffer is taken as one
            // final piece without searching for further delimiters.
            if (data[indexOf + delimiter.Length] == 0xB6)
            {
                byte[] tmp = new byte[data.Length - indexOf];
                System.Buffer.BlockCopy(data, indexOf, tmp, 0, tmp.Length);
                ret.Add(tmp);
                break;
            }

            var indexOf2 = ByteSearch.IndexOf2(data, delimiter, indexOf + delimiter.Length, data.Length - indexOf - delimiter.Length);

            // For delimiter D and data "x D a b D c", the pieces are "D a b" and then "D c". When
            // no further delimiter is found, the last piece runs to the end of the data.
            if (indexOf2 > 0)
            {
                byte[] tmp = new byte[indexOf2 - indexOf];
                System.Buffer.BlockCopy(data, indexOf, tmp, 0, tmp.Length);
                ret.Add(tmp);
            }
            else
            {
                byte[] tmp = new byte[data.Length - indexOf];
                System.Buffer.BlockCopy(data, indexOf, tmp, 0, tmp.Length);
                ret.Add(tmp);
            }

            indexOf = indexOf2;
        }

        return ret;
    }

    /// <summary>
    /// This is the same splitting without the 0xB6 rule. A delimiter ending exactly at the end of
    /// the data still yields a piece that contains only the delimiter.
    /// </summary>
    public static List<byte[]> SplitOnDelimiter(byte[] data, byte[] delimiter)
    {
        List<byte[]> ret = new List<byte[]>(4);

        if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1)
        {
            return ret;
        }

        int indexOf = ByteSearch.IndexOf2(data, delimiter, 0, data.Length);
        while (indexOf >= 0)
        {
            if (indexOf + delimiter.Length > data.Length)
            {
                break;
            }

            var indexOf2 = ByteSearch.IndexOf2(data, delimiter, indexOf + delimiter.Length, data.Length - indexOf - delimiter.Length);

            if (indexOf2 > 0)
            {
                byte[] tmp = new byte[indexOf2 - indexOf];
                System.Buffer.BlockCopy(data, indexOf, tmp, 0, tmp.Length);
                ret.Add(tmp);
            }
            else if (indexOf == 0)
            {
                // When the only delimiter is at offset 0, the input array itself is added rather
                // than a copy, so the caller's buffer and the result share storage.
                ret.Add(data);
            }
            else
            {
                byte[] tmp = new byte[data.Length - indexOf];
                System.Buffer.BlockCopy(data, indexOf, tmp, 0, tmp.Length);
                ret.Add(tmp);
            }

            indexOf = indexOf2;
        }

        return ret;
    }

    /// <summary>
    /// Pieces are cut as in SplitOnDelimiter, but each one is one byte longer. The data is copied
    /// from index 1, and index 0 stays zero from array initialisation.
    /// </summary>
    public static List<byte[]> SplitPrefixed(byte[] data, byte[] delimiter)
    {
        List<byte[]> ret = new List<byte[]>(4);

        if (data == null || delimiter == null || data.Length < 1 || delimiter.Length < 1)
        {
            return ret;
        }

        int indexOf = ByteSearch.IndexOf2(data, delimiter, 0, data.Length);
        while (indexOf >= 0)
        {
            if (indexOf + delimiter.Length > data.Length)
            {
                break;
            }

            var indexOf2 = ByteSearch.IndexOf2(data, delimiter, indexOf + delimiter.Length, data.Length - indexOf - delimiter.Length);

            if (indexOf2 > 0)
            {
                // For example, a 5-byte span between delimiters becomes a 6-byte array whose first
                // byte is 0.
                byte[] tmp = new byte[indexOf2 - indexOf + 1];
                System.Buffer.BlockCopy(data, indexOf, tmp, 1, tmp.Length - 1);
                ret.Add(tmp);
            }
            else
            {
                byte[] tmp = new byte[data.Length - indexOf + 1];
                System.Buffer.BlockCopy(data, indexOf, tmp, 1, tmp.Length - 1);
                ret.Add(tmp);
            }

            indexOf = indexOf2;
        }

        return ret;
    }
}
