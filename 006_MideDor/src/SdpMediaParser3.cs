/*
 * Reads a camera's RTSP answers into the settings inherited from StreamSessionBase. ExecuteCommand
 * takes the SDP body of a DESCRIBE reply and sets the video payload type and track, the H.264 SPS
 * and PPS (each with frame start bytes in front) and, when audio is requested, the audio payload
 * type, track and a codec block in Payload. ExpectResponse and ReadResponse take the session value
 * and a pair of channel or port numbers from the video and audio SETUP replies. Each method
 * returns false as soon as a value it needs is missing.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using Gardalor.Config;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;
using Basic.Deprecated;
//$ANALYZER-IGNORE-START$
/// <summary>
/// RTSP-communication parameters that used in Base.
/// For simple parameter processing
/// </summary>
public class SdpMediaParser3 : StreamSessionBase
{
    /// <summary>
    /// SPS-vector (specific for H.264-media-description in RTP)
    /// </summary>
    public byte[] SpsNalUnit;

    /// <summary>
    /// PPS-vector (specific for H.264-media-description in RTP)
    /// </summary>
    public byte[] PpsNalUnit;

    /// <summary>
    /// Constructor
    /// </summary>
    public SdpMediaParser3()
    {
    }

    /// <summary>
    /// Parse response from video camera after DESCRIBE command (for video stream).
    /// (Spec for URN video stream)
    /// </summary>
    /// <param name="response">Response from video camera</param>
    /// <returns>true - if response parsed normally; otherwise - false</returns>
    public override bool ExecuteCommand(string response, bool isDvr)
    {
        string 
			media = (string)response.Clone();

        // Both CR and LF become '%', so every line end turns into one character that later lookups
        // can use as an end character; "a=control:track1\r\n" becomes "a=control:track1%%".
        media = media.Replace("\r", "%");
        media = media.Replace("\n", "%");

        // All later lookups, the audio one included, search this narrowed text rather than the
        // whole response.
        media = ResponseParser.GetFieldValue
            (
            media
            , "video"
            , new char[] { ' ' }
            , new char[0]
            );

        // The two branches read the same payload number from different SDP lines: for "m=video 0
        // RTP/AVP 96%" the value after "RTP/AVP" ends at '%' and gives "96"; on the DVR branch
        // "a=rtpmap:96 H264/90000" gives the text from ':' up to ' ' or 'H', also "96".
        if (!isDvr)
        {
            string 
				videoPayload =
                ResponseParser.GetFieldValue
                    (
                    media
                    , "RTP/AVP"
                    , new char[] { ' ' }
                    , new char[] { '%', '?', ' ' }
                    );

            if (!String.IsNullOrEmpty(videoPayload))
            {
                PayloadTypeVideo = int.Parse(videoPayload);
            }
            else
            {
                return false;
            }
        }
        else
        {
            // There is no empty check on this branch, so a missing rtpmap makes Int32.Parse throw
            // instead of returning false.
            PayloadTypeVideo =
                Int32.Parse
                (
                    ResponseParser.GetFieldValue
                    (
                        media
                        , "rtpmap"
                        , new char[] { ':' }
                        , new char[] { ' ', 'H' }
                    )
                );
        }

        // Lookup begins at 'k', so the word "track" is added back: "a=control:track1%" gives "1"
        // and Path becomes "track1".
        Path = 
            "track" +

            ResponseParser.GetFieldValue
                (
                media
                ,"trac"
                , new char[] { 'k' }
                , new char[] { '%', '?' }
                );

        string
            parameterSets =
            ResponseParser.GetFieldValue
                (
                media
                , "sprop-parameter-sets"
                , new char[] { '=' }
                , new char[] { '%', '?', ' ', ';' }
                );

        // sprop-parameter-sets holds "SPS,PPS" in Base64. Without the field or a comma, the parse
        // returns false. Invalid Base64 makes FromBase64String throw.
        if (String.IsNullOrEmpty(parameterSets) || parameterSets.IndexOf(",") < 0)
        {
            return false;
        }
        // Splits at the first comma: for "SS,PPP" (length 6, comma at 2) sps is the 2 characters
        // before the comma.
        string 
			sps =
				parameterSets.
					Substring
						(
						0,
						parameterSets.
							IndexOf(",")
						);

        // pps starts one past the comma and takes Length - comma - 1 characters: 6 - 2 - 1 = 3, so
        // "PPP".
        string 
			pps =
				parameterSets.
					Substring
						(
						parameterSets.
							IndexOf(",") + 1,
						parameterSets.Length -
							parameterSets.
								IndexOf(",") - 1
						);


        // Each decoded parameter set gets the H.264 frame start bytes in front of it, so SPS and
        // PPS are stored in the same framed form.
        byte[] 
			frameStart = 
			FrameStartCodes.
				GetFrameStartBytes
					(
					VideoStreamFormats.H264
					);

        SpsNalUnit =
            ByteArrayJoiner.Concat2(frameStart, Convert.FromBase64String(sps)).ToArray();

        PpsNalUnit =
            ByteArrayJoiner.Concat2(frameStart, Convert.FromBase64String(pps)).ToArray();

        // Audio is parsed only when the caller asked for audio; otherwise the stream is marked
        // video only at the end.
        if 
			(
				PrimaryStreamType == RtspStreamType.AudioOnly 
			|| PrimaryStreamType == RtspStreamType.VideoAndAudio
           )
        {

            media = ResponseParser.GetFieldValue
                (
                media
                , "audio"
                , new char[] { ' ' }
                , new char[0]
                );

            // An empty result here is not a failure; it drops the session to video only and logs
            // an error in the else branch.
            string 
				audioPayload = ResponseParser.GetFieldValue
                    (
                    media
                    , "RTP/AVP"
                    , new char[] { ' ' }
                    , new char[] { '%', '?', ' ' }
                    );

            if (!string.IsNullOrEmpty(audioPayload))
            {
                PayloadTypeAudio =
                    Int32.Parse(audioPayload);

                // Query holds the audio track name, built with the same "track" prefix as Path.
                Query = "track" +
                    ResponseParser.GetFieldValue
                        (
                        media
                        , "trac"
                        , new char[] { 'k' }
                        , new char[] { '%', '?' }
                        );

                // The codec name runs from the space after "rtpmap" up to '/': "a=rtpmap:97
                // mpeg4-generic/16000" gives "mpeg4-generic".
                string 
					rtpMap =
                    ResponseParser.GetFieldValue
                        (
                        media
                        , "rtpmap"
                        , new char[] { ' ' }
                        , new char[] { '/' }
                        );

                // Payload layout: BinaryWriter.Write(int) puts the name's length as 4
                // little-endian bytes, then the ASCII name; AAC and G.726 add one more ASCII
                // string with no length, so a reader takes it as the rest of the buffer.
                MemoryStream 
					stream = new MemoryStream();
                BinaryWriter 
					writer = new BinaryWriter(stream);

                string 
					formatName = string.Empty;

                // The checks use case-sensitive Contains in this order, and any name that matches
                // none of them is treated as G.711 mu-law.
                if (rtpMap.Contains("mpeg"))
                {

                    formatName = EncodingFormats.AAC.ToString();

                    string 
						mode =
                        ResponseParser.GetFieldValue
                            (
                            media
                            , "mode"
                            , new char[] { ';' }
                            , new char[] { '%' }
                            );

                    // For AAC the enum name gives "AAC", so the block starts with 3, then "AAC",
                    // then the mode text.
                    writer.Write(formatName.Length);
                    writer.Write(ASCIIEncoding.ASCII.GetBytes(formatName));
                    writer.Write(ASCIIEncoding.ASCII.GetBytes(mode));

                }
                else if (rtpMap.Contains("726"))
                {

                    formatName = EncodingFormats.G726_32.ToString();

                    // For "a=rtpmap:97 G726-32/8000" the text between '-' and '/' is "32", written
                    // after the 7-character name "G726_32".
                    string 
						bitRate =
                        ResponseParser.GetFieldValue
                            (
                            media
                            , "726"
                            , new char[] { '-' }
                            , new char[] { '/' }
                            );

                    writer.Write(formatName.Length);
                    writer.Write(ASCIIEncoding.ASCII.GetBytes(formatName));
                    writer.Write(ASCIIEncoding.ASCII.GetBytes(bitRate));

                }
                else if (rtpMap.Contains("AMR"))
                {
                    formatName = EncodingFormats.AMR.ToString();

                    writer.Write(formatName.Length);
                    writer.Write(ASCIIEncoding.ASCII.GetBytes(formatName));
                }
                else
                {
                    formatName = EncodingFormats.G711U.ToString();

                    writer.Write(formatName.Length);
                    writer.Write(ASCIIEncoding.ASCII.GetBytes(formatName));
                }

                // Payload is sized from the stream length, so it holds exactly the bytes written
                // above.
                Payload = new byte[(int)stream.Length];

                // Writing leaves the position at the end; without this Seek the Read would copy no
                // bytes.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(Payload, 0, (int)stream.Length);

                writer.Close();
                stream.Close();

                // This is set to VideoAndAudio even when the caller asked for audio only.
                SecondaryStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                SecondaryStreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            SecondaryStreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    /// <summary>
    /// Parse response from video camera after SETUP command.
    /// (Spec for URN video stream).
    /// </summary>
    /// <param name="response">Response from video camera</param>
    /// <returns>true - if response parsed normally; otherwise - false</returns>
    public override bool ExpectResponse(string response, bool isDvr)
    {
        // The session value is taken after ':' up to ';' or a line end, so "Session:
        // 1234;timeout=60" keeps the id and drops the timeout part.
        Boundary = ResponseParser.GetFieldValue
                                        (
                                        response
                                        , "Session"
                                        , new char[] { ':' }
                                        , new char[] { ';', '\n', '\r' }
                                        );
        // Without a session value the later requests that carry it cannot be built, so the parse
        // fails here.
        if (String.IsNullOrEmpty(Boundary))
        {
            return false;
        }

        // For "interleaved=0-1" this gives "0", the number between '=' and '-'.
        Host = ResponseParser.GetFieldValue
                                        (
                                        response
                                        , "interleaved"
                                        , new char[] { '=' }
                                        , new char[] { '-' }
                                        );

        // A transport line with client_port instead of interleaved is read the same way; the parse
        // fails only if neither is present.
        if (Host == string.Empty)
        {
            Host = ResponseParser.GetFieldValue
                                            (
                                            response
                                            , "client_port"
                                            , new char[] { '=' }
                                            , new char[] { '-' }
                                            );
            if (Host == string.Empty)
            {
                return false;
            }
        }

        // The second number runs from '-' to ';' or the line end: "interleaved=0-1;" gives "1".
        UserName = ResponseParser.GetFieldValue
                                        (
                                        response
                                        , "interleaved"
                                        , new char[] { '-' }
                                        , new char[] { ';', '\n', '\r' }
                                        );

        if (UserName == string.Empty)
        {
            UserName = ResponseParser.GetFieldValue
                                            (
                                            response
                                            , "client_port"
                                            , new char[] { '-' }
                                            , new char[] { ';', '\n', '\r' }
                                            );
            if (UserName == string.Empty)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Parse response from video camera after SETUP command.
    /// (Spec for URN video stream).
    /// </summary>
    /// <param name="response">Response from video camera</param>
    /// <returns>true - if response parsed normally; otherwise - false</returns>
    public override bool ReadResponse(string response, bool isDvr)
    {

        // Same two-number extraction as ExpectResponse, here for the audio SETUP:
        // "interleaved=2-3" gives "2" here and "3" in AuthToken; there is no session check in this
        // method.
        Realm = ResponseParser.GetFieldValue
                                        (
                                        response
                                        , "interleaved"
                                        , new char[] { '=' }
                                        , new char[] { '-' }
                                        );

        // Unlike ExpectResponse, these checks use IsNullOrEmpty, so a null result also counts as
        // missing.
        if (string.IsNullOrEmpty(Realm))
        {
            Realm = ResponseParser.GetFieldValue
                                            (
                                            response
                                            , "client_port"
                                            , new char[] { '=' }
                                            , new char[] { '-' }
                                            );
            if (string.IsNullOrEmpty(Realm))
            {
                return false;
            }
        }

        AuthToken = ResponseParser.GetFieldValue
                                        (
                                        response
                                        , "interleaved"
                                        , new char[] { '-' }
                                        , new char[] { ';', '\n', '\r' }
                                        );

        if (string.IsNullOrEmpty(AuthToken))
        {
            AuthToken = ResponseParser.GetFieldValue
                                            (
                                            response
                                            , "client_port"
                                            , new char[] { '-' }
                                            , new char[] { ';', '\n', '\r' }
                                            );
            if (string.IsNullOrEmpty(AuthToken))
            {
                return false;
            }
        }
        return true;
    }
}
//$ANALYZER-IGNORE-END$
