/*
 * Turns an RTSP server's text replies into connection settings on the inherited stream state.
 * TryLogin reads a DESCRIBE session description: the video section, an optional hex config blob,
 * and audio and metadata sections when TransportType asks for them. It then records which media
 * were found and picks FallbackTransportType to match. ProbeCapabilities, OpenControlChannel and
 * NegotiateTransport each read a SETUP-style reply's Session and Transport values into different
 * inherited fields. Every method returns false when a required value is missing.
 */
using System;
using System.IO;

public class RtspSessionParser7 : CameraStreamBase5
{

	/// <summary>
	/// Bytes decoded from the SDP "config" hex string by TryLogin when AutoReconnect is set. It
	/// stays null until then and is otherwise at least 29 bytes long.
	/// </summary>
	public byte[] ConfigData = null;

	public RtspSessionParser7()
	{
	}

	//описание видео и аудио

	public override bool TryLogin(string b, bool c)
	{

		string str1 = (string)b.Clone();

		// Line breaks become '%' so each lookup below can use '%' as the end-of-line stop
		// character; a CRLF pair becomes "%%".
		str1 = str1.Replace("\r", "%");
		str1 = str1.Replace("\n", "%");

		// content-base
		string baseUrl = HeaderParser.GetFieldValue(str1, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
		// An absent or blank Content-Base leaves Location unchanged.
		if (!string.IsNullOrEmpty(baseUrl))
		{
			Location = baseUrl;
		}

		// video    m = video 0 RTP/AVP 96
		System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
		System.Text.RegularExpressions.Match ma = re.Match(str1);
		// From here str1 holds only the text after the video media line marker, so every later
		// lookup, audio and metadata included, sees only what follows it.
		str1 = HeaderParser.GetFieldValue(str1, ma.Value, new char[] { ' ' }, new char[0]);
		ServerName = HeaderParser.GetFieldValue(str1, "0", new char[] { ' ' }, new char[] { ' ' });
		// The payload number ends at a space, '%' or '?'; for "m=video 0 RTP/AVP 96%" the result
		// is 96. A missing number fails the whole parse, and a non-numeric one makes int.Parse
		// throw.
		string payloadType = HeaderParser.GetFieldValue(str1, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
		if (!string.IsNullOrEmpty(payloadType))
		{
			PayloadTypeVideo = int.Parse(payloadType);
		}
		else
		{
			return false;
		}
		if (UseTrackIds)
		{
			// Builds "track" plus whatever follows "trac" from the 'k' on. If nothing is found the
			// value is bare "track", which the next check replaces with a "videoID=" form.
			Path = "track" + HeaderParser.GetFieldValue(str1, "trac", new char[] { 'k' }, new char[] { '%', '?' });
			if (Path == "track")
			{
				Path = "videoID=" + HeaderParser.GetFieldValue(str1, "videoID", new char[] { '=' }, new char[] { '%', '?' });
			}
		}
		UserAgent = HeaderParser.GetFieldValue(str1, "control", new char[] { ':' }, new char[] { '%' });
		// The control value is kept only when it contains "rtsp", so relative control values are
		// cleared to an empty string.
		UserAgent = UserAgent.Contains("rtsp") ? UserAgent : "";

		// config
		if (AutoReconnect)
		{
			// With AutoReconnect on, a missing config value makes TryLogin fail, so SDPs without
			// it are rejected in that mode.
			string config = HeaderParser.GetFieldValue(str1, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
			if (config == string.Empty)
			{
				return false;
			}
			config = config.ToUpper();
			byte[] temp = new byte[config.Length];
			// Each character maps to its hex digit value after upper-casing; any non-hex character
			// is left as 0.
			for (int i = 0; i < config.Length; i++)
			{
				switch (config.Substring(i, 1))
				{
					case "0": temp[i] = 0; break;
					case "1": temp[i] = 1; break;
					case "2": temp[i] = 2; break;
					case "3": temp[i] = 3; break;
					case "4": temp[i] = 4; break;
					case "5": temp[i] = 5; break;
					case "6": temp[i] = 6; break;
					case "7": temp[i] = 7; break;
					case "8": temp[i] = 8; break;
					case "9": temp[i] = 9; break;
					case "A": temp[i] = 10; break;
					case "B": temp[i] = 11; break;
					case "C": temp[i] = 12; break;
					case "D": temp[i] = 13; break;
					case "E": temp[i] = 14; break;
					case "F": temp[i] = 15; break;
				}
			}
			// Pairs of nibbles form bytes: "1408" gives temp {1,4,0,8} and bytes 20 and 8, with
			// the rest of the 29-byte minimum left zero. An odd trailing digit is dropped.
			byte[] result = new byte[Math.Max(29, temp.Length / 2)];
			for (int i = 0; i < Math.Min(temp.Length / 2, result.Length); i++)
			{
				result[i] = (byte)(temp[i * 2] * 16 + temp[i * 2 + 1]);
			}
			ConfigData = result;
		}

		// Reset runs only after the video section and config have parsed, so the early false
		// returns leave Options untouched.
		Options.Reset();
		Options.HasVideo = true;

		// audio    m=audio 0 RTP/AVP 96
		if (TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.AudioOnly
			|| TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio
			|| TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			re = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
			ma = re.Match(str1);
			// The audio marker is searched only after the video line, so an audio section listed
			// before video is not found.
			if (!string.IsNullOrEmpty(ma.Value))
			{
				// str1 is narrowed again, so the metadata lookups further down start after the
				// audio marker.
				str1 = HeaderParser.GetFieldValue(str1, ma.Value, new char[] { ' ' }, new char[0]);
				payloadType = HeaderParser.GetFieldValue(str1, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
				if (!string.IsNullOrEmpty(payloadType))
				{
					PayloadTypeAudio = int.Parse(payloadType);

					if (UseTrackIds)
					{
						// Same track naming as video, falling back to an "audioID=" form when no
						// track suffix exists.
						Query = "track" + HeaderParser.GetFieldValue(str1, "trac", new char[] { 'k' }, new char[] { '%', '?' });
						if (Query == "track")
						{
							Query = "audioID=" + HeaderParser.GetFieldValue(str1, "audioID", new char[] { '=' }, new char[] { '%', '?' });
						}
					}
					Referer = HeaderParser.GetFieldValue(str1, "control", new char[] { ':' }, new char[] { '%' });
					Referer = Referer.Contains("rtsp") ? Referer : "";


					// audio
					string tempStr1 = str1.ToLower();
					// The codec name comes from the lower-cased text after "rtpmap" and stops at
					// '/'. The checks below use substring matches, and the first match wins.
					string codecName = HeaderParser.GetFieldValue(tempStr1, "rtpmap", new char[] { ' ' }, new char[] { '/' });
					MemoryStream MS = new MemoryStream();
					BinaryWriter BW = new BinaryWriter(MS);
					string format = string.Empty;
                    if (codecName.Contains("mpeg"))
					{
						format = Basic.Deprecated.EncodingFormats.XVID.ToString();
						string mode = HeaderParser.GetFieldValue(tempStr1, "mode", new char[] { ';' }, new char[] { '%' });
						// KeyFrameHeader layout: a 4-byte little-endian length of the format name,
						// then its UTF-8 bytes, then for some codecs an extra unprefixed string.
						// For "pcma" that is 4 + 9 bytes for "G711_ALaw".
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
						BW.Write(System.Text.Encoding.UTF8.GetBytes(mode));
					}
					else if (codecName.Contains("726"))
					{
						format = Basic.Deprecated.EncodingFormats.G726_16.ToString();
						// The text after "726" up to '/' is appended raw after the format name.
						string bitness = HeaderParser.GetFieldValue(tempStr1, "726", new char[] { '-' }, new char[] { '/' });
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
						BW.Write(System.Text.Encoding.UTF8.GetBytes(bitness));

					}
					else if (codecName.Contains("amr"))
					{
						format = Basic.Deprecated.EncodingFormats.AMR.ToString();
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
					}
					else if (codecName.Contains("g7231"))
					{
						format = Basic.Deprecated.EncodingFormats.G723.ToString();
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
					}
					else if (codecName.Contains("pcma"))
					{
						format = Basic.Deprecated.EncodingFormats.G711_ALaw.ToString();
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
					}
					else if (codecName.Contains("pcmu"))
					{
						format = Basic.Deprecated.EncodingFormats.G711_ULaw.ToString();
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
					}
					else
					{
						// An unknown codec still produces a header, carrying the None format name,
						// so audio stays marked present.
						Logger.Log("Macroscop не поддерживает тип кодека " + codecName);
						format = Basic.Deprecated.EncodingFormats.None.ToString();
						BW.Write(format.Length);
						BW.Write(System.Text.Encoding.UTF8.GetBytes(format));
					}

					KeyFrameHeader = new byte[(int)MS.Length];
					// The writer leaves the stream position at the end, so it must be rewound
					// before the bytes are copied into KeyFrameHeader.
					MS.Seek(0, SeekOrigin.Begin);
					MS.Read(KeyFrameHeader, 0, (int)MS.Length);
					BW.Close();
					MS.Close();

					Options.HasAudio = true;
				}
				else
				{
					Options.HasAudio = false;
					Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");//«В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.»
				}
			}
			else
			{
				Options.HasAudio = false;
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");//«В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.»
			}
		}

		// metadata
		if (TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.MetadataOnly
			|| TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata
			|| TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			// Metadata is taken from the media section after the next "m=" in the narrowed text,
			// and its payload number is read the same way as for video.
			re = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
			ma = re.Match(str1);
			str1 = HeaderParser.GetFieldValue(str1, ma.Value, new char[] { ' ' }, new char[0]);
			str1 = HeaderParser.GetFieldValue(str1, "m=", new char[] { ' ' }, new char[0]);
			string t = HeaderParser.GetFieldValue(str1, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(t))
			{
				PayloadTypeMetadata = int.Parse(t);

				if (UseTrackIds)
				{
					Token = "track" + HeaderParser.GetFieldValue(str1, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				}
				CustomHeader = HeaderParser.GetFieldValue(str1, "control", new char[] { ':' }, new char[] { '%' });
				CustomHeader = CustomHeader.Contains("rtsp") ? CustomHeader : "";



				Options.HasMetadata = true;
			}
			else
			{
				Options.HasMetadata = false;
				Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");//«В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.»
			}

		}

		// VideoOnly clears both other flags, whatever the blocks above set.
		if (TransportType == MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoOnly)
		{
			Options.HasAudio = false;
			Options.HasMetadata = false;
		}

		// The fallback type mirrors the found media. For example, video and audio without metadata
		// gives VideoAndAudio.
		if (Options.HasVideo && Options.HasAudio && Options.HasMetadata)
			FallbackTransportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoaAndAudioAndMetadata;
		else if (Options.HasVideo && Options.HasAudio && !Options.HasMetadata)
			FallbackTransportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndAudio;
		else if (Options.HasVideo && !Options.HasAudio && Options.HasMetadata)
			FallbackTransportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoAndMetadata;
		else if (Options.HasVideo && !Options.HasAudio && !Options.HasMetadata)
			FallbackTransportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.VideoOnly;
		else if (!Options.HasVideo && !Options.HasAudio && Options.HasMetadata)
			FallbackTransportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.MetadataOnly;
		else if (!Options.HasVideo && Options.HasAudio && !Options.HasMetadata)
			FallbackTransportType = MideDor.DevCon.SimpleIP.Basic.RTP.Core.NetworkStreamType.AudioOnly;

		return true;
	}
	// ответ

	public override bool ProbeCapabilities(string b, bool c)
	{
		// Session 
		string timeout = HeaderParser.GetFieldValue(b, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
		// With no timeout parameter, ReconnectDelay defaults to 15. Otherwise the value up to ';'
		// or a line break must be an integer, or int.Parse throws.
		if (string.IsNullOrEmpty(timeout))
			ReconnectDelay = 15;
		else
			ReconnectDelay = int.Parse(timeout);

		// The session id is cut at ';' so trailing parameters such as timeout are excluded. A
		// reply without a Session value fails.
		ProfileName = HeaderParser.GetFieldValue(b, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(ProfileName))
		{
			return false;
		}

		//Transport:
		Hostname = HeaderParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(Hostname))
		{
			Hostname = HeaderParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(Hostname))
				return false;
		}
		Username = HeaderParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(Username))
		{
			Username = HeaderParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(Username))
				return false;
		}
		// For "client_port=5000-5001;server_port=6970-6971" these yield 5000 and 5001 for
		// ClientRtpPort and VideoHeight, then 6970 and 6971 for FrameRate and BitRate. Missing
		// halves leave the fields unchanged.
		string temp = HeaderParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(temp))
			ClientRtpPort = int.Parse(temp);
		temp = HeaderParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(temp))
			VideoHeight = int.Parse(temp);
		temp = HeaderParser.GetFieldValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(temp))
			FrameRate = int.Parse(temp);
		temp = HeaderParser.GetFieldValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(temp))
			BitRate = int.Parse(temp);

		return true;
	}

	public override bool OpenControlChannel(string b, bool c)
	{
		// The same interleaved-then-client_port rule as ProbeCapabilities, stored into SessionKey
		// and Password.
		SessionKey = HeaderParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(SessionKey))
		{
			SessionKey = HeaderParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(SessionKey))
				return false;
		}
		Password = HeaderParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(Password))
		{
			Password = HeaderParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(Password))
				return false;
		}
		// Port pairs are parsed as in ProbeCapabilities but land in GopLength, Quality,
		// ChannelIndex and MaxRetries.
		string temp = HeaderParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(temp))
			GopLength = int.Parse(temp);
		temp = HeaderParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(temp))
			Quality = int.Parse(temp);
		temp = HeaderParser.GetFieldValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
		if (!string.IsNullOrEmpty(temp))
			ChannelIndex = int.Parse(temp);
		temp = HeaderParser.GetFieldValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(temp))
			MaxRetries = int.Parse(temp);

		return true;
	}

	public override bool NegotiateTransport(string b, bool c)
	{
		// Only the channel or port pair is read, into DeviceModel and DeviceSerial, and the method
		// fails when either half is missing.
		DeviceModel = HeaderParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(DeviceModel))
		{
			DeviceModel = HeaderParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(DeviceModel))
				return false;
		}
		DeviceSerial = HeaderParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(DeviceSerial))
		{
			DeviceSerial = HeaderParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(DeviceSerial))
				return false;
		}

		return true;
	}
}
