/*
 * Parses the text of RTSP replies into properties inherited from RtspSessionState4.
 * ParseDescribeResponse reads the SDP media lines for video, audio and metadata, fills payload
 * types, track ids, control URLs and the audio decoder config, then sets StreamType from the
 * tracks it found. ParseSetupResponse, ParseAltSetupResponse and ParseMetaSetupResponse each fill
 * their own set of channel-range and port properties from a SETUP reply. Every value is pulled out
 * through RtspMessageHelper.GetFieldValue, and numbers go through Int32.Parse, so a non-numeric
 * value throws FormatException instead of returning false. The bool parameter b is not read by any
 * of the parsers.
 */
using System;
using System.Web;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using MideDor.DevCon.Acumen.Basic.RTP;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using Basic.Deprecated;

public class RtspResponseParser : RtspSessionState4
{	
	/// <param name="msg"></param>
	public override bool ParseDescribeResponse(string msg, bool b)
	{
		// A null msg throws here. Replace returns new strings, so msg itself is never changed.
		string srcStr = (string)msg.Clone();
		
		// Line breaks become '%', and later lookups in this method pass '%' among their end
		// characters, so each line end closes a field.
		srcStr = srcStr.Replace("\r", "%");
		srcStr = srcStr.Replace("\n", "%");
		// Keeps the whole normalised text, because srcStr is narrowed to the video section below
		// and the audio search must start from the full text again.
		string fullStr = srcStr;

		//Parse some general elements in the return values
		String szContentBase = RtspMessageHelper.GetFieldValue(srcStr, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' });

		if (szContentBase.Trim().Length > 0)
		{					
			// A blank or whitespace-only Content-Base leaves ContentBaseUrl as it was.
			ContentBaseUrl = szContentBase.Trim();
		}

		Regex reg = new Regex("m\\s?=\\s?video");
		Match mat = reg.Match(srcStr);
		// Narrows srcStr using the matched video media line, so the video lookups below search
		// from that line on.
		srcStr = RtspMessageHelper.GetFieldValue(srcStr, mat.Value, new char[] { ' ' }, new char[0]);
		//Get the Format from Media Description Field
		VideoRtpProfile = RtspMessageHelper.GetFieldValue(srcStr, "0", new char[]{' '}, new char[]{' '});
		//Get the Payload Type from Media Description Filed
		String szPt = RtspMessageHelper.GetFieldValue(srcStr, "RTP/AVP", new char[]{' '}, new char[]{'%', '?',' '});

		// The video payload type is the one mandatory value: without it the method returns false
		// and skips all audio and metadata parsing.
		if (!string.IsNullOrEmpty(szPt))
		{						
			VideoPayloadType = System.Int32.Parse(szPt);
		}
		else
		{
			return false;
		}
		//Get the Track
		if (UseTrackIds)
		{
			// The lookup key is "trac" with 'k' as separator, so "track" is put back in front of
			// the result.
			VideoTrackId = "track" + RtspMessageHelper.GetFieldValue(srcStr, "trac", new char[]{'k'}, new char[]{'%','?'});					
		}
		//Get the Control
		VideoControlUrl = RtspMessageHelper.GetFieldValue(srcStr, "control", new char[] { ':' }, new char[] { '%' });
		// Any control value without "rtsp" is replaced by an empty string, so only absolute rtsp
		// URLs are kept.
		VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
		//Parse the audio and metadata track information
		Capabilities.Reset();			

		// Entered only when audio was requested, in any of three stream types.
		if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{
			reg = new Regex("m\\s?=\\s?audio");
			mat = reg.Match(fullStr);
			// Narrows the full text to what follows the audio media line. The
			// metadata block below works on the result.
			srcStr = RtspMessageHelper.GetFieldValue(fullStr, mat.Value, new char[] { ' ' }, new char[0]);
			szPt = RtspMessageHelper.GetFieldValue(srcStr, "RTP/AVP", new char[]{' '}, new char[]{'%', '?',' '});

			if (!string.IsNullOrEmpty(szPt))
			{							
				AudioPayloadType = System.Int32.Parse(szPt);
				if (UseTrackIds)
				{
					AudioTrackId = "track" + RtspMessageHelper.GetFieldValue(srcStr, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				}

				AudioControlUrl = RtspMessageHelper.GetFieldValue(srcStr, "control", new char[]{':'}, new char[]{'%'});
				AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";
				//Ok, parse the audio decoder
				string srcSSrc = srcStr.ToLower();
				string encoding = RtspMessageHelper.GetFieldValue(srcSSrc, "rtpmap", new char[] { ' ' }, new char[] { '/' });  //use a space here instead of ":", since URLs contain ":"
				//If it is mpeg, parse the mode of the decoder
				MemoryStream ms = new MemoryStream();
				BinaryWriter sw = new BinaryWriter(ms);
				string strMediaFormat = string.Empty;
				// Checked in the order mpeg, 726, amr. Any other encoding, including an empty one,
				// falls through to G711A.
				if (encoding.Contains("mpeg"))
				{										
					strMediaFormat = EncodingFormats.MPEG4GenericAudio.ToString();
					string mode = RtspMessageHelper.GetFieldValue(srcSSrc, "mode", new char[] { ';' }, new char[] { '%' });

					sw.Write(strMediaFormat.Length);
					sw.Write(Encoding.UTF8.GetBytes(strMediaFormat));
					sw.Write(Encoding.UTF8.GetBytes(mode));
				}
				else if (encoding.Contains("726"))
				{					
					strMediaFormat = EncodingFormats.G726.ToString();
					string g726 = RtspMessageHelper.GetFieldValue(srcSSrc, "726", new char[] { '-' }, new char[] { '/' });

					sw.Write(strMediaFormat.Length);
					sw.Write(Encoding.UTF8.GetBytes(strMediaFormat));
					sw.Write(Encoding.UTF8.GetBytes(g726));
				}
				else if (encoding.Contains("amr"))
				{
					strMediaFormat = EncodingFormats.AMR.ToString();
					sw.Write(strMediaFormat.Length);
					sw.Write(Encoding.UTF8.GetBytes(strMediaFormat));
				}
				else
				{
					strMediaFormat = EncodingFormats.G711A.ToString();
					sw.Write(strMediaFormat.Length);
					sw.Write(Encoding.UTF8.GetBytes(strMediaFormat));
				}
				AudioDecoderConfig = new byte[ms.Length];
				// After writing, the stream position sits at the end, so it must be rewound before
				// the read can copy the bytes out.
				ms.Seek(0, SeekOrigin.Begin);
				ms.Read(AudioDecoderConfig, 0, (int)ms.Length);
				sw.Close();
				ms.Close();
				Capabilities.HasAudio = true;
			}
			else
			{
				Capabilities.HasAudio = false;

				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}			
		}
		// Works on the current srcStr, which is the text after the audio line if the audio block
		// ran, or the video-narrowed text if it did not. The metadata section is the first "m="
		// line found after an audio media line in that text.
		if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{						
			reg = new Regex("m\\s?=\\s?audio");
			mat = reg.Match(srcStr);
			srcStr = RtspMessageHelper.GetFieldValue(srcStr, mat.Value, new char[] { ' ' }, new char[0]);			
			srcStr = RtspMessageHelper.GetFieldValue(srcStr, "m=", new char[]{' '}, new char[0]);
			String szN = RtspMessageHelper.GetFieldValue(srcStr, "RTP/AVP", new char[]{' '}, new char[]{'%', '?',' '});

			if (!string.IsNullOrEmpty(szN))
			{							
				MetadataPayloadType = System.Int32.Parse(szN);
				if (UseTrackIds)
				{
					MetadataTrackId = "track" + RtspMessageHelper.GetFieldValue(srcStr, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				}
				MetadataControlUrl = RtspMessageHelper.GetFieldValue(srcStr, "control", new char[]{':'}, new char[]{'%'});
				MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";
				Capabilities.HasMetadata = true;
			}
			else
			{
				Capabilities.HasMetadata = false;

				Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
			}
		}

		// A video-only request clears both flags whatever Reset left in them.
		if (RequestedStreamType == RtspStreamType.VideoOnly)
		{
			Capabilities.HasAudio    = false;
			Capabilities.HasMetadata       = false;
		}

		// The four branches cover every combination of the two flags, so StreamType is always
		// assigned. It can be narrower than RequestedStreamType: a VideoAndAudio request whose
		// audio payload type was missing ends as VideoOnly when HasMetadata is false.
		if (Capabilities.HasMetadata && Capabilities.HasAudio)
		{
			StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
		}
		else if(Capabilities.HasMetadata && !Capabilities.HasAudio)
		{
			StreamType = RtspStreamType.VideoAndMetadata;
		}
		else if (!Capabilities.HasMetadata && Capabilities.HasAudio)
		{
			StreamType = RtspStreamType.VideoAndAudio;
		}
		else if (!Capabilities.HasMetadata && !Capabilities.HasAudio)
		{
			StreamType = RtspStreamType.VideoOnly;
		}


		// Reached even when audio or metadata was missing; those cases only clear the flag and
		// log.
		return true;
	}
	
	///<summary>
	/// Handle the return values of SETUP message
	/// </summary>
	/// <param name="msg">A string of Setup return values</param>
	/// <param name="b">not used</param>
	public override bool ParseSetupResponse(string msg, bool b)
	{
		// Parse timeout
		String szTimeOut = RtspMessageHelper.GetFieldValue(msg, "timeout", new char[]{'='}, new char[0]);

		// No timeout value gives a default of 15.
		if (string.IsNullOrEmpty(szTimeOut))
		{
			TimeoutSeconds = 15;
		}
		else
		{							
			TimeoutSeconds  = System.Int32.Parse(szTimeOut);
		}
		// Parse session number
		SessionId = RtspMessageHelper.GetFieldValue(msg, "Session", new char[]{':'}, new char[]{';', '\n','\r'});

		// A reply with no Session value fails before any channel or port is read.
		if (string.IsNullOrEmpty(SessionId))
			return false;
				
		// Parse out channel#
		SetupInterleavedStart = RtspMessageHelper.GetFieldValue(msg, "interleaved", new char[]{'='}, new char[]{'-'});

		// With no interleaved value, the client_port start is used instead, so this property can
		// hold a port number rather than a channel.
		if (string.IsNullOrEmpty(SetupInterleavedStart))
		{
			SetupInterleavedStart =  RtspMessageHelper.GetFieldValue(msg, "client_port", new char[]{'='}, new char[]{'-'});
			if (string.IsNullOrEmpty(SetupInterleavedStart))
			{
				return false;
			}
		}			
		// The end falls back to client_port the same way, and the method fails only if both
		// sources are empty.
		SetupInterleavedEnd = RtspMessageHelper.GetFieldValue(msg, "interleaved", new char[]{'-'}, new char[]{';', '\n','\r'});

		if (string.IsNullOrEmpty(SetupInterleavedEnd))
		{
			SetupInterleavedEnd = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[]{'-'}, new char[]{';', '\n','\r'});
			if (string.IsNullOrEmpty(SetupInterleavedEnd))
			{
				return false;
			}				
		}

		// Each port property is set only when its value is found, so a missing one keeps its
		// earlier value.
		String szTemp = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });

		if (!string.IsNullOrEmpty(szTemp))
		{								
			SetupClientRtpPort = System.Int32.Parse(szTemp);
		}
		szTemp =  RtspMessageHelper.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

		if (!string.IsNullOrEmpty(szTemp))
		{								
			SetupClientRtcpPort = System.Int32.Parse(szTemp);
		}
		//Try to find the server_port field
		szTemp = RtspMessageHelper.GetFieldValue(msg, "server_port", new char[] { '=' }, new char[] { '-' });

		if (!string.IsNullOrEmpty(szTemp))
		{								
			SetupServerRtpPort = System.Int32.Parse(szTemp);
		}

		szTemp = RtspMessageHelper.GetFieldValue(msg, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(szTemp))
		{								
			SetupServerRtcpPort = System.Int32.Parse(szTemp);
		}

		return true;
	}

