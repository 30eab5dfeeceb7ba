/*
 * Parses RTSP text into properties inherited from RtspClientBase6, without decoding any video
 * config. TrySendRequest reads the video payload type and track from SDP. Only when
 * PrimaryStreamType already includes audio does it also read the audio payload type, the audio
 * track and a codec description blob written to ConfigBytes; it then sets SecondaryStreamType.
 * TryReadResponse and TryAuthenticate read the Session and transport fields of a reply, treating
 * the interleaved pair, or else the client_port pair, as required and the port pairs as optional.
 * Each method returns false on its first missing required field, and properties set before that
 * point keep their new values.
 */
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Basic.Deprecated;

public class SdpVideoTrackParser : RtspClientBase6
{
    public SdpVideoTrackParser():base()
    {
        
    }

    #region SDP parse
    /// <summary>
    /// Reads SDP text and fails when the video payload type is missing, or when audio is expected
    /// and the audio payload type is missing.
    /// </summary>
    public override bool TrySendRequest(string text, bool flag)
    {
        // CR and LF become '%', so each value below stops at the end of its line, as the '%'
        // terminators expect.
        text = text.Replace("\r", "%");
        text = text.Replace("\n", "%");

        text = FieldParser.GetFieldValue(text, "video", new char[] { ' ' }, new char[0]);
        // get rtp payload type 
        var payloadType = FieldParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(payloadType))
        {
            // A non-numeric payload type makes int.Parse throw rather than return false.
            DefaultPayloadType = int.Parse(payloadType);
        }
        else
        {
            return false;
        }
        // get track id
        SessionId = "track" +
            FieldParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // get audio info

        if (PrimaryStreamType == RtspStreamType.AudioOnly || PrimaryStreamType == RtspStreamType.VideoAndAudio)
        {

            // The audio media line is looked up inside the text returned by the video lookup, not
            // in the full SDP.
            text = FieldParser.GetFieldValue(text, "audio", new char[] { ' ' }, new char[0]);

            payloadType = FieldParser.GetFieldValue(
                text, "RTP/AVP", new char[] { ' ' },
                new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(payloadType))
            {
                AlternatePayloadType = int.Parse(payloadType);
            }
            else
            {
                // Returning here leaves DefaultPayloadType and SessionId already set.
                return false;
            }
            UserName = "track" +
            FieldParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

            // get audio codec name
            var codecName = FieldParser.GetFieldValue(text, "rtpmap", new char[] { ' ' }, new char[] { '/' });

            // ConfigBytes receives a 4-byte little-endian name length, then the ASCII name, then,
            // for mpeg or 726 codecs, the mode or bit-rate text with no length prefix. Example: a
            // 3-character name alone gives 7 bytes.
            System.IO.MemoryStream configStream = new System.IO.MemoryStream();   // Create an in memory stream for configuration
            System.IO.BinaryWriter configWriter = new System.IO.BinaryWriter(configStream);
            var formatName = string.Empty;
            // 'mpeg' matches in any case, while '726' and 'AMR' match only as written; unmatched
            // or empty codec names fall back to G711U.
            if (codecName.IndexOf("mpeg", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                formatName = EncodingFormats.MPEG4GenericAudio.ToString();
                var mode = FieldParser.GetFieldValue(text, "mode", new char[] { ';' }, new char[] { '%' });
                configWriter.Write(formatName.Length);
                configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
                configWriter.Write(System.Text.Encoding.ASCII.GetBytes(mode));
            }
            else if (codecName.Contains("726"))
            {
                formatName = EncodingFormats.G726.ToString();
                var bitRate = FieldParser.GetFieldValue(text, "726", new char[] { '-' }, new char[] { '/' });
                configWriter.Write(formatName.Length);
                configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
                configWriter.Write(System.Text.Encoding.ASCII.GetBytes(bitRate));
            }
            else if (codecName.Contains("AMR"))
            {
                formatName = EncodingFormats.AMR.ToString();
                configWriter.Write(formatName.Length);
                configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
            }
            else
            {
                formatName = EncodingFormats.G711U.ToString();
                configWriter.Write(formatName.Length);
                configWriter.Write(System.Text.Encoding.ASCII.GetBytes(formatName));
            }
            // save cnfiguration
            ConfigBytes = new byte[configStream.Length];
            // The stream must be rewound first, because the writer left its position at the end.
            configStream.Seek(0, System.IO.SeekOrigin.Begin);
            configStream.Read(ConfigBytes, 0, (int)configStream.Length);
            configWriter.Close();
            configStream.Close();

            // SecondaryStreamType records whether the audio section was parsed.
            SecondaryStreamType = RtspStreamType.VideoAndAudio;
        }
        else
        {
            SecondaryStreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }
    #endregion

    #region Session parser
    /// <summary>
    /// The Session value is required, and so is the interleaved pair, or the client_port pair when
    /// interleaved is absent, which goes to Url and Path. The client_port and server_port numbers
    /// then fill RtpPort, VideoHeight, FrameRate and ChannelCount only when present. Example:
    /// client_port=5000-5001 without interleaved gives Url "5000" and Path "5001".
    /// </summary>
    public override bool TryReadResponse(string text, bool flag)
    {
        // SETUP's answer

        Server = FieldParser.GetFieldValue(
            text, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(Server)) return false;

        Url = FieldParser.GetFieldValue(
            text, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(Url))
        {
            Url = FieldParser.GetFieldValue(
                text,"client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(Url)) return false;
        }
        Path = FieldParser.GetFieldValue(
            text,"interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(Path))
        {
            Path = FieldParser.GetFieldValue(
                text, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(Path)) return false;
        }
        // Absent ports leave these properties as they were.
        var port = FieldParser.GetFieldValue(
            text, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            RtpPort = int.Parse(port);
        }
        port = FieldParser.GetFieldValue(
            text, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            VideoHeight = int.Parse(port);
        }
        port = FieldParser.GetFieldValue(
            text, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(port))
        {
            FrameRate = int.Parse(port);
        }
        port = FieldParser.GetFieldValue(
            text, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(port))
        {
            ChannelCount = int.Parse(port);
        }
        return true;
    }
    #endregion

    #region PLAY parser

    /// <summary>
    /// Stores the required transport pair in Transport and ContentBase, and the optional ports in
    /// SampleRate, RtpPort, RtcpPort and TrackId.
    /// </summary>
    public override bool TryAuthenticate(string text, bool flag)
	{
		Transport = FieldParser.GetFieldValue(
	        text, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(Transport))
		{
			Transport = FieldParser.GetFieldValue(
				text, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(Transport)) return false;
		}

		ContentBase = FieldParser.GetFieldValue(
			text, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(ContentBase))
		{
			ContentBase = FieldParser.GetFieldValue(
				text, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(ContentBase)) return false;
		}

		var port = FieldParser.GetFieldValue(
			text, "client_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			SampleRate = int.Parse(port);
		}
		// RtpPort gets the second client_port number here but the first in TryReadResponse, so the
		// later call overwrites the earlier value.
		port = FieldParser.GetFieldValue(
			text, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
			RtpPort = int.Parse(port);
		port = FieldParser.GetFieldValue(
			text, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			RtcpPort = int.Parse(port);
		}
		port = FieldParser.GetFieldValue(
			text, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			TrackId = int.Parse(port);
		}
        return true;
    }
    #endregion
}
