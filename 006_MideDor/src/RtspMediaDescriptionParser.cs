/*
 * Parses the text of an RTSP DESCRIBE reply (the SDP body) and the Transport/Session headers of
 * SETUP replies, storing the results in properties of RtspParserBase5. ParseDescription works on a
 * copy whose line breaks are turned into '%' and narrows that copy step by step: first to the
 * video media section, then the audio section, then the metadata section after it, so the order of
 * these steps matters. It resets MediaFlags, sets the sound and metadata flags from what it finds
 * and derives ResultStreamType2 from them. The three header parsers each read a start/end pair,
 * from "interleaved" or else from "client_port".
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Sockets;

using MideDor.DevCon.Obdalix.Basic.RTP.Core;
using Basic;
using Basic.Deprecated;
using Gardalor.Config;
using System.Net.NetworkInformation;
using System.ServiceModel;

/// <summary>
/// Every value is read with RtspFieldParser.GetFieldValue, given a key, the characters that may
/// come before the value and the characters that end it.
/// </summary>
public class RtspMediaDescriptionParser : RtspParserBase5
{
    /// <summary>
    /// Set on each ParseDescription call to the frame start bytes followed by the base64-decoded
    /// SPS, so it can be fed to a decoder directly.
    /// </summary>
    public byte[] SpsBytes;
    /// <summary>
    /// Built the same way as SpsBytes from the PPS part; when no PPS is given it holds only the
    /// start bytes.
    /// </summary>
    public byte[] PpsBytes;
    public RtspMediaDescriptionParser()
        : base()
    {

    }

    /// <summary>
    /// Returns false only when a video description has no payload type after "RTP/AVP"; malformed
    /// numbers or base64 throw from int.Parse or Convert.FromBase64String rather than returning
    /// false.
    /// </summary>
    public override bool ParseDescription(string ContentDescription, bool IsAudioCode)
    {
        
        string contd = (string)ContentDescription.Clone();
        // Replacing both CR and LF with '%' lets '%' serve as the one end-of-line stop character
        // in later lookups; a CRLF becomes "%%".
        contd = contd.Replace("\r", "%");
        contd = contd.Replace("\n", "%");
        string codeCase;
        string audioCase;
        string metadataCase;

        // Content-Base is read before contd is narrowed, since it sits in the headers ahead of the
        // media sections; an empty result leaves ContentBase3 unchanged.
        string arg = RtspFieldParser.GetFieldValue(contd, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
        if (!String.IsNullOrEmpty(arg))
        {
            ContentBase3 = arg;
        }

        // The pattern allows one optional whitespace character on each side of '=', so both
        // "m=video" and "m = video" match.
        Regex rg = new Regex("m\\s?=\\s?video");
        Match lrgm = rg.Match(contd);
        contd = RtspFieldParser.GetFieldValue(contd, lrgm.Value, new[] { ' ' }, new char[0]);

        // Read from the unmodified ContentDescription rather than the narrowed contd.
        StaticPayloadType = RtspFieldParser.GetFieldValue(ContentDescription, "0", new[] { ' ' }, new[] { ' ' }); ;
        if (!IsAudioCode)
        {
            codeCase = RtspFieldParser.GetFieldValue(contd, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(codeCase))
            {
                VideoPayloadType2 = int.Parse(codeCase);
            }
            else
            {
                return false;
            }
        }
        else
        {
            // In the audio path the payload type is read from the rtpmap attribute, stopping at a
            // space or 'H', and int.Parse throws if that text is not numeric.
            VideoPayloadType2 = int.Parse(RtspFieldParser.GetFieldValue(contd, "rtpmap", new[] { ':' }, new[] { ' ', 'H'}));
        }


        if (_makeTrackStream)
            VideoTrackUrl = "track" + RtspFieldParser.GetFieldValue(contd, "trac", new[] { 'k' }, new[] { '%', '?' });

        VideoControlUrl2 = RtspFieldParser.GetFieldValue(contd, "control", new[] { ':' }, new[] { '%' });

        // A control value is kept only when it contains "rtsp", i.e. an absolute URL; relative
        // values are cleared to empty.
        VideoControlUrl2 = VideoControlUrl2.Contains("rtsp") ? VideoControlUrl2 : string.Empty;

        //Get SPS and PPS
        string pattern = "";
        string sps = "";
        string pps = "";

        // The value ends at '%', '?', space or ';', so only the comma-separated parameter set list
        // is kept.
        pattern = RtspFieldParser.GetFieldValue(contd, "sprop-parameter-sets", new[] { '=' }, new[] { '%',  '?',  ' ',  ';' }); ;


        // When IsConfigEnabled is false, sps and pps stay empty and the byte arrays below hold
        // only the start bytes.
        if (IsConfigEnabled)
        {
            if (pattern.IndexOf(",") == -1)
            {
                sps = pattern.Substring(0, pattern.Length);
                pps = "";
            }
            else
            {
                // Splits at the first comma: for "abc,def" the comma index is 3, so sps is "abc"
                // and pps is Substring(4, 7 - 3 - 1) = "def".
                sps = pattern.Substring(0, pattern.IndexOf(","));
                pps = pattern.Substring(pattern.IndexOf(",") + 1, pattern.Length - pattern.IndexOf(",") - 1);
               
            }
        }
        
        var startBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.JPEG_H264);
        SpsBytes = ByteArrayJoiner.Concat2(startBytes, Convert.FromBase64String(sps)).ToArray();
        PpsBytes = ByteArrayJoiner.Concat2(startBytes, Convert.FromBase64String(pps)).ToArray();
        // Flags are cleared here so the audio and metadata sections below decide them afresh on
        // every call.
        MediaFlags.Reset();

        if (StreamType == RtspStreamType.AudioOnly
            ||
            StreamType == RtspStreamType.VideoAndAudio
            ||
            StreamType == RtspStreamType.VideoaAndAudioAndMetadata
            )
        {

            rg = new Regex("m\\s?=\\s?audio");
            lrgm = rg.Match(contd);
            if (!string.IsNullOrEmpty(lrgm.Value))
            {
                // contd is narrowed again to the audio section; the metadata section further down
                // searches within this narrowed text.
                contd = RtspFieldParser.GetFieldValue(contd, lrgm.Value, new[] { ' ' }, new char[0]);

                audioCase = RtspFieldParser.GetFieldValue(contd, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                if (!String.IsNullOrEmpty(audioCase))
                {

                    AudioPayloadType2 = int.Parse(audioCase);


                    if (_makeTrackStream)
                        AudioTrackUrl = "track" + RtspFieldParser.GetFieldValue(contd, "trac", new[] { 'k' }, new[] { '%', '?' });

                    AudioControlUrl2 = RtspFieldParser.GetFieldValue(contd, "control", new[] { ':' }, new[] { '%' });

                    AudioControlUrl2 = AudioControlUrl2.Contains("rtsp") ? AudioControlUrl2 : string.Empty;

                    // Codec names are matched in lower case so "MPEG", "AMR" and the like match
                    // regardless of how the device writes them.
                    string strLower = contd.ToLower();
                    string audioExtraTypes = RtspFieldParser.GetFieldValue(strLower, "rtpmap", new[] { ' ' }, new[] { '/' });


                    // AudioSpecificConfig is laid out as a 4-byte little-endian length
                    // (BinaryWriter.Write(int)), the UTF-8 codec name, then any codec parameter
                    // bytes with no length prefix; for AMR that is 03 00 00 00 followed by "AMR",
                    // 7 bytes in all.
                    MemoryStream ms = new MemoryStream();
                    var bw = new BinaryWriter(ms);
                    var extraInformation = string.Empty;
                    if (audioExtraTypes.Contains("mpeg"))
                    {
                        //MP3
                        extraInformation = EncodingFormats.MPA.ToString();
                        var strMode = RtspFieldParser.GetFieldValue(strLower, "mode", new[] { ';' }, new[] { '%' });
                        // Length counts characters; for these ASCII enum names it equals the byte
                        // count written next.
                        bw.Write(extraInformation.Length);
                        bw.Write(Encoding.UTF8.GetBytes(extraInformation));
                        bw.Write(Encoding.UTF8.GetBytes(strMode));
                    }
                    else if (audioExtraTypes.Contains("726"))
                    {
                        extraInformation = EncodingFormats.G726.ToString();
                        // Takes the text after "726" between '-' and '/', so an rtpmap name like
                        // "g726-32/8000" gives the bitrate text "32".
                        var strG726Bitrate = RtspFieldParser.GetFieldValue(strLower, "726", new[] { '-' }, new[] { '/' });
                        bw.Write(extraInformation.Length);
                        bw.Write(Encoding.UTF8.GetBytes(extraInformation));
                        bw.Write(Encoding.UTF8.GetBytes(strG726Bitrate));
                    }
                    else if (audioExtraTypes.Contains("amr"))
                    {
                        extraInformation = EncodingFormats.AMR.ToString();
                        bw.Write(extraInformation.Length);
                        bw.Write(Encoding.UTF8.GetBytes(extraInformation));
                    }
                    else
                    {
                        // Any codec not matched above is treated as G.711 PCM, with no parameter
                        // bytes after the name.
                        extraInformation = EncodingFormats.G711_PCM.ToString();
                        bw.Write(extraInformation.Length);
                        bw.Write(Encoding.UTF8.GetBytes(extraInformation));
                    }

                    // The stream is copied out before the writer and stream are closed, since the
                    // buffer is read back from position 0.
                    AudioSpecificConfig = new byte[(int)ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(AudioSpecificConfig, 0, (int)ms.Length);
                    bw.Close();
                    ms.Close();

                    MediaFlags.FlagSoundAvailable = true;
                }
                else
                {
                    MediaFlags.FlagSoundAvailable = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                MediaFlags.FlagSoundAvailable = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }

        }


        if (StreamType == RtspStreamType.MetadataOnly
            || StreamType == RtspStreamType.VideoAndMetadata
            || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {

            rg = new Regex("m\\s?=\\s?audio");
            lrgm = rg.Match(contd);
            // Skips past the audio media line, then past the next "m=", to land on the section
            // after audio.
            contd = RtspFieldParser.GetFieldValue(contd, lrgm.Value, new[] { ' ' }, new char[0]);

            contd = RtspFieldParser.GetFieldValue(contd, "m=", new[] { ' ' }, new char[0]);

            metadataCase = RtspFieldParser.GetFieldValue(contd, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(metadataCase))
            {
                _typeCodeMetadata = int.Parse(metadataCase);

                if (_makeTrackStream)
                    MetadataTrackUrl = "track" + RtspFieldParser.GetFieldValue(contd, "trac", new[] { 'k' }, new[] { '%', '?' });

                MetadataControlUrl2 = RtspFieldParser.GetFieldValue(contd, "control", new[] { ':' }, new[] { '%' });

                MetadataControlUrl2 = MetadataControlUrl2.Contains("rtsp") ? MetadataControlUrl2 : string.Empty;

                MediaFlags.FlagMetadataAvailable = true;

            }
            else
            {
                MediaFlags.FlagMetadataAvailable = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }

        }

        // For a video-only request both flags are forced off, so the result below is VideoOnly.
        if (StreamType == RtspStreamType.VideoOnly)
        {
            MediaFlags.FlagSoundAvailable = false;
            MediaFlags.FlagMetadataAvailable = false;
        }

        // The four branches cover every flag combination, so ResultStreamType2 is always one of
        // the video-based types, even when AudioOnly or MetadataOnly was requested.
        if (MediaFlags.FlagMetadataAvailable && MediaFlags.FlagSoundAvailable)
        {
            ResultStreamType2 = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (MediaFlags.FlagMetadataAvailable && !MediaFlags.FlagSoundAvailable)
        {
            ResultStreamType2 = RtspStreamType.VideoAndMetadata;
        }
        else if (!MediaFlags.FlagMetadataAvailable && MediaFlags.FlagSoundAvailable)
        {
            ResultStreamType2 = RtspStreamType.VideoAndAudio;
        }
        else if (!MediaFlags.FlagMetadataAvailable && !MediaFlags.FlagSoundAvailable)
        {
            ResultStreamType2 = RtspStreamType.VideoOnly;
        }





        return true;
    }

    /// <summary>
    /// Reads the session timeout, the session id and the channel or port pair; a missing timeout
    /// defaults to 15 seconds, and a missing Session or missing pair returns false.
    /// </summary>
    public override bool ParseSessionHeader(string input, bool firsttime)
    {
        string _out = RtspFieldParser.GetFieldValue(input, "timeout", new[] { '=' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(_out))
        {
            TimeoutSeconds = 15;
        }
        else
        {
            TimeoutSeconds = Int32.Parse(_out);
        }
        SessionId2 = RtspFieldParser.GetFieldValue(input, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(SessionId2))
        {
            return false;
        }
        // Interleaved channels come first and client ports are the fallback; for "interleaved=0-1"
        // the first value is "0" and the second "1".
        InterleavedFirst = RtspFieldParser.GetFieldValue(input, "interleaved", new[] { '=' }, new[] { '-' });
        if (InterleavedFirst == string.Empty)
        {
            InterleavedFirst = RtspFieldParser.GetFieldValue(input, "client_port", new[] { '=' }, new[] { '-' });
            if(InterleavedFirst == string.Empty)
            {
                return false;
            }
        }
        InterleavedSecond = RtspFieldParser.GetFieldValue(input, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (InterleavedSecond == string.Empty)
        {
            InterleavedSecond = RtspFieldParser.GetFieldValue(input, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (InterleavedSecond == string.Empty)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same lookup as ParseSessionHeader's pair, stored in ChannelStartA and ChannelEndA; for
    /// "client_port=5000-5001" with no interleaved field it yields "5000" and "5001".
    /// </summary>
    public override bool ParseTransportPorts(string input, bool firsttime)
    {


        ChannelStartA = RtspFieldParser.GetFieldValue(input, "interleaved", new[] { '=' }, new[] { '-' });
        if (string.IsNullOrEmpty(ChannelStartA))
        {
            ChannelStartA = RtspFieldParser.GetFieldValue(input, "client_port", new[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(ChannelStartA))
            {
                return false;
            }
        }
        ChannelEndA = RtspFieldParser.GetFieldValue(input, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(ChannelEndA))
        {
            ChannelEndA = RtspFieldParser.GetFieldValue(input, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ChannelEndA))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same lookup again, stored in ChannelStartB and ChannelEndB; returns false if either end is
    /// missing from both fields.
    /// </summary>
    public override bool ParseInterleavedChannels(string input, bool firsttime)
    {
        ChannelStartB = RtspFieldParser.GetFieldValue(input, "interleaved", new[] { '=' }, new[] { '-' });
        if (string.IsNullOrEmpty(ChannelStartB))
        {
            ChannelStartB = RtspFieldParser.GetFieldValue(input, "client_port", new[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(ChannelStartB))
            {
                return false;
            }
        }
        ChannelEndB = RtspFieldParser.GetFieldValue(input, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(ChannelEndB))
        {
            ChannelEndB = RtspFieldParser.GetFieldValue(input, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ChannelEndB))
            {
                return false;
            }
        }
        return true;
    }
    



}
