/*
 * Parses RTSP exchange text into properties inherited from RtspClientBase6, and also decodes the
 * hex config value of the video section into ConfigBytes2. TrySendRequest reads SDP: the video
 * payload type and track, then the config bytes. When PrimaryStreamType already includes audio, it
 * also reads the audio payload type, the audio track and a small codec description blob, which
 * goes into ConfigBytes. TryReadResponse and TryAuthenticate read the Session and transport fields
 * of a reply and store the same interleaved or port pairs in different properties. Each method
 * returns false on its first missing required field, and values set before that point stay set.
 */
using System;
using MideDor.DevCon.EasyN.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Basic.Deprecated;

/// <summary>
/// Differs from SdpVideoTrackParser only in the config decoding inside TrySendRequest and the
/// ConfigBytes2 field that this decoding fills.
/// </summary>
public class SdpConfigTrackParser : RtspClientBase6
{
    /// <summary>
    /// Decoded config bytes, at least 29 long with zero padding after the decoded data.
    /// </summary>
    public byte[] ConfigBytes2;
    public SdpConfigTrackParser() : base()
    {
    }

    #region SDP parse
    public override bool TrySendRequest(string text, bool flag)
    {
        // Line breaks become '%', so the '%' in the terminator sets below stops a value at the end
        // of its SDP line.
        text = text.Replace("\r", "%");
        text = text.Replace("\n", "%");

        text = FieldParser.GetFieldValue(text, "video", new char[] { ' ' }, new char[0]);
        // get rtp payload type 
        var payloadType = FieldParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(payloadType))
        {
            // int.Parse throws on a non-numeric payload type instead of returning false.
            DefaultPayloadType = int.Parse(payloadType);
        }
        else
        {
            return false;
        }
        // get track id
        SessionId = "track" +
            FieldParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // stream config ==================================
        // find value of config= provided in the SDP
        var config = FieldParser.GetFieldValue(text, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
        // An empty config value fails the whole parse before any audio handling.
        if (config == string.Empty)
            return false;
        //decode Base16(HEX)-encoded data
        config = config.ToUpper();
        // allocate array to hold one value per character
        var nibbles = new byte[config.Length];
        // Characters outside 0-9 and A-F match no case and leave their nibble at 0; upper-casing
        // first lets lowercase hex digits match.
        for (var i = 0; i < config.Length; i++)
        {
            
            switch (config.Substring(i, 1))
            {
                case "0": nibbles[i] = 0x0; break;
                case "1": nibbles[i] = 0x1; break;
                case "2": nibbles[i] = 0x2; break;
                case "3": nibbles[i] = 0x3; break;
                case "4": nibbles[i] = 0x4; break;
                case "5": nibbles[i] = 0x5; break;
                case "6": nibbles[i] = 0x6; break;
                case "7": nibbles[i] = 0x7; break;
                case "8": nibbles[i] = 0x8; break;
                case "9": nibbles[i] = 0x9; break;
                case "A": nibbles[i] = 0xA; break;
                case "B": nibbles[i] = 0xB; break;
                case "C": nibbles[i] = 0xC; break;
                case "D": nibbles[i] = 0xD; break;
                case "E": nibbles[i] = 0xE; break;
                case "F": nibbles[i] = 0xF; break;
            }
        }
        // put two characters values in one byte
        // always allocate at least 29 bytes
        var configBytes = new byte[Math.Max(29, nibbles.Length / 2)];
        // Pairs nibbles high then low; an odd trailing digit is dropped. Example: "0a1B" becomes
        // 0x0A, 0x1B followed by 27 zero bytes. The Min bound always equals nibbles.Length / 2,
        // because the array is never shorter than that.
        for (var i = 0; i < Math.Min(nibbles.Length / 2, configBytes.Length); i++)
        {
            configBytes[i] = (byte)(nibbles[i * 2] * 16 + nibbles[i * 2 + 1]);
        }
        ConfigBytes2 = configBytes;


        // get audio info

        if (PrimaryStreamType == RtspStreamType.AudioOnly || PrimaryStreamType == RtspStreamType.VideoAndAudio)
        {

            // The audio lookups search the text left by the video lookup at the top, not the full
            // SDP.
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
                // Returning here leaves the video fields and ConfigBytes2 already set.
                return false;
            }
            UserName = "track" +
            FieldParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });

            // get audio codec name
            var codecName = FieldParser.GetFieldValue(text, "rtpmap", new char[] { ' ' }, new char[] { '/' });

            // The blob starts with a 4-byte little-endian name length from
            // BinaryWriter.Write(int), followed by the ASCII name. For the mpeg and 726 cases, the
            // mode or bit-rate text follows with no length prefix. Example: a 3-character name
            // alone gives 7 bytes, 03 00 00 00 and the three letters.
            System.IO.MemoryStream configStream = new System.IO.MemoryStream();   // Create an in memory stream for configuration
            System.IO.BinaryWriter configWriter = new System.IO.BinaryWriter(configStream);
            var formatName = string.Empty;
            // Codec checks run in order: 'mpeg' in any case, then '726', then 'AMR'
            // case-sensitively. Anything else, including an empty name, is recorded as G711U.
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
            // The writes left the position at the end, so the stream must be rewound before its
            // bytes are read back.
            configStream.Seek(0, System.IO.SeekOrigin.Begin);
            configStream.Read(ConfigBytes, 0, (int)configStream.Length);
            configWriter.Close();
            configStream.Close();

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
    /// The Session value is required. The numbers before and after '-' in interleaved go to Url and
    /// Path, falling back to client_port when interleaved is absent, and both are required.
    /// Example: for client_port=5000-5001;server_port=6970-6971 with no interleaved, Url is "5000",
    /// Path "5001", RtpPort 5000, VideoHeight 5001, FrameRate 6970 and ChannelCount 6971.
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
        // The port reads below are optional; a missing value leaves the property as it was.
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
    /// Reads the same fields as TryReadResponse but stores them elsewhere: the interleaved or
    /// client_port pair in Transport and ContentBase, the client_port pair in SampleRate and
    /// RtpPort, and the server_port pair in RtcpPort and TrackId.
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
		// RtpPort takes the second client_port number here, while TryReadResponse stores the
		// first, so whichever method runs last decides it.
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
