/*
 * Parses text from RTSP replies into the fields inherited from RtpMessageProcessorBase.
 * ParseMediaDescription reads the video payload type, the track id and a hex config that becomes
 * VideoConfig; when audio was requested, it also fills AudioConfig and DetectedStreamType.
 * ParseSessionResponse fills the session id, channel ranges and ports, and ParseTransportHeader
 * fills the Secondary copies of those values. Each method returns false at the first missing
 * required value, so fields stored before that point keep their new values.
 */
using System;
using System.IO;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;

/// <summary>
/// Adds only VideoConfig; the three overrides write everything else into inherited fields.
/// </summary>
public class SdpTrackParser2 : RtpMessageProcessorBase
{
	/// <summary>
	/// Bytes decoded from the hex config value; once set, at least 29 bytes long, zero-padded after
	/// the decoded bytes.
	/// </summary>
	public byte[] VideoConfig;
	
	public SdpTrackParser2() : base() { }
	
    #region Декодирование данных сетевых сообщений RTP

	/// <summary>
	/// Декодирует сообщение RTP. ОПРЕДЕЛЕНИЕ ПАРАМЕТРОВ.
	/// </summary>
	public override bool ParseMediaDescription(string sMessageRTP, bool reset)
	{
		string sTmp;

		// Both line break characters become '%', which the stop sets below include, so a value
		// ends at its line end; a CRLF pair becomes '%%'.
		sMessageRTP = sMessageRTP.Replace("\r", "%");
		sMessageRTP = sMessageRTP.Replace("\n", "%");

		// *** Данные Video
		
		string vTmp = sMessageRTP.GetFieldValue("video", new char[] { ' ' }, new char[0]);
		
		// определение базового подпункта
		sTmp = vTmp.GetFieldValue("RTP/AVP", new char[] { ' ' } , new char[] { '%', '?', ' '});
		if (!string.IsNullOrEmpty(sTmp))
			VideoPayloadType = int.Parse(sTmp);
		else
			return false;

		// определение каналов данных
		VideoTrackId = "track" + vTmp.GetFieldValue("trac", new char[] { 'k' } , new char[] { '%', '?' });

		// буфер хранения конфигурации RTP-потока
		string config = vTmp.GetFieldValue("config", new char[] { '=' } , new char[] { ';', '%', '.', ',',' ', '\t' });
		// A missing config rejects the description, after the payload type and track id have
		// already been stored.
		if (config == string.Empty)
			return false;

		// Upper-casing lets lowercase hex digits match the A–F cases; any other character falls
		// through the switch and leaves its nibble at 0.
		config = config.ToUpper();
		
		byte[] bConfigRaw = new byte[config.Length];
		for(int i = 0; i<config.Length; ++i)
		{
			string s = config.Substring(i, 1);

			switch(s)
			{
				case "0": {bConfigRaw[i] = 0; break;}
				case "1": {bConfigRaw[i] = 1; break;}
				case "2": {bConfigRaw[i] = 2; break;}
				case "3": {bConfigRaw[i] = 3; break;}
				case "4": {bConfigRaw[i] = 4; break;}
				case "5": {bConfigRaw[i] = 5; break;}
				case "6": {bConfigRaw[i] = 6; break;}
				case "7": {bConfigRaw[i] = 7; break;}
				case "8": {bConfigRaw[i] = 8; break;}
				case "9": {bConfigRaw[i] = 9; break;}
				case "A": {bConfigRaw[i] = 10; break;}
				case "B": {bConfigRaw[i] = 11; break;}
				case "C": {bConfigRaw[i] = 12; break;}
				case "D": {bConfigRaw[i] = 13; break;}
				case "E": {bConfigRaw[i] = 14; break;}
				case "F": {bConfigRaw[i] = 15; break;}
			}
		}

		// The output holds config.Length/2 bytes but never fewer than 29, and an odd trailing
		// digit is dropped. Example: "ABC" gives nibbles {10,11,12} and a 29-byte array with only
		// byte 0 filled, as 10*16+11 = 171.
		byte[] bTmpConfig = new byte[Math.Max(29, bConfigRaw.Length/2)];

		for(int i = 0; i<Math.Min(bConfigRaw.Length/2, bTmpConfig.Length); i++)
		{
			// Each nibble pair forms one byte, high digit first: "1F" becomes 1*16+15 = 31.
			bTmpConfig[i] = (byte)((bConfigRaw[i*2] * 16) + bConfigRaw[i*2 + 1]);
		}

		this.VideoConfig = bTmpConfig;

		// *** Данные Audio

		if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
		{
			// The audio section is searched inside vTmp, the text returned for the video key, not
			// inside the whole message.
			string aTmp = vTmp.GetFieldValue("audio", new char[] { ' ' }, new char[0]);
			
			// определение базового подпункта
			sTmp = aTmp.GetFieldValue("RTP/AVP", new char[] { ' ' } , new char[] { '%', '?', ' '});
			if (!string.IsNullOrEmpty(sTmp))
			{
				this.AudioPayloadType = int.Parse(sTmp);
				this.AudioTrackId = "track" + aTmp.GetFieldValue("trac", new char[] { 'k' } , new char[] { '%', '?' });
	
				// буфер хранения конфигурации RTP-потока
				string audiotype = aTmp.GetFieldValue("rtpmap", new char[] { ' ' } , new char[] { '/' });
				// AudioConfig layout: the 4-byte little-endian int written by
				// BinaryWriter.Write(int) holding the name length, then the ASCII format name,
				// then, for MPEG audio, the mode text or, for G726, the bitrate text, with no
				// length prefix on that tail.
				MemoryStream ms = new MemoryStream();
				BinaryWriter bw = new BinaryWriter(ms);
				string type = String.Empty;
				// Checks run in this order and the first match wins; rtpmap text containing none
				// of mpeg, 726 or AMR is recorded as G711A.
				if (audiotype.Contains("mpeg"))
				{
					type = Basic.Deprecated.EncodingFormats.MPEGAudio.ToString();
						
					string mode = aTmp.GetFieldValue("mode", new char[] { ';' } , new char[] { '%' }); //вычленяется
					bw.Write(type.Length);
					bw.Write(System.Text.Encoding.ASCII.GetBytes(type));
					bw.Write(System.Text.Encoding.ASCII.GetBytes(mode));
				}
				else if (audiotype.Contains("726"))
				{
					type = Basic.Deprecated.EncodingFormats.G726.ToString();	
					string bitrate = aTmp.GetFieldValue("726", new char[] { '-' } , new char[] { '/' });
					bw.Write(type.Length);
					bw.Write(System.Text.Encoding.ASCII.GetBytes(type));
					bw.Write(System.Text.Encoding.ASCII.GetBytes(bitrate));
				}
				else if (audiotype.Contains("AMR"))
				{
					type = Basic.Deprecated.EncodingFormats.GSMAMR.ToString();	
					bw.Write(type.Length);
					bw.Write(System.Text.Encoding.ASCII.GetBytes(type));
				}
				else 
				{
					type = Basic.Deprecated.EncodingFormats.G711A.ToString();	
					bw.Write(type.Length);
					bw.Write(System.Text.Encoding.ASCII.GetBytes(type));
				}
				
				// The bytes are copied out before the writer is closed, because closing a
				// BinaryWriter also closes the MemoryStream it wraps.
				this.AudioConfig = new byte[ms.Length];
				ms.Seek(0, SeekOrigin.Begin);
				ms.Read(this.AudioConfig, 0, (int)ms.Length);

				bw.Close();
				ms.Close();
				
				this.DetectedStreamType = RtspStreamType.VideoAndAudio;
			}
			else
			{
				// Missing audio is not a failure: the method logs an error, falls back to video
				// only and still returns true.
				this.DetectedStreamType = RtspStreamType.VideoOnly;
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}
		else
		{
			this.DetectedStreamType = RtspStreamType.VideoOnly;
		}

		return true;
	}
	#endregion
	
	#region Декодирование данных сетевых сообщений SETUP

	/// <summary>
	/// Декодирует сообщение RTSP PLAY. ОПРЕДЕЛЕНИЕ ПАРАМЕТРОВ.
	/// </summary>
	public override bool ParseSessionResponse(string sMessageRTP, bool reset)
	{
		string sTmp;

		// The session id is required; without it nothing else is parsed and the method returns
		// false.
		this.SessionId = sMessageRTP.GetFieldValue("Session", new char[] { ':' } , new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(this.SessionId))
			return false;
		
		// *** данные для транспортного уровня RtspOverRtpProtocol
		
		this.RtpChannelRange = sMessageRTP.GetFieldValue("interleaved", new char[] { '=' } , new char[] { '-' });
		// The RTP channel comes from interleaved= when present, otherwise from client_port=; if
		// both are missing the method returns false with SessionId already set.
		if (string.IsNullOrEmpty(this.RtpChannelRange))
		{
			this.RtpChannelRange = sMessageRTP.GetFieldValue("client_port", new char[] { '=' } , new char[] { '-' });
			if (string.IsNullOrEmpty(this.RtpChannelRange))
			{
				return false;
			}
		}

		// The RTCP value is taken after the '-' of the same interleaved or client_port pair, with
		// the same fallback and the same failure.
		this.RtcpChannelRange = sMessageRTP.GetFieldValue("interleaved", new char[] { '-' } , new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(this.RtcpChannelRange))
		{
			this.RtcpChannelRange = sMessageRTP.GetFieldValue("client_port", new char[] { '-' } , new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(this.RtcpChannelRange))
			{
				return false;
			}
		}


		// *** данные для транспортного уровня RtspDataUdpProtocol
		
		// client_port
		sTmp = sMessageRTP.GetFieldValue("client_port", new char[] { '=' } , new char[] { '-' });
		// Each port is overwritten only when its value is present; int.Parse throws on non-numeric
		// text.
		if (!string.IsNullOrEmpty(sTmp))
			this.ClientRtpPort = int.Parse(sTmp);
		
		sTmp = sMessageRTP.GetFieldValue("client_port", new char[] { '-' } , new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(sTmp))
			this.ClientRtcpPort = int.Parse(sTmp);

		// server_port
		sTmp = sMessageRTP.GetFieldValue("server_port", new char[] { '=' } , new char[] { '-' });
		if (!string.IsNullOrEmpty(sTmp))
			this.ServerRtpPort = int.Parse(sTmp);

		sTmp = sMessageRTP.GetFieldValue("server_port", new char[] { '-' } , new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(sTmp))
			this.ServerRtcpPort = int.Parse(sTmp);

		return true;
	}
	#endregion
	#region Декодирование данных сетевых сообщений ANNOUNCE
	public override bool ParseTransportHeader(string sMessageRTP, bool reset)
	{
		string sTmp;
		
		// Uses the same extraction as ParseSessionResponse but writes into the Secondary fields
		// and has no session id check.
		this.SecondaryRtpChannelRange = sMessageRTP.GetFieldValue("interleaved", new char[] { '=' } , new char[] { '-' });
		if (string.IsNullOrEmpty(this.SecondaryRtpChannelRange))
		{
			this.SecondaryRtpChannelRange = sMessageRTP.GetFieldValue("client_port", new char[] { '=' } , new char[] { '-' });
			if (string.IsNullOrEmpty(this.SecondaryRtpChannelRange))
			{
				return false;
			}
		}

		this.SecondaryRtcpChannelRange = sMessageRTP.GetFieldValue("interleaved", new char[] { '-' } , new char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(this.SecondaryRtcpChannelRange))
		{
			this.SecondaryRtcpChannelRange = sMessageRTP.GetFieldValue("client_port", new char[] { '-' } , new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(this.SecondaryRtcpChannelRange))
			{
				return false;
			}
		}


		// *** данные для транспортного уровня RtspDataUdpProtocol
		// client_port
		sTmp = sMessageRTP.GetFieldValue("client_port", new char[] { '=' } , new char[] { '-' });
		if (!string.IsNullOrEmpty(sTmp))
			this.SecondaryClientRtpPort = int.Parse(sTmp);

		sTmp = sMessageRTP.GetFieldValue("client_port", new char[] { '-' } , new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(sTmp))
			this.SecondaryClientRtcpPort = int.Parse(sTmp);

		// server_port
		sTmp = sMessageRTP.GetFieldValue("server_port", new char[] { '=' } , new char[] { '-' });
		if (!string.IsNullOrEmpty(sTmp))
			this.SecondaryServerRtpPort = int.Parse(sTmp);

		sTmp = sMessageRTP.GetFieldValue("server_port", new char[] { '-' } , new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(sTmp))
			this.SecondaryServerRtcpPort = int.Parse(sTmp);
		return true;
	}
	#endregion
}
