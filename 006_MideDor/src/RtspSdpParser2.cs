/*
 * Reads stream setup from RTSP response text through StringFieldParser.GetFieldValue lookups.
 * ParseSdp takes the video payload type, track id and hex config. If audio was requested, it also
 * takes the audio payload, the track and a small binary codec description, then sets StreamType.
 * ParseSessionHeaders reads the timeout, session id, interleaved channels and ports into the
 * primary fields. ParseTransportPorts runs the same channel and port lookups into the secondary
 * fields.
 */
using System;
using System.Text;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.IO;
using Microsoft.CSharp;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Schema;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using Basic.Deprecated;

public class RtspSdpParser2 : RtspParserBase6
{
	public byte[] ConfigBytes;
	public RtspSdpParser2()
	{ }

	public override bool ParseSdp(string response, bool flag)
	{
		string original = response;
		// CR and LF become '%' so the text is a single line and '%' can act as a terminator in
		// later lookups.
		response = response.Replace("\r", "%");
		response = response.Replace("\n", "%");
		// response is replaced by the result of the "video" lookup, so every later lookup in this
		// method searches that narrowed text.
		response = StringFieldParser.GetFieldValue(response, "video", new char[] { ' ' }, new char[0]);
		string videoPayload = StringFieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[3] { '%', '?', ' ' });
		if (!string.IsNullOrEmpty(videoPayload))
		{
			// int.Parse throws if the payload text is not a number.
			VideoPayloadType = int.Parse(videoPayload);
		}
		else
		{
			return false;
		}
		VideoTrackId = "track" + StringFieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[2] { '%', '?' });
		string audioPayload;
		string configHex = StringFieldParser.GetFieldValue(response, "config", new char[] { '=' }, new char[6] { ';', '%', '.', ',', ' ', '\t' });
		// A missing config fails the whole parse, although VideoPayloadType and VideoTrackId are
		// already set.
		if (configHex == string.Empty)
		{
			return false;
		}
		configHex = configHex.ToUpper();
		// Characters outside 0-9 and A-F match no case and stay 0.
		byte[] nibbles = new byte[configHex.Length];
		byte[] configBytes;
		for (int i = 0; i < configHex.Length; i++)
		{
			switch (configHex.Substring(i, 1))
			{
				case "0":
					nibbles[i] = 0;
					break;
				case "1":
					nibbles[i] = 1;
					break;
				case "2":
					nibbles[i] = 2;
					break;
				case "3":
					nibbles[i] = 3;
					break;
				case "4":
					nibbles[i] = 4;
					break;
				case "5":
					nibbles[i] = 5;
					break;
				case "6":
					nibbles[i] = 6;
					break;
				case "7":
					nibbles[i] = 7;
					break;
				case "8":
					nibbles[i] = 8;
					break;
				case "9":
					nibbles[i] = 9;
					break;
				case "A":
					nibbles[i] = 10;
					break;
				case "B":
					nibbles[i] = 11;
					break;
				case "C":
					nibbles[i] = 12;
					break;
				case "D":
					nibbles[i] = 13;
					break;
				case "E":
					nibbles[i] = 14;
					break;
				case "F":
					nibbles[i] = 15;
					break;
			}
		}
		// The array is at least 29 bytes long, and an odd nibble count drops the last nibble:
		// "129" fills one byte, 0x12, and leaves 28 zero bytes.
		configBytes = new byte[Math.Max(29, nibbles.Length / 2)];
		for (int index = 0; index < Math.Min(nibbles.Length / 2, configBytes.Length); index++)
		{
			// High nibble first: nibbles 1 and 2 give 1*16+2 = 18.
			configBytes[index] = (byte)((nibbles[index * 2] * 16) + nibbles[index * 2 + 1]);
		}
		ConfigBytes = configBytes;
		// Audio is looked for only when the requested type includes it; otherwise the result is
		// video only.
		if (RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
		{
			// This lookup runs on the already narrowed video text, not on the original response.
			response = StringFieldParser.GetFieldValue(response, "audio", new char[] { ' ' }, new char[0]);
			audioPayload = StringFieldParser.GetFieldValue(response, "RTP/AVP", new char[] { ' ' }, new char[3] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(audioPayload))
			{
				AudioPayloadType = int.Parse(audioPayload);
				AudioTrackId = "track" + StringFieldParser.GetFieldValue(response, "trac", new char[] { 'k' }, new char[2] { '%', '?' });
				string rtpMap = StringFieldParser.GetFieldValue(response, "rtpmap", new char[] { ' ' }, new char[1] { '/' });
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream);
				string formatName = string.Empty;
				// The codec is picked by a case-sensitive substring match on the rtpmap value;
				// anything that matches none of "mpeg", "726" or "AMR" is treated as Pcma.
				if (rtpMap.Contains("mpeg"))
				{
					formatName = EncodingFormats.Mpeg4ES.ToString();
					string mode = StringFieldParser.GetFieldValue(response, "mode", new char[] { ';' }, new char[1] { '%' });
					// BinaryWriter writes the name length as a 4-byte little-endian int, then the
					// ASCII name; the mode text follows without a length of its own.
					writer.Write(formatName.Length);
					writer.Write(Encoding.ASCII.GetBytes(formatName));
					writer.Write(Encoding.ASCII.GetBytes(mode));
				}
				else if (rtpMap.Contains("726"))
				{
					formatName = EncodingFormats.Adpcm4Dvi.ToString();
					string bitrate = StringFieldParser.GetFieldValue(response, "726", new char[] { '-' }, new char[1] { '/' });
					writer.Write(formatName.Length);
					writer.Write(Encoding.ASCII.GetBytes(formatName));
					writer.Write(Encoding.ASCII.GetBytes(bitrate));
				}
				else if (rtpMap.Contains("AMR"))
				{
					formatName = EncodingFormats.AmrNb.ToString();
					writer.Write(formatName.Length);
					writer.Write(Encoding.ASCII.GetBytes(formatName));
				}
				else
				{
					formatName = EncodingFormats.Pcma.ToString();
					writer.Write(formatName.Length);
					writer.Write(Encoding.ASCII.GetBytes(formatName));
				}
				// The whole stream is copied out before the writer and the stream are closed.
				AudioDecoderConfig = new byte[(int)stream.Length];
				stream.Seek(0, SeekOrigin.Begin);
				stream.Read(AudioDecoderConfig, 0, (int)stream.Length);
				writer.Close();
				stream.Close();
				StreamType = RtspStreamType.VideoAndAudio;
			}
			else
			{
				// An audio request with no audio payload still succeeds and falls back to video
				// only.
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

	public override bool ParseSessionHeaders(string response, bool flag)
	{
		string timeout = StringFieldParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[0]);
		if (string.IsNullOrEmpty(timeout))
		{
			// 15 is used when the response has no timeout value.
			SessionTimeout = 15;
		}
		else
		{
			SessionTimeout = int.Parse(timeout);
		}

		// Проверяем Session ID
		SessionId = StringFieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(SessionId))
		{
			return false;
		}

		// Парсим interleaved для Video
		PrimaryInterleavedStart = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
		// Without interleaved channels the client port range is used instead, so these fields may
		// hold port numbers.
		if (string.IsNullOrEmpty(PrimaryInterleavedStart))
		{
			PrimaryInterleavedStart = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(PrimaryInterleavedStart))
			{
				return false;
			}
		}

		PrimaryInterleavedEnd = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(PrimaryInterleavedEnd))
		{
			PrimaryInterleavedEnd = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(PrimaryInterleavedEnd))
			{
				return false;
			}
		}

		// Парсим порты для Video
		string port = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			PrimaryClientPortStart = int.Parse(port);
		}

		port = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			PrimaryClientPortEnd = int.Parse(port);
		}

		port = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			PrimaryServerPortStart = int.Parse(port);
		}

		port = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			PrimaryServerPortEnd = int.Parse(port);
		}

		return true;
	}




	public override bool ParseTransportPorts(string response, bool flag)
	{
		// Same channel and port lookups as ParseSessionHeaders, written into the secondary fields,
		// without timeout or session id.
		SecondaryInterleavedStart = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(SecondaryInterleavedStart))
		{
			SecondaryInterleavedStart = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(SecondaryInterleavedStart))
			{
				return false;
			}
		}
		SecondaryInterleavedEnd = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(SecondaryInterleavedEnd))
		{
			SecondaryInterleavedEnd = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(SecondaryInterleavedEnd))
			{
				return false;
			}
		}
		string port = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			SecondaryClientPortStart = int.Parse(port);
		}
		port = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			SecondaryClientPortEnd = int.Parse(port);
		}
		port = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(port))
		{
			SecondaryServerPortStart = int.Parse(port);
		}
		port = StringFieldParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(port))
		{
			SecondaryServerPortEnd = int.Parse(port);
		}
		return true;
	}
}
