/*
 * Parses RTSP reply text for a session and fills the properties inherited from SDPHandler, using
 * RTSPMessage.GetFieldValue with a key plus start and end delimiter sets for every lookup.
 * ParseSdpMedia reads the content base, video payload type and track and, when audio is requested,
 * the audio payload type, track and a packed codec description. ParseSessionHeader and
 * ParseTransportHeader read the timeout, session id, interleaved or client_port range and the
 * RTP/RTCP port pairs. Each method returns false as soon as a required field comes back empty;
 * optional fields that are absent leave their properties unchanged.
 */
using System;
using System.Text;
using System.IO;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Обработчик дополнительного описания параметров реального времени (SDP). - для MideDor
/// </summary>
public class RtpTransportParser : SDPHandler
{
    /// Конструктор
    public RtpTransportParser() { }

    /// <summary>
    /// Разбор информации по видео - для MideDor
    /// </summary>
    /// <param name="Packet">SDP-пакет</param>
    /// <returns>true - информация разобрана успешно, false - нет</returns>
    public override bool ParseSdpMedia(string Packet, bool Requested)
    {
        string Request = (string)Packet.Clone();
        // Carriage returns and line feeds both become '%', so '%' can serve as the line-end
        // delimiter in later lookups; a CRLF pair turns into "%%".
        Request = Request.Replace("\r", "%");
        Request = Request.Replace("\n", "%");

        // 1 адрес хоста
        string thisLine = RTSPMessage.GetFieldValue(Request, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(thisLine))
        {
            ContentBase = thisLine;
        }

        // 2 параметр потока - только видео 
        Request = RTSPMessage.GetFieldValue(Request, "video", new char[] { ' ' }, new char[0]);

        // Request now holds only the text found after "video", because that lookup had no end
        // delimiters; the literal key "0" is searched in that narrowed text.
        VideoFormatId = RTSPMessage.GetFieldValue(Request, "0", new char[] { ' ' }, new char[] { ' ' });

        // тип полезной нагрузки RTP
        string thisLine2 = RTSPMessage.GetFieldValue(Request, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(thisLine2))
        {
            // int.Parse throws if the text between "RTP/AVP" and the next '%', '?' or space is not
            // a number.
            VideoRtpPayloadType = int.Parse(thisLine2);
        }
        else
        {
            // Without a video payload type the parse fails before the track id, the audio fields
            // or StreamType are set.
            return false;
        }

        // 4 номер потока
        VideoTrackId = "track" + RTSPMessage.GetFieldValue(Request, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // The choice depends on the inherited RequestedStreamType, so audio is parsed only for
        // AudioOnly or VideoAndAudio requests.
        if ((RequestedStreamType == RtspStreamType.AudioOnly) ||
             (RequestedStreamType == RtspStreamType.VideoAndAudio))
        {
            // This lookup runs on the text already narrowed to the video section, not on the whole
            // packet.
            Request = RTSPMessage.GetFieldValue(Request, "audio", new char[] { ' ' }, new char[0]);

            // тип полезной нагрузки RTP
            string thisLine1 = RTSPMessage.GetFieldValue(Request, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(thisLine1))
            {
                AudioRtpPayloadType = int.Parse(thisLine1);
                AudioTrackId = "track" + RTSPMessage.GetFieldValue(Request, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // Даем расширенный формат аудиоданных
                #region Формат аудиоданных
                Request = Request.ToLower();

                // Request was lowercased just above, so the codec checks below compare against
                // lowercase "mpeg", "726" and "amr".
                string codec = RTSPMessage.GetFieldValue(Request, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                // The writer packs a blob: a 4-byte int holding name.Length, then the UTF-8 bytes
                // of the name, then, for mpeg and g726 only, the raw UTF-8 bytes of one extra
                // value with no length prefix.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                System.IO.BinaryWriter w = new System.IO.BinaryWriter(ms);

                string name = string.Empty;

                // The checks run in order mpeg, 726, amr, and any other codec text, including an
                // empty one, falls through to mulaw.
                if (codec.Contains("mpeg"))
                {
                    name = (Basic.Deprecated.EncodingFormats.mpeg4).ToString();
                    string mode = RTSPMessage.GetFieldValue(Request, "mode", new char[] { ';' }, new char[] { '%' });

                    // name.Length counts characters; for the amr case the blob is 3,0,0,0 followed
                    // by 'a','m','r', seven bytes in all.
                    w.Write(name.Length);
                    w.Write(System.Text.Encoding.UTF8.GetBytes(name));
                    w.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else
                {
                    if (codec.Contains("726"))
                    {
                        name = (Basic.Deprecated.EncodingFormats.g726).ToString();
                        // The bits-per-sample text is taken from after "726", between '-' and '/'.
                        string bits_per_sample = RTSPMessage.GetFieldValue(Request, "726", new char[] { '-' }, new char[] { '/' });


                        w.Write(name.Length);
                        w.Write(System.Text.Encoding.UTF8.GetBytes(name));
                        w.Write(System.Text.Encoding.UTF8.GetBytes(bits_per_sample));
                    }
                    else
                    {
                        if (codec.Contains("amr"))
                        {
                            name = (Basic.Deprecated.EncodingFormats.amr).ToString();
                            w.Write(name.Length);
                            w.Write(System.Text.Encoding.UTF8.GetBytes(name));
                        }
                        else
                        {
                            name = (Basic.Deprecated.EncodingFormats.mulaw).ToString();
                            w.Write(name.Length);
                            w.Write(System.Text.Encoding.UTF8.GetBytes(name));
                        }
                    }
                }

                // The whole stream is copied from position 0 into AudioConfigBytes before the
                // writer and stream are closed below.
                AudioConfigBytes = new byte[(int)ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(AudioConfigBytes, 0, (int)ms.Length);

                w.Close();
                ms.Close();
                #endregion
                StreamType = RtspStreamType.VideoAndAudio; // аудиопарамерты успешно разобраны
            }
            else
            {
                StreamType = RtspStreamType.VideoOnly;
                // Requested audio with no audio payload type still counts as success; only video
                // is kept and the method goes on to return true.
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            StreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    /// Разбор информации по установке
    public override bool ParseSessionHeader(string Request, bool Requested)
    {
        // heart beat or timeout
        string thisLine = RTSPMessage.GetFieldValue(Request, "timeout", new char[] { '=' }, new char[0]);

        // A missing timeout field gives a default of 15 seconds; a non-numeric one makes int.Parse
        // throw.
        if (string.IsNullOrEmpty(thisLine))
            TimeoutSeconds = 15;
        else
            TimeoutSeconds = int.Parse(thisLine);

        // получаем Idсессии
        SessionId = RTSPMessage.GetFieldValue(Request, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

        // The session id is required; without it no range or ports are read.
        if (string.IsNullOrEmpty(SessionId))
            return false;

        // получеам номера портов
        InterleavedStart = RTSPMessage.GetFieldValue(Request, "interleaved", new char[] { '=' }, new char[] { '-' });

        // The interleaved range is tried first and client_port is the fallback; if neither yields
        // a start value the header is rejected.
        if (string.IsNullOrEmpty(InterleavedStart))
        {
            InterleavedStart = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(InterleavedStart))
                return false;
        }

        // With '-' as the start delimiter this reads the upper end of the range, so for 0-1 the
        // start lookup yields 0 and this yields 1.
        InterleavedEnd = RTSPMessage.GetFieldValue(Request, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(InterleavedEnd))
        {
            InterleavedEnd = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

            if (string.IsNullOrEmpty(InterleavedEnd))
                return false;
        }

        // client_port is read again here even when the interleaved range was used, so
        // ClientRtpPort is set whenever the header carries client_port.
        string thisLine2 = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '=' }, new char[] { '-' });

        // 5 видеопоток
        if (!string.IsNullOrEmpty(thisLine2)) 
            ClientRtpPort = int.Parse(thisLine2);

        thisLine2 = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (!string.IsNullOrEmpty(thisLine2)) 
            ClientRtcpPort = int.Parse(thisLine2);

        // server_port is optional; when it is absent, ServerRtpPort and ServerRtcpPort keep their
        // previous values.
        thisLine2 = RTSPMessage.GetFieldValue(Request, "server_port", new char[] { '=' }, new char[] { '-' });

        // UDP
        if (!string.IsNullOrEmpty(thisLine2)) 
            ServerRtpPort = int.Parse(thisLine2);

        thisLine2 = RTSPMessage.GetFieldValue(Request, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (!string.IsNullOrEmpty(thisLine2)) 
            ServerRtcpPort = int.Parse(thisLine2);

        // Success needs only the session id and both range ends; every port is optional.
        return true;
    }

    /// <summary>
    /// Разбор информации по аудио 
    /// </summary>
    public override bool ParseTransportHeader(string Request, bool Requested)
    {
        // The same range lookups as ParseSessionHeader are used, but the lower end is stored as
        // VideoInterleavedRange and the upper end as AudioInterleavedRange.
        VideoInterleavedRange = RTSPMessage.GetFieldValue(Request, "interleaved", new char[] { '=' }, new char[] { '-' });

        if (string.IsNullOrEmpty(VideoInterleavedRange))
        {
            VideoInterleavedRange = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(VideoInterleavedRange))
                return false;
        }

        // The upper end is required as well; a range with no '-' part falls back to client_port,
        // and if that also has no upper end the header is rejected.
        AudioInterleavedRange = RTSPMessage.GetFieldValue(Request, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(AudioInterleavedRange))
        {
            AudioInterleavedRange = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

            if (string.IsNullOrEmpty(AudioInterleavedRange))
                return false;
        }

        // The Transport* ports are filled from the same client_port and server_port pairs, each
        // parsed only when its text is present.
        string thisLine2 = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '=' }, new char[] { '-' });

        // 6 аудио
        if (!string.IsNullOrEmpty(thisLine2))
            TransportClientRtpPort = int.Parse(thisLine2);

        thisLine2 = RTSPMessage.GetFieldValue(Request, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (!string.IsNullOrEmpty(thisLine2))
            TransportClientRtcpPort = int.Parse(thisLine2);

        thisLine2 = RTSPMessage.GetFieldValue(Request, "server_port", new char[] { '=' }, new char[] { '-' });

        if (!string.IsNullOrEmpty(thisLine2))
            TransportServerRtpPort = int.Parse(thisLine2);

        thisLine2 = RTSPMessage.GetFieldValue(Request, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

        if (!string.IsNullOrEmpty(thisLine2))
            TransportServerRtcpPort = int.Parse(thisLine2);

        // As with the session header, success needs only both range ends; the port fields are
        // optional.
        return true;
    }
}
