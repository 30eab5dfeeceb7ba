/*
 * Turns SDP text and RTSP SETUP replies into fields of the base client. TrySendRequest flattens
 * line breaks, narrows the text to what follows "video", and reads the payload type, the track
 * control name and the H.264 SPS/PPS sets, each prefixed with start codes. When the primary stream
 * type includes audio, it narrows the text further to what follows "audio" and builds ConfigBytes
 * naming the audio encoding. TryReadResponse and TryAuthenticate read the same pair of numbers
 * from a SETUP reply, trying interleaved first and then client_port. TryReadResponse also requires
 * a Session value.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using MideDor.DevCon.EasyN.Basic;
using System.IO;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Basic.Deprecated;

/// <summary>
/// Класс для для работы потока по протоколу RTSP и RTP поверх TCP.
/// </summary>
public class SdpTrackParser3 : RtspClientBase6
{
    /// <summary>
    /// Параметры SPS кадра.
    /// </summary>
    public byte[] SpsParameterSet;

    /// <summary>
    /// Параметры PPS кадра.
    /// </summary>
    public byte[] PpsParameterSet;

    #region Конструктор

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    public SdpTrackParser3()
        : base()
    {
    }

    #endregion        

    /// <summary>
    /// Определить тип и параметры видеопотока (видеопрофиля).
    /// </summary>
    /// <param name="parameters">Параметры (sdp - http://tools.ietf.org/rfc/rfc4566.txt).</param>
    /// <param name="isVideo">Видеопараметры?</param>
    /// <returns>Результат выполнения.</returns>
    public override bool TrySendRequest(string parameters, bool isVideo)
    {
        string sdp = (string)parameters.Clone();

        // видеопараметры?
        sdp = sdp.Replace("\r", "%");
        // Both CR and LF become '%', so "\r\n" turns into "%%". The end-delimiter lists below
        // contain '%' so that a value stops at the end of its SDP line.
        sdp = sdp.Replace("\n", "%");
        // Every later lookup in this method, the audio lookup included, searches this narrowed
        // text rather than the full SDP.
        sdp = TextParser.GetFieldValue(sdp, "video", new char[] { ' ' }, new char[] { });

        // For non-video parameters the payload type is the number after "RTP/AVP" in the media
        // line, and a missing one fails the call. Otherwise it comes from rtpmap, cut at a space
        // or 'H': "a=rtpmap:96 H264/90000" gives 96. int.Parse throws on non-numeric text and
        // nothing here catches it.
        if (isVideo == false)
        {
            string payloadType = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (String.IsNullOrEmpty(payloadType) == false)
            {
                DefaultPayloadType = int.Parse(payloadType);
            }
            else
            {
                return false;
            }
        }
        else
        {
            DefaultPayloadType = int.Parse(TextParser.GetFieldValue(sdp, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

        // The text after the 'k' of the first "trac" match is appended back to "track". For a
        // control value of track1, the result is "track1".
        SessionId = "track" + TextParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // The value holds SPS and PPS as two base64 strings separated by a comma. For "X,YZ":
        // Length 4, comma at 1, so sps = "X" and pps = Substring(2, 4 - 1 - 1 = 2) = "YZ". With no
        // comma, IndexOf returns -1 and Substring throws.
        string value = TextParser.GetFieldValue(sdp, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        string sps = value.Substring(0, value.IndexOf(","));
        string pps = value.Substring(value.IndexOf(",") + 1, value.Length - value.IndexOf(",") - 1);
        // The same H.264 start-code bytes are put in front of each decoded parameter set.
        byte[] startCodes = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);

        SpsParameterSet = ByteArrayJoiner.Concat2(startCodes, Convert.FromBase64String(sps)).ToArray();
        PpsParameterSet = ByteArrayJoiner.Concat2(startCodes, Convert.FromBase64String(pps)).ToArray();

        //media types
        if (PrimaryStreamType == RtspStreamType.AudioOnly || PrimaryStreamType == RtspStreamType.VideoAndAudio)
        {
            // The audio lookup runs on the text already narrowed to the video section.
            sdp = TextParser.GetFieldValue(sdp, "audio", new char[] { ' ' }, new char[] { });
            string payloadType = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (String.IsNullOrEmpty(payloadType) == false)
            {
                AlternatePayloadType = int.Parse(payloadType);
            }
            else
            {
                return false;
            }

            // The audio track control name is stored in UserName, built the same way as SessionId.
            UserName = "track" + TextParser.GetFieldValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });

            // The encoding name sits between the space and the first '/' of rtpmap. For example,
            // "a=rtpmap:97 mpeg4-generic/16000" gives "mpeg4-generic".
            string encodingFormat = TextParser.GetFieldValue(sdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });

            // ConfigBytes layout: the format name's length as a 4-byte int from BinaryWriter, then
            // its ASCII bytes, then, only for MPEG4 and G.726, the mode or subtype text with no
            // length prefix.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            string eFormat = String.Empty;

            // The checks run in order, so a name containing both "mpeg" and "726" is treated as
            // MPEG4. Any name that matches none of them is treated as PCM.
            if (encodingFormat.Contains("mpeg"))
            {
                eFormat = EncodingFormats.vsdMPEG4.ToString();
                string mode = TextParser.GetFieldValue(sdp, "mode", new char[] { ';' }, new char[] { '%' });
                bw.Write(eFormat.Length);
                bw.Write(Encoding.ASCII.GetBytes(eFormat));
                bw.Write(Encoding.ASCII.GetBytes(mode));
            }
            else if (encodingFormat.Contains("726"))
            {
                eFormat = EncodingFormats.adsADPCM.ToString();
                string Subtype = TextParser.GetFieldValue(sdp, "726", new char[] { '-' }, new char[] { '/' });
                bw.Write(eFormat.Length);
                bw.Write(Encoding.ASCII.GetBytes(eFormat));
                bw.Write(Encoding.ASCII.GetBytes(Subtype));

            }
            else if (encodingFormat.Contains("AMR"))
            {
                eFormat = EncodingFormats.adsAMR.ToString();
                bw.Write(eFormat.Length);
                bw.Write(Encoding.ASCII.GetBytes(eFormat));
            }
            else
            {
                eFormat = EncodingFormats.adsPCM.ToString();
                bw.Write(eFormat.Length);
                bw.Write(Encoding.ASCII.GetBytes(eFormat));
            }
            // After writing, the stream position is at the end, so it is rewound to 0 before the
            // whole buffer is read into ConfigBytes.
            ConfigBytes = new byte[(int)ms.Length];
            ms.Seek(0, SeekOrigin.Begin);
            ms.Read(ConfigBytes, 0, (int)ms.Length);

            bw.Close();
            ms.Close();

            // SecondaryStreamType records whether audio parameters were parsed along with video.
            SecondaryStreamType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            SecondaryStreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    /// <summary>
    /// Обработать ответ сервера на команду SETUP.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <param name="isVideo">Видеопараметры?</param>
    /// <returns>Результат выполнения.</returns>
    public override bool TryReadResponse(string respond, bool isVideo)
    {
        // The Session value ends at ';' or a line break, so a suffix such as ";timeout=60" is
        // dropped. An empty value fails the call.
        Server = TextParser.GetFieldValue(respond, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(Server))
        {
            return false;
        }

        // "interleaved=0-1" gives Url "0" and, below, Path "1". When interleaved is absent,
        // client_port is read the same way, and the call fails only if both are absent.
        Url = TextParser.GetFieldValue(respond, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (Url == String.Empty)
        {
            Url = TextParser.GetFieldValue(respond, "client_port", new char[] { '=' }, new char[] { '-' });
            if (Url == String.Empty)
            {
                return false;
            }
        }

        Path = TextParser.GetFieldValue(respond, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (Path == String.Empty)
        {
            Path = TextParser.GetFieldValue(respond, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (Path == String.Empty)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Обработать ответ сервера на команду SETUP.
    /// </summary>
    /// <param name="respond">Ответ сервера.</param>
    /// <param name="isVideo">Видеопараметры?</param>
    /// <returns>Результат выполнения.</returns>
    public override bool TryAuthenticate(string respond, bool isVideo)
    {
        // Same extraction as TryReadResponse, stored into Transport and ContentBase. The Session
        // header is not read here.
        Transport = TextParser.GetFieldValue(respond, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(Transport))
        {
            Transport = TextParser.GetFieldValue(respond, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(Transport))
            {
                return false;
            }
        }
        ContentBase = TextParser.GetFieldValue(respond, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(ContentBase))
        {
            ContentBase = TextParser.GetFieldValue(respond, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(ContentBase))
            {
                return false;
            }
        }

        return true;
    }
}
