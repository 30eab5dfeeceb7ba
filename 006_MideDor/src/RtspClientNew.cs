/*
 * Two RTSP-over-TCP sources and an SDP parser work together here. Each source constructor installs
 * its own parser as SessionState and seeds it, and each response check runs the base check first
 * and then hands the text to that parser. DESCRIBE goes to ParseSdpMedia, SETUP to
 * ParseSessionHeader, and the session setup to ParseTransportHeader. Start reads the stream type,
 * payload types and channel strings those calls stored, so it must come after all three checks. It
 * builds one OutgoingPacket2 per media kind and blocks in RtspSession2.ReceiveLoop on the TCP
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MideDor.DevCon.Huviron.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;


public class RtspPlainSource : RtspTcpSession
{
    /// <summary>
    /// Only url, login, rt, srvhost, srvport, locpath, lckVideo and lckAudio reach the base;
    /// running, hasAudio, keepAlive and alternateMode are kept only in SessionState.
    /// </summary>
    public RtspPlainSource(string url, string login, RtspStreamType rt,

        string srvhost, int srvport, string locpath, bool lckVideo, bool running, bool hasAudio, bool keepAlive, bool alternateMode, bool lckAudio)
        : base(url, login, rt, srvhost, srvport, locpath, lckVideo, lckAudio)
    {
        // SessionState is replaced before any field is set, so every later parse call and field
        // read in this class uses this RtpTransportParser.
        SessionState = new RtpTransportParser();
        SessionState.HasVideo = false;

        SessionState.ExtraHeader = url;
        SessionState.Origin = login;
        SessionState.IsRunning = running;
        SessionState.UseKeepAlive = keepAlive;
        SessionState.RequestedStreamType = rt;
        SessionState.HasAudio = hasAudio;
        SessionState.UseAlternateMode = alternateMode;
        // Path is appended right after the port with no separator, so any leading slash must come
        // from Path itself.
        SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", srvhost, srvport, Path);
        
    }

    protected override bool ValidateOptionsResponse(string response)
    {
        // Nothing is checked beyond the base class for OPTIONS.
        if (!base.ValidateOptionsResponse(response))
            return false;
        return true;
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        if (!base.ValidateDescribeResponse(response))
            return false;

        // The SDP parse fills the payload types, track ids and StreamType that Start reads.
        return SessionState.ParseSdpMedia(response, false);
    }

    protected override bool ValidateSetupResponse(string response)
    {
        if (!base.ValidateSetupResponse(response))
            return false;

        // This fills the session id and the InterleavedStart/InterleavedEnd strings used for the
        // video stream.
        return SessionState.ParseSessionHeader(response, false);
    }

    protected override bool ValidateSessionSetupResponse(string response)
    {
        if (!base.ValidateSessionSetupResponse(response))
            return false;

        // This fills VideoInterleavedRange/AudioInterleavedRange, which Start uses as the channel
        // pair for the audio stream.
        return SessionState.ParseTransportHeader(response, false);
    }

    /// <summary>
    /// Runs on the caller's thread and returns only when ReceiveLoop returns, so callers needing
    /// concurrency must call it on a worker.
    /// </summary>
    public override void Start(Action<byte[], bool> videoAction, Action<byte[], bool> audioAction,
        Action<byte[]> metaAction, CancellationToken cancellationToken)
    {
        List<OutgoingPacket2> strms = new List<OutgoingPacket2>();
        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.VideoOnly)
        {

            // Convert.ToByte parses each channel string and throws if it is not a number from 0 to
            // 255.
            OutgoingPacket2 loc_strm = new OutgoingPacket2(Convert.ToByte(SessionState.InterleavedStart), Convert.ToByte(SessionState.InterleavedEnd),
                SessionState.VideoRtpPayloadType, null, false,
                videoAction, metaAction);
            
            strms.Add(loc_strm);
        }

        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.AudioOnly)
        {

            OutgoingPacket2 loc_strm = new OutgoingPacket2(Convert.ToByte(SessionState.VideoInterleavedRange), Convert.ToByte(SessionState.AudioInterleavedRange),
                SessionState.AudioRtpPayloadType, null, false,
                               audioAction, metaAction);
            strms.Add(loc_strm);
        }

        // The list is empty when StreamType matches none of VideoAndAudio, VideoOnly or AudioOnly.
        if (strms.Count > 0)
        {
            // The connection's stream is passed for both stream parameters, so receiving runs over
            // the same TCP connection that carried the RTSP exchange.
            RtspSession2 rtspclient = new RtspSession2(TcpConnection.GetStream(), TcpConnection.GetStream(), strms, SessionState);
            rtspclient.ReceiveLoop(cancellationToken);
        }
        else
        {
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }
}


/// <summary>
/// Same flow as RtspPlainSource, except that it uses a ParamSetSdpParser and hands its config bytes
/// to the video callback before receiving starts.
/// </summary>
public class RtspParamSetSource : RtspTcpSession
{
    public RtspParamSetSource(string url, string login, RtspStreamType rt,

        string srvhost, int srvport, string locpath, bool lckVideo, bool running, bool hasAudio, bool keepAlive, bool alternateMode, bool lckAudio)
        : base(url, login, rt, srvhost, srvport, locpath, lckVideo, lckAudio)
    {
        // The constructor always assigns a ParamSetSdpParser here, which the cast in Start depends
        // on.
        SessionState = new ParamSetSdpParser();
        SessionState.HasVideo = false;

        SessionState.ExtraHeader = url;
        SessionState.Origin = login;
        SessionState.IsRunning = running;
        SessionState.UseKeepAlive = keepAlive;
        SessionState.RequestedStreamType = rt;
        SessionState.HasAudio = hasAudio;
        SessionState.UseAlternateMode = alternateMode;
        SessionState.ContentBase = string.Format("rtsp://{0}:{1}{2}", srvhost, srvport, Path);
    }

    protected override bool ValidateOptionsResponse(string response)
    {
        if (!base.ValidateOptionsResponse(response))
            return false;
        return true;
    }

    protected override bool ValidateDescribeResponse(string response)
    {
        if (!base.ValidateDescribeResponse(response))
            return false;

        return SessionState.ParseSdpMedia(response, false);
    }

    protected override bool ValidateSetupResponse(string response)
    {
        if (!base.ValidateSetupResponse(response))
            return false;

        return SessionState.ParseSessionHeader(response, false);
    }

    protected override bool ValidateSessionSetupResponse(string response)
    {
        if (!base.ValidateSessionSetupResponse(response))
            return false;

        return SessionState.ParseTransportHeader(response, false);
    }

    public override void Start(Action<byte[], bool> videoAction, Action<byte[], bool> audioAction,
        Action<byte[]> metaAction, CancellationToken cancellationToken)
    {
        List<OutgoingPacket2> strms = new List<OutgoingPacket2>();
        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.VideoOnly)
        {

            OutgoingPacket2 loc_strm = new OutgoingPacket2(Convert.ToByte(SessionState.InterleavedStart), Convert.ToByte(SessionState.InterleavedEnd),
                SessionState.VideoRtpPayloadType, null, false,
                videoAction, metaAction);

            strms.Add(loc_strm);

            // The cast yields the parser installed by the constructor as long as SessionState has
            // not been replaced since.
            ParamSetSdpParser paramSetParser = SessionState as ParamSetSdpParser;
            // Config bytes go to videoAction with the flag true before RtspSession2 is created, so
            // the consumer gets them ahead of any received frame; null arrays and arrays of four
            // bytes or fewer are skipped.
            if (paramSetParser.ConfigBytes != null && paramSetParser.ConfigBytes.Length > 4)
            {
                videoAction(paramSetParser.ConfigBytes, true);
            }
        }

        if (SessionState.StreamType == RtspStreamType.VideoAndAudio || SessionState.StreamType == RtspStreamType.AudioOnly)
        {

            OutgoingPacket2 loc_strm = new OutgoingPacket2(Convert.ToByte(SessionState.VideoInterleavedRange), Convert.ToByte(SessionState.AudioInterleavedRange),
                SessionState.AudioRtpPayloadType, null, false,
                               audioAction, metaAction);
            strms.Add(loc_strm);
        }

        if (strms.Count > 0)
        {
            RtspSession2 rtspclient = new RtspSession2(TcpConnection.GetStream(), TcpConnection.GetStream(), strms, SessionState);
            rtspclient.ReceiveLoop(cancellationToken);
        }
        else
        {
            throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
        }

    }
}


/// <summary>
/// Parses SDP, session and transport responses into the shared session fields, and also keeps
/// decoded SPS/PPS units.
/// </summary>
public class RtspSdpParser3 : RtspSessionParser
{
    /// <summary>
    /// Both arrays stay null until an SDP whose sprop-parameter-sets value contains a comma is
    /// parsed; each one then starts with the H.264 frame start bytes.
    /// </summary>
    public byte[] SpropSpsBytes;
    public byte[] SpropPpsBytes;

    public RtspSdpParser3()
    {

    }


    public override bool ParseSdpMedia(string response, bool http_methods_options_is_get_parameter)
    {
        // CR and LF both become '%', so '%' acts as the one line terminator in later lookups; for
        // example "Content-Base: x\r\n" becomes "Content-Base: x%%".
        string loc_resp = (string)response.Clone();
        loc_resp = loc_resp.Replace('\r', '%');
        loc_resp = loc_resp.Replace('\n', '%');
        string stringPayload, contentBase;
        contentBase =
            ResponseParser.GetFieldValue(loc_resp, "Content-Base", new char[] { ':', ' ' },
                new char[] { '%' }).Trim();
        // An empty Content-Base leaves any ContentBase already set unchanged.
        if (!string.IsNullOrEmpty(contentBase))
        {
            this.ContentBase = contentBase;
        }
        // From here loc_resp is the value returned for "video" with no end characters, and every
        // later lookup, including the audio ones, searches only that text.
        loc_resp = ResponseParser.GetFieldValue(loc_resp, "video", new char[] { ' ' }, new char[0]);

        // Unlike the other lookups, this one searches the original response.
        VideoFormatId = ResponseParser.GetFieldValue(response, "0", new char[] { ' ' }, new char[] { ' ' });
        // With the flag false the payload type comes from the text after "RTP/AVP", and an empty
        // result fails the parse; with it true it comes from rtpmap between ':' and a space or
        // 'H', and int.Parse throws on a non-numeric value.
        if (!http_methods_options_is_get_parameter)
        {
            stringPayload =
                ResponseParser.GetFieldValue(loc_resp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(stringPayload))
            {
                VideoRtpPayloadType = int.Parse(stringPayload);
            }
            else
            {
                return false;
            }
        }
        else
        {
            VideoRtpPayloadType = int.Parse(ResponseParser.GetFieldValue(loc_resp, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }


        // The id is "track" plus the text after the 'k' that follows "trac", up to '%' or '?'.
        VideoTrackId = "track" + ResponseParser.GetFieldValue(loc_resp, "trac".ToLower(), new char[] { 'k' }, new char[] { '%', '?' });


        string framedata = ResponseParser.GetFieldValue(loc_resp, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        // The value is split at its first comma, so any later comma stays in the PPS part. Both
        // parts are Base64-decoded, and Convert.FromBase64String throws FormatException on invalid
        // text. Without a comma both arrays keep their previous values.
        if (framedata != null && framedata.IndexOf(",") >= 0)
        {
            string sps = framedata.Substring(0, framedata.IndexOf(","));
            string pps = framedata.Substring(framedata.IndexOf(",") + 1, framedata.Length - framedata.IndexOf(",") - 1);

            var start_code = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);
            SpropSpsBytes = ByteArrayJoiner.Concat2(start_code, Convert.FromBase64String(sps)).ToArray();
            SpropPpsBytes = ByteArrayJoiner.Concat2(start_code, Convert.FromBase64String(pps)).ToArray();
        }

        // Audio fields are parsed only when audio was requested; otherwise StreamType is forced to
        // VideoOnly.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // This narrows the search text again, this time to what follows "audio" within the
            // video text.
            loc_resp = ResponseParser.GetFieldValue(loc_resp, "audio", new char[] { ' ' }, new char[0]);

            stringPayload =
                ResponseParser.GetFieldValue(loc_resp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(stringPayload))
            {
                AudioRtpPayloadType = int.Parse(stringPayload);
                AudioTrackId = "track" + ResponseParser.GetFieldValue(loc_resp, "trac".ToLower(), new char[] { 'k' }, new char[] { '%', '?' });

                // Lowercasing makes codec matching case-insensitive; for example "MPEG4-GENERIC"
                // becomes "mpeg4-generic" and takes the aac branch.
                loc_resp = loc_resp.ToLower();
                string formatName = ResponseParser.GetFieldValue(loc_resp, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                // AudioConfigBytes holds a 4-byte little-endian codec name length from
                // BinaryWriter.Write(int), then the UTF-8 name, then for aac the mode text or for
                // 726 the bitrate text, with no length prefix. For "aac" that gives 03 00 00 00
                // 'a' 'a' 'c' and then the mode bytes.
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                String codec = string.Empty;

                // Checks run in the order mpeg, 726, amr, and anything else is treated as g711.
                if (formatName.Contains("mpeg"))
                {
                    codec = Basic.Deprecated.EncodingFormats.aac.ToString();
                    string mode = ResponseParser.GetFieldValue(loc_resp, "mode", new char[] { ';' }, new char[] { '%' });
                    bw.Write(codec.Length);
                    bw.Write(Encoding.UTF8.GetBytes(codec));
                    bw.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (formatName.Contains("726"))
                {
                    codec = Basic.Deprecated.EncodingFormats.alaw.ToString();
                    string bitrate = ResponseParser.GetFieldValue(loc_resp, "726", new char[] { '-' }, new char[] { '/' });
                    bw.Write(codec.Length);
                    bw.Write(Encoding.UTF8.GetBytes(codec));
                    bw.Write(Encoding.UTF8.GetBytes(bitrate));
                }
                else if (formatName.Contains("amr"))
                {
                    codec = Basic.Deprecated.EncodingFormats.amr.ToString();
                    bw.Write(codec.Length);
                    bw.Write(Encoding.UTF8.GetBytes(codec));
                }
                else
                {
                    codec = Basic.Deprecated.EncodingFormats.g711.ToString();
                    bw.Write(codec.Length);
                    bw.Write(Encoding.UTF8.GetBytes(codec));
                }

                // The bytes are copied out before the writer and stream are closed, because the
                // stream cannot be read after closing.
                AudioConfigBytes = new byte[ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(AudioConfigBytes, 0, (int)ms.Length);
                bw.Close();
                ms.Close();

                // Any audio payload found yields VideoAndAudio, even when AudioOnly was requested.
                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // A missing audio payload only downgrades to VideoOnly and logs an error; the
                // parse still succeeds.
                StreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            StreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }


    public override bool ParseSessionHeader(string response, bool http_methods_options_is_get_parameter)
    {
        // With no timeout field TimeoutSeconds defaults to 15; otherwise int.Parse throws if the
        // text is not a number.
        var timeout = ResponseParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { });

        if (string.IsNullOrEmpty(timeout))
            TimeoutSeconds = 15;
        else
            TimeoutSeconds = int.Parse(timeout);

        // A response without a Session value fails the parse before any channel field is touched.
        SessionId = ResponseParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // Start is the text between '=' and '-' and End the text between '-' and ';' or a line
        // break, so "interleaved=0-1" gives "0" and "1". client_port is the fallback for each one,
        // and the parse fails only when both lookups return string.Empty.
        InterleavedStart = ResponseParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (InterleavedStart == string.Empty)
        {
            InterleavedStart = ResponseParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            
            if (InterleavedStart == string.Empty)
            {
                return false;
            }
        }

        InterleavedEnd = ResponseParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            
        if (InterleavedEnd == string.Empty)
        {
            InterleavedEnd = ResponseParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
           
            if (InterleavedEnd == string.Empty)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the same interleaved/client_port pattern as ParseSessionHeader but into
    /// VideoInterleavedRange/AudioInterleavedRange, and treats null as well as empty as missing;
    /// for example "interleaved=2-3" gives "2" and "3".
    /// </summary>
    public override bool ParseTransportHeader(string response, bool http_methods_options_is_get_parameter)
    {
        VideoInterleavedRange =
             ResponseParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(VideoInterleavedRange))
        {
            VideoInterleavedRange =
                ResponseParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(VideoInterleavedRange))
            {
                return false;
            }
        }

        AudioInterleavedRange =
            ResponseParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AudioInterleavedRange))
        {
            AudioInterleavedRange =
                ResponseParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            
            if (string.IsNullOrEmpty(AudioInterleavedRange))
            {
                return false;
            }
        }

        return true;
    }
}
