/*
 * Parses RTSP response text into the session state inherited from RtspSessionState. ParseSdp
 * handles the DESCRIBE body: it turns line breaks into '%', reads Content-Base, cuts the text to
 * start at the video media line, takes the video payload number, control URL and H.264 SPS/PPS,
 * and, when audio was requested, reads the audio line and packs a codec descriptor into
 * AudioCodecConfig. ParseSetupResponse reads the timeout, session id and RTP/RTCP channel pair
 * from a SETUP reply, and ParseTransport reads the same pair into the Transport fields. Each
 * returns false when a required field is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Basic.Deprecated;
using Gardalor.Config;
using System.Text.RegularExpressions;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using Utils = TextParser;

public class SdpResponseParser2 : RtspSessionState
{
    /// <summary>
    /// Each array holds the H.264 frame start bytes followed by the decoded parameter set.
    /// </summary>
    public byte[] VideoSpsBytes;
    public byte[] VideoPpsBytes;

    public SdpResponseParser2()
    {
    }

    public override bool ParseSdp( string receivedMsg, bool withoutTimestamp )
    {
        string receivedMsgTmp = ( string )receivedMsg.Clone();
        // With CR and LF both turned into '%', every lookup below can use '%' alone as its line
        // terminator.
        receivedMsgTmp = receivedMsgTmp.Replace( "\r", "%" );
        receivedMsgTmp = receivedMsgTmp.Replace( "\n", "%" );

        string pathString;

        string setupFileUri = Utils.GetFieldValue( receivedMsgTmp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' } ).Trim();
        // An empty Content-Base leaves any earlier ContentBase value in place.
        if ( !String.IsNullOrEmpty( setupFileUri ) )
        {
            ContentBase = setupFileUri;
        }
         
        // Перевод всех букв к нижнему или верзнему регистру не работает:
        // разные пути тут имеют разное значение B1 или b1

        Regex regex = new Regex( @"m\s?=\s?video" );
        Match match = regex.Match( receivedMsgTmp );
        receivedMsgTmp = Utils.GetFieldValue(receivedMsgTmp, match.Value, new char[] { ' ' }, new char[] { } );
        
        // Reads from the trimmed copy, which starts at the video media line.
        VideoPayloadType = Utils.GetFieldValue(receivedMsgTmp, "0", new char[] { ' ' }, new char[] { ' ' } );

        if ( !withoutTimestamp )
        {
            // The text after 'RTP/AVP', up to '%', '?' or a space, is the payload number, e.g.
            // 'RTP/AVP 96%' gives 96; an empty value fails the whole parse.
            pathString = Utils.GetFieldValue( receivedMsgTmp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' } ); ;
            if ( !String.IsNullOrEmpty( pathString ) )
            {
                VideoPayloadNumber = int.Parse( pathString );
            }
            else
            {
                return false;
            }
        }
        else
        {
            // This branch passes the value after 'rtpmap:' straight to int.Parse, so a missing or
            // non-numeric value throws instead of returning false.
            VideoPayloadNumber = int.Parse( Utils.GetFieldValue( receivedMsgTmp, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' } ) ); ; 
        }

        if ( UseTrackNames )
        {
            VideoTrackUrl = "track" + Utils.GetFieldValue( receivedMsgTmp, "trac", new char[] { 'k' }, new char[] { '%', '?' } );
        }

        VideoControlUrl = Utils.GetFieldValue( receivedMsgTmp, "control", new char[] { ':' }, new char[] { '%' } );
        // A control value that does not contain 'rtsp' is dropped and stored as empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "" ;

        string sps = "";
        string pps = "";
        string sprop = "";

        // When HasAudioConfig is false, sps and pps stay empty and both arrays below hold only the
        // start bytes.
        if ( HasAudioConfig )
        {
            sprop = Utils.GetFieldValue( receivedMsgTmp, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' } );
            // The value splits at its first comma, so 'A,B' gives sps 'A' and pps 'B'; with no
            // comma Substring throws ArgumentOutOfRangeException, and invalid Base64 makes
            // FromBase64String throw FormatException.
            sps = sprop.Substring( 0, sprop.IndexOf( "," ) );
            pps = sprop.Substring( sprop.IndexOf( "," ) + 1, sprop.Length - sprop.IndexOf( "," ) - 1 );
        }
        byte[] startArray = FrameStartCodes.GetFrameStartBytes( VideoStreamFormats.H264 );
        VideoSpsBytes = ByteArrayJoiner.Concat2( startArray, Convert.FromBase64String( sps ) ).ToArray();
        VideoPpsBytes = ByteArrayJoiner.Concat2( startArray, Convert.FromBase64String( pps ) ).ToArray();

        if ( RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio )
        {
            regex = new Regex( @"m\s?=\s?audio" );
            match = regex.Match( receivedMsgTmp );
            // The audio line is searched for in text that already starts at the video line, so
            // only an audio section placed after the video section is found.
            receivedMsgTmp = Utils.GetFieldValue(receivedMsgTmp, match.Value, new char[] { ' ' }, new char[] { } );
            pathString = Utils.GetFieldValue( receivedMsgTmp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' } ); ;
            if ( !String.IsNullOrEmpty( pathString ) )
            {
                AudioPayloadType = int.Parse( pathString );

                if ( UseTrackNames )
                {
                    AudioTrackUrl = "track" + Utils.GetFieldValue( receivedMsgTmp, "trac", new char[] { 'k' }, new char[] { '%', '?' } ); ;
                }

                AudioControlUrl = Utils.GetFieldValue( receivedMsgTmp, "control", new char[] { ':' }, new char[] { '%' } );
                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                // After lowercasing, format is compared in lower case and the config text written
                // below is stored in lower case.
                receivedMsgTmp = receivedMsgTmp.ToLower();
                string format = Utils.GetFieldValue( receivedMsgTmp, "rtpmap", new char[] { ' '}, new char[] { '/'} );
                // AudioCodecConfig layout: a 4-byte little-endian int holding the name length, the
                // UTF-8 name, then optional codec text. For AAC the name 'AAC' gives 3 bytes after
                // the length, followed by the text after 'mode;'; G726 appends the rate after
                // '726-', while AMR and the G711U fallback append nothing.
                MemoryStream memStream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter( memStream );
                string encodeType = string.Empty;
                if ( format.Contains("mpeg"))
                {
                    encodeType = EncodingFormats.AAC.ToString();
                    string config = Utils.GetFieldValue( receivedMsgTmp, "mode", new char[] { ';' }, new char[] { '%' } );
                    writer.Write( encodeType.Length );
                    writer.Write(Encoding.UTF8.GetBytes( encodeType ));
                    writer.Write( Encoding.UTF8.GetBytes( config ) );
                }
                else if ( format.Contains("726"))
                {
                    encodeType = EncodingFormats.G726.ToString();
                    string rate = Utils.GetFieldValue( receivedMsgTmp, "726", new char[] { '-' }, new char[] { '/' } );
                    writer.Write( encodeType.Length );
                    writer.Write( Encoding.UTF8.GetBytes( encodeType ) );
                    writer.Write( Encoding.UTF8.GetBytes( rate ) );
                    
                }
                else if ( format.Contains("amr"))
                {
                    encodeType = EncodingFormats.AMR.ToString();
                    writer.Write( encodeType.Length );
                    writer.Write( Encoding.UTF8.GetBytes( encodeType ) );
                }
                else
                {
                    encodeType = EncodingFormats.G711U.ToString();
                    writer.Write( encodeType.Length );
                    writer.Write( Encoding.UTF8.GetBytes( encodeType ) );
                }
                AudioCodecConfig = new byte[ memStream.Length ];
                memStream.Seek( 0, SeekOrigin.Begin );
                memStream.Read( AudioCodecConfig, 0, ( int )memStream.Length );
                writer.Close();
                memStream.Close();
                // Finding an audio payload sets VideoAndAudio even when only AudioOnly was
                // requested.
                NegotiatedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // Missing audio does not fail the parse: the session drops to video only, logs an
                // error, and the method still returns true.
                NegotiatedStreamType = RtspStreamType.VideoOnly;
                Logger.LogError( "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук." );
            }
        }
        else
            NegotiatedStreamType = RtspStreamType.VideoOnly;

        return true;
    }

    public override bool ParseSetupResponse( string receivedMsg, bool withoutTimestamp )
    {
        string timeoutString = Utils.GetFieldValue( receivedMsg, "timeout", new char[] { '=' }, new char[] { } );
        if ( String.IsNullOrEmpty( timeoutString ) )
        {
            // A missing timeout defaults to 15.
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse( timeoutString );
        }

        // This reads the raw message, not the '%' copy, so '\n' and '\r' end the value along with
        // ';'.
        SessionId = Utils.GetFieldValue( receivedMsg, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' } );

        if ( String.IsNullOrEmpty( SessionId ) )
        {
            return false;
        }

        // The interleaved value is tried first and client_port is the fallback, e.g.
        // 'interleaved=0-1' gives RtpChannel '0' and RtcpChannel '1'; if neither key gives a value
        // the reply is rejected.
        RtpChannel = Utils.GetFieldValue( receivedMsg, "interleaved", new char[] { '=' }, new char[] { '-' } );
        if ( RtpChannel == string.Empty )
        {
            RtpChannel = Utils.GetFieldValue( receivedMsg, "client_port", new char[] { '=' }, new char[] { '-' } );
            if ( RtpChannel == string.Empty )
            {
                return false;
            }
        }

        RtcpChannel = Utils.GetFieldValue( receivedMsg, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' } );
        if ( RtcpChannel == string.Empty )
        {
            RtcpChannel = Utils.GetFieldValue( receivedMsg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' } );
            if ( RtcpChannel == string.Empty )
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Uses the same lookups as ParseSetupResponse but fills TransportRtpChannel and
    /// TransportRtcpChannel, and treats a null result as missing as well.
    /// </summary>
    public override bool ParseTransport( string receivedMsg, bool withoutTimestamp )
    {
        TransportRtpChannel = Utils.GetFieldValue( receivedMsg, "interleaved", new char[] { '=' }, new char[] { '-' } );
        if ( string.IsNullOrEmpty( TransportRtpChannel ) )
        {
            TransportRtpChannel = Utils.GetFieldValue( receivedMsg, "client_port", new char[] { '=' }, new char[] { '-' } );
            if ( string.IsNullOrEmpty( TransportRtpChannel ) )
            {
                return false;
            }
        }

        TransportRtcpChannel = Utils.GetFieldValue( receivedMsg, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' } );
        if ( string.IsNullOrEmpty( TransportRtcpChannel ) )
        {
            TransportRtcpChannel = Utils.GetFieldValue( receivedMsg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' } );
            if ( string.IsNullOrEmpty( TransportRtcpChannel ) )
            {
                return false;
            }
        }

        return true;
    }
}
