/*
 * Fills the base class fields from RTSP reply text. ParseMediaDescription reads the video payload
 * type, track id and hex config from a session description, turns the config into ConfigData and,
 * when audio is wanted, builds AudioConfigData from the audio rtpmap and sets StreamType.
 * ParseTransportHeader fills the session id, channel pair and ports, while ParseInterleavedPorts
 * fills the Transport-prefixed copies of the channel and port fields without needing a Session.
 * Each returns false when a required value is missing.
 */
using System;
using System.IO;
using System.Text;

public class RtspResponseParser6 : RtspResponseParserBase
{
	public byte[] ConfigData;

	public override bool ParseMediaDescription(string description, bool flag)
	{
		// Turning CR and LF into '%' lets '%' act as the line end in the lookups below.
		description = description.Replace("\r", "%");
		description = description.Replace("\n", "%");
		// description is replaced by the value found for "video", so every later lookup, the audio
		// ones included, searches only that value.
		description = StringParser.GetFieldValue(description, "video", new char[1] { ' ' }, new char[0]);
		string payloadType = StringParser.GetFieldValue(description, "RTP/AVP", new char[1] { ' ' }, new char[3] { '%', '?', ' ' });
		if (!string.IsNullOrEmpty(payloadType))
		{
			// int.Parse throws if the value found is not a plain number.
			VideoPayloadType = int.Parse(payloadType);
		}
		else
		{
			return false;
		}
		// The value after "trac" and 'k' is appended to "track", so a value of "1" gives "track1".
		VideoTrackId = "track" + StringParser.GetFieldValue(description, "trac", new char[1] { 'k' }, new char[2] { '%', '?' });
		string configHex = StringParser.GetFieldValue(description, "config", new char[1] { '=' }, new char[6] { ';', '%', '.', ',', ' ', '\t' });
		if (configHex == string.Empty)
		{
			return false;
		}
		// Upper-casing lets lowercase hex digits match the cases below; any other character goes
		// to default and its nibble stays 0.
		configHex = configHex.ToUpper();
		byte[] nibbles = new byte[configHex.Length];
		for (int i = 0; i < configHex.Length; i++)
		{
			switch (configHex.Substring(i, 1))
			{
			case "0":
				nibbles[i] = 0;
				continue;
			case "1":
				nibbles[i] = 1;
				continue;
			case "2":
				nibbles[i] = 2;
				continue;
			case "3":
				nibbles[i] = 3;
				continue;
			case "4":
				nibbles[i] = 4;
				continue;
			case "5":
				nibbles[i] = 5;
				continue;
			case "6":
				nibbles[i] = 6;
				continue;
			case "7":
				nibbles[i] = 7;
				continue;
			case "8":
				nibbles[i] = 8;
				continue;
			case "9":
				nibbles[i] = 9;
				continue;
			case "A":
				nibbles[i] = 10;
				continue;
			case "B":
				nibbles[i] = 11;
				continue;
			case "C":
				nibbles[i] = 12;
				continue;
			case "D":
				nibbles[i] = 13;
				continue;
			case "E":
				nibbles[i] = 14;
				continue;
			case "F":
				// Only "F" breaks out of the switch to the assignment after it; every other case
				// continues the loop.
				break;
			default:
				continue;
			}
			nibbles[i] = 15;
		}
		// Pairs of nibbles form bytes, high nibble first; an odd last nibble is dropped and the
		// array is at least 29 long, zero-padded. For "0a1f": nibbles 0, 10, 1, 15 give 0x0A, 0x1F
		// and 27 zero bytes.
		byte[] configBytes = new byte[Math.Max(29, nibbles.Length / 2)];
		for (int j = 0; j < Math.Min(nibbles.Length / 2, configBytes.Length); j++)
		{
			configBytes[j] = (byte)(nibbles[j * 2] * 16 + nibbles[j * 2 + 1]);
		}
		ConfigData = configBytes;
		// Audio is looked up only when DesiredStreamType is AudioOnly or VideoAndAudio; otherwise
		// StreamType is VideoOnly.
		if (DesiredStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || DesiredStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
		{
			description = StringParser.GetFieldValue(description, "audio", new char[1] { ' ' }, new char[0]);
			string audioPayload = StringParser.GetFieldValue(description, "RTP/AVP", new char[1] { ' ' }, new char[3] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(audioPayload))
			{
				AudioPayloadType = int.Parse(audioPayload);
				AudioTrackId = "track" + StringParser.GetFieldValue(description, "trac", new char[1] { 'k' }, new char[2] { '%', '?' });
				string rtpMap = StringParser.GetFieldValue(description, "rtpmap", new char[1] { ' ' }, new char[1] { '/' });
				// AudioConfigData holds a 4-byte little-endian name length written by
				// BinaryWriter.Write(int), the ASCII enum name, then for AAC the mode text and for
				// G.726 the bit-rate text, neither length-prefixed. The Contains checks are
				// case-sensitive, and an rtpmap matching none of them is taken as G711U.
				MemoryStream memoryStream = new MemoryStream();
				BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
				string formatName = string.Empty;
				if (rtpMap.Contains("mpeg"))
				{
					formatName = Basic.Deprecated.EncodingFormats.MPEG4_AAC.ToString();
					string mode = StringParser.GetFieldValue(description, "mode", new char[1] { ';' }, new char[1] { '%' });
					binaryWriter.Write(formatName.Length);
					binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
					binaryWriter.Write(Encoding.ASCII.GetBytes(mode));
				}
				else if (rtpMap.Contains("726"))
				{
					formatName = Basic.Deprecated.EncodingFormats.G726.ToString();
					// For a bit-rate value of "32" the data is the length 4, then "G726", then
					// "32".
					string bitRate = StringParser.GetFieldValue(description, "726", new char[1] { '-' }, new char[1] { '/' });
					binaryWriter.Write(formatName.Length);
					binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
					binaryWriter.Write(Encoding.ASCII.GetBytes(bitRate));
				}
				else if (rtpMap.Contains("AMR"))
				{
					formatName = Basic.Deprecated.EncodingFormats.AMR.ToString();
					binaryWriter.Write(formatName.Length);
					binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
				}
				else
				{
					formatName = Basic.Deprecated.EncodingFormats.G711U.ToString();
					binaryWriter.Write(formatName.Length);
					binaryWriter.Write(Encoding.ASCII.GetBytes(formatName));
				}
				// After writing, the stream position is at its end, so it is moved back to 0
				// before the bytes are read out.
				AudioConfigData = new byte[(int)memoryStream.Length];
				memoryStream.Seek(0L, SeekOrigin.Begin);
				memoryStream.Read(AudioConfigData, 0, (int)memoryStream.Length);
				binaryWriter.Close();
				memoryStream.Close();
				// StreamType becomes VideoAndAudio here also when AudioOnly was desired.
				StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
			}
			else
			{
				StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}
		else
		{
			StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;
		}
		return true;
	}

	public override bool ParseTransportHeader(string response, bool flag)
	{
		// The Session value ends at ';' or a line end, so any ";timeout=" suffix is left out; a
		// reply without Session is rejected.
		SessionId = StringParser.GetFieldValue(response, "Session", new char[1] { ':' }, new char[3] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(SessionId))
		{
			return false;
		}
		// Low and high channel come from "interleaved=low-high", falling back to
		// "client_port=low-high", and the method returns false if neither gives a value. For
		// "interleaved=0-1" low is "0" and high is "1".
		SessionChannelLow = StringParser.GetFieldValue(response, "interleaved", new char[1] { '=' }, new char[1] { '-' });
		if (string.IsNullOrEmpty(SessionChannelLow))
		{
			SessionChannelLow = StringParser.GetFieldValue(response, "client_port", new char[1] { '=' }, new char[1] { '-' });
			if (string.IsNullOrEmpty(SessionChannelLow))
			{
				return false;
			}
		}
		SessionChannelHigh = StringParser.GetFieldValue(response, "interleaved", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(SessionChannelHigh))
		{
			SessionChannelHigh = StringParser.GetFieldValue(response, "client_port", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(SessionChannelHigh))
			{
				return false;
			}
		}
		// Each port field is set only when its value is found; missing ones keep their earlier
		// values.
		string port = StringParser.GetFieldValue(response, "client_port", new char[1] { '=' }, new char[1] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			ClientRtpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue(response, "client_port", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			ClientRtcpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue(response, "server_port", new char[1] { '=' }, new char[1] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			ServerRtpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue(response, "server_port", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			ServerRtcpPort = int.Parse(port);
		}
		return true;
	}

	public override bool ParseInterleavedPorts(string response, bool flag)
	{
		// Same lookups as ParseTransportHeader, stored in the Transport-prefixed fields and with
		// no Session value required.
		TransportChannelLow = StringParser.GetFieldValue(response, "interleaved", new char[1] { '=' }, new char[1] { '-' });
		if (string.IsNullOrEmpty(TransportChannelLow))
		{
			TransportChannelLow = StringParser.GetFieldValue(response, "client_port", new char[1] { '=' }, new char[1] { '-' });
			if (string.IsNullOrEmpty(TransportChannelLow))
			{
				return false;
			}
		}
		TransportChannelHigh = StringParser.GetFieldValue(response, "interleaved", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(TransportChannelHigh))
		{
			TransportChannelHigh = StringParser.GetFieldValue(response, "client_port", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(TransportChannelHigh))
			{
				return false;
			}
		}
		string port = StringParser.GetFieldValue(response, "client_port", new char[1] { '=' }, new char[1] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			TransportClientRtpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue(response, "client_port", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			TransportClientRtcpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue(response, "server_port", new char[1] { '=' }, new char[1] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			TransportServerRtpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue(response, "server_port", new char[1] { '-' }, new char[3] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			TransportServerRtcpPort = int.Parse(port);
		}
		return true;
	}
}