	/// <summary>
	/// Same steps as ParseSetupResponse for the Alt properties, without reading the timeout or
	/// session.
	/// </summary>
	public override bool ParseAltSetupResponse(string msg, bool b)
	{
		// Parse audio channel #
		AltSetupInterleavedStart = RtspMessageHelper.GetFieldValue(msg, "interleaved", new char[]{'='}, new char[]{'-'});

		if (string.IsNullOrEmpty(AltSetupInterleavedStart))
		{
			AltSetupInterleavedStart = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[]{'='}, new char[]{'-'});

			if (string.IsNullOrEmpty(AltSetupInterleavedStart))
			{
				//The thing contains no interleaving in the returned values,
				//so it regarded as failed
				return false;
			}
		}
		AltSetupInterleavedEnd = RtspMessageHelper.GetFieldValue(msg, "interleaved", new char[]{'-'}, new char[]{';', '\n','\r'});

		if (string.IsNullOrEmpty(AltSetupInterleavedEnd))
		{
			AltSetupInterleavedEnd = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[]{'-'}, new char[]{';', '\n','\r'});
			if (string.IsNullOrEmpty(AltSetupInterleavedEnd))
			{
				return false;
			}				
		}		
		// Look for the client/server port
		string szTemp = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });

		// Note: We're only parsing the audio port - port used for audio track.
		// Metadata does not need to be parsed here.
		if (!string.IsNullOrEmpty(szTemp))
		{
			// Parsed only when found; otherwise the earlier value stays.
			AltSetupClientRtpPort = Int32.Parse(szTemp);
		}
		szTemp = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(szTemp))
		{
			AltSetupClientRtcpPort = Int32.Parse(szTemp);
		}
		szTemp = RtspMessageHelper.GetFieldValue(msg, "server_port", new char[] { '=' }, new char[] { '-' });

		if (!string.IsNullOrEmpty(szTemp))
		{								
			AltSetupServerRtpPort = System.Int32.Parse(szTemp);
		}
		szTemp = RtspMessageHelper.GetFieldValue(msg, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });

		if (!string.IsNullOrEmpty(szTemp))
		{								
			AltSetupServerRtcpPort = System.Int32.Parse(szTemp);
		}
		return true;
	}

	/// <summary>
	/// Fills only the metadata channel range, using the same interleaved-then-client_port fallback.
	/// No ports are read here.
	/// </summary>
	public override bool ParseMetaSetupResponse(string msg, bool b)
	{
		// Parse metadata channel #
		MetaSetupInterleavedStart = RtspMessageHelper.GetFieldValue(msg, "interleaved", new char[]{'='}, new char[]{'-'});

		if (string.IsNullOrEmpty(MetaSetupInterleavedStart))
		{
			MetaSetupInterleavedStart = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[]{'='}, new char[]{'-'});

			if (string.IsNullOrEmpty(MetaSetupInterleavedStart))
			{
				//The thing contains no interleaving in the returned values,
				//so it regarded as failed
				return false;
			}
		}

		MetaSetupInterleavedEnd = RtspMessageHelper.GetFieldValue(msg, "interleaved", new char[]{'-'}, new char[]{';', '\n','\r'});

		if (string.IsNullOrEmpty(MetaSetupInterleavedEnd))
		{
			MetaSetupInterleavedEnd = RtspMessageHelper.GetFieldValue(msg, "client_port", new char[]{'-'}, new char[]{';', '\n','\r'});
			if (string.IsNullOrEmpty(MetaSetupInterleavedEnd))
			{
				return false;
			}				
		}

		return true;
	}
}
