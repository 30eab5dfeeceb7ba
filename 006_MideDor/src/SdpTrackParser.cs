/*
 * Fills the inherited session state from SDP and transport text for an H.264 stream.
 * ParseMediaDescription reads the video payload type and track id, decodes the SPS and PPS
 * parameter sets into spsBytes and ppsBytes, and can also read audio into the audio fields and an
 * AudioConfig blob. The two transport methods record only the session id and the channel pairs and
 * leave every port field as it was. Values come from StringFieldParser.GetFieldValue with a key
 * and two character sets bounding the value. Each method returns false once a required value is
 * missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

public class H264SdpTrackParser : RtspSessionState2
{
    /// <summary>
    /// Parameter sets with the H.264 frame start bytes in front. They are replaced only when a
    /// parse reaches the decoding step, and otherwise keep the values from an earlier call.
    /// </summary>
    public byte[] spsBytes;
    public byte[] ppsBytes;

    public H264SdpTrackParser()
    {
    }

    /// <summary>
    /// useRtpMap chooses the source of the video payload type. With false, the number after RTP/AVP
    /// on the media line is read, and a missing value returns false. With true, the number is read
    /// from the rtpmap attribute.
    /// </summary>
    public override bool ParseMediaDescription(string response, bool useRtpMap)
    {
        string text = (string)response.Clone();
        text = text.Replace("\r", "%").Replace("\n", "%");
        text = StringFieldParser.GetFieldValue(text, "video", new char[] { ' ' }, new char[0]);
        string videoPayloadText;

        if (!useRtpMap)
        {
            videoPayloadText = StringFieldParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(videoPayloadText))
                VideoPayloadType = int.Parse(videoPayloadText);
            else
                return false;
        }
        else
        {
            // Takes the text after ':' up to a space or 'H', so "a=rtpmap:96 H264/90000" gives 96.
            // There is no empty check, so a missing or non-numeric value makes int.Parse throw
            // instead of returning false.
            VideoPayloadType = int.Parse(StringFieldParser.GetFieldValue(text, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

        VideoTrackId = "track" + StringFieldParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        string audioPayloadText;
        // sprop-parameter-sets holds Base64 sets joined by commas: the text before the first comma
        // is the SPS and everything after it is the PPS. A value with no comma makes Substring
        // throw, and invalid Base64 makes Convert.FromBase64String throw, both before any audio is
        // read.
        string parameterSets = StringFieldParser.GetFieldValue(text, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        string spsText = parameterSets.Substring(0, parameterSets.IndexOf(","));
        string ppsText = parameterSets.Substring(parameterSets.IndexOf(",") + 1, parameterSets.Length - parameterSets.IndexOf(",") - 1);
        byte[] startCode = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);
        // Each array is the H.264 start bytes followed by the decoded set.
        spsBytes = ByteArrayJoiner.Concat2(startCode, Convert.FromBase64String(spsText)).ToArray();
        ppsBytes = ByteArrayJoiner.Concat2(startCode, Convert.FromBase64String(ppsText)).ToArray();

        // Audio is looked for only when AudioOnly or VideoAndAudio was requested, and its lookups
        // search only the text cut at "video". AudioConfig holds a 4-byte little-endian count of
        // the name's characters, the ASCII name, and for MPEG or G.726 a raw trailing text with no
        // length prefix.
        if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || 
            RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
        {
            text = StringFieldParser.GetFieldValue(text, "audio", new char[] { ' ' }, new char[0]);
            audioPayloadText = StringFieldParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(audioPayloadText))
            {
                AudioPayloadType = int.Parse(audioPayloadText);
                AudioTrackId = "track" + StringFieldParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                string audioCodec = StringFieldParser.GetFieldValue(text, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                MemoryStream memoryStream = new MemoryStream();
                BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                string formatName = string.Empty;

                // Checks run in order, case-sensitive: mpeg, then 726, then AMR, and any other
                // name is treated as PCM.
                if (audioCodec.Contains("mpeg"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.MPEG4GenericAudio.ToString();
                    string mode = StringFieldParser.GetFieldValue(text, "mode", new char[] { ';' }, new char[] { '%' });
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
                    binaryWriter.Write(Encoding.ASCII.GetBytes(mode));
                }
                else if (audioCodec.Contains("726"))
                {
                    formatName = Basic.Deprecated.EncodingFormats.G726.ToString();
                    string bitRate = StringFieldParser.GetFieldValue(text, "726", new char[] { '-' }, new char[] { '/' });
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
                    binaryWriter.Write(Encoding.ASCII.GetBytes(bitRate));
                }
                else if (audioCodec.Contains("AMR"))
                {
                    // AMR names map to the AudioWAMR format.
                    formatName = Basic.Deprecated.EncodingFormats.AudioWAMR.ToString();
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
                }
                else
                {
                    formatName = Basic.Deprecated.EncodingFormats.PCM.ToString();
                    binaryWriter.Write(formatName.Length);
                    binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
                }

                // The copy must come before Close, because closing the writer also closes the
                // stream.
                AudioConfig = new byte[(int)memoryStream.Length];
                memoryStream.Seek(0L, SeekOrigin.Begin);
                memoryStream.Read(AudioConfig, 0, (int)memoryStream.Length);
                binaryWriter.Close();
                memoryStream.Close();
                ActualStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            }
            else
            {
                ActualStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
            ActualStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

        return true;
    }

    /// <summary>
    /// Reads only the session id and the interleaved or client_port channel pair; no port is
    /// parsed. The fallback to client_port runs only when the interleaved lookup returns exactly an
    /// empty string.
    /// </summary>
    public override bool ParseSessionTransport(string response, bool flag)
    {
        SessionId = StringFieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
            return false;

        ChannelFirst = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (ChannelFirst == string.Empty)
        {
            ChannelFirst = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (ChannelFirst == string.Empty)
                return false;
        }

        ChannelSecond = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (ChannelSecond == string.Empty)
        {
            ChannelSecond = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (ChannelSecond == string.Empty)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the second channel pair the same way into SecondChannelFirst and SecondChannelSecond,
    /// with no session id lookup, so SessionId is kept from before.
    /// </summary>
    public override bool ParseSecondTransport(string response, bool flag)
    {
        SecondChannelFirst = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (string.IsNullOrEmpty(SecondChannelFirst))
        {
            SecondChannelFirst = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SecondChannelFirst))
                return false;
        }

        SecondChannelSecond = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(SecondChannelSecond))
        {
            SecondChannelSecond = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SecondChannelSecond))
                return false;
        }

        return true;
    }
}
