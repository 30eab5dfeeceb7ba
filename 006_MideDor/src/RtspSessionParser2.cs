/*
 * Parses the text of RTSP replies into the shared session state that the stream source reads
 * later. ParseSdp handles the DESCRIBE reply: it takes the content base, the video payload number,
 * the track id and SPS/PPS, and, if audio was requested, the audio payload number, the track id
 * and a config blob for the decoder. ParseSetupResponse and ParseTransport each read a pair of
 * channel or port numbers into their own fields. ParseSdp must run first, because the receiver
 * relies on the StreamType and SPS/PPS it sets.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Basic;
using Basic.Deprecated;
using Gardalor.Config;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspSessionParser2 : RtspSessionState5
{
	public byte[] SpsBytes;
	public byte[] PpsBytes;
	public RtspSessionParser2()
	{
	}

	override public Boolean ParseSdp(String response, Boolean isRTPOverTCP)
	{
		String cleanResponse = response.Clone() as String;

		// CR and LF both become '%', so one end delimiter covers either line ending; a "\r\n"
		// ending becomes "%%".
		cleanResponse = cleanResponse.Replace("\r", "%");
		cleanResponse = cleanResponse.Replace("\n", "%");

		String posibleContentBase = cleanResponse.GetFieldValue("Content-Base", new char[] { ':',' '}, new char[] { '%' }).Trim();

		if (!String.IsNullOrEmpty(posibleContentBase))
		{
			ContentBase2 = posibleContentBase;
		}

		// cleanResponse is reassigned here, so every later lookup sees only the text this call
		// returns, not the whole reply.
		cleanResponse = cleanResponse.GetFieldValue("video", new char[] { ' ' }, new char[] { });
		// This reads the trimmed copy that starts at the video media line.
		VideoPayloadType = cleanResponse.GetFieldValue("0", new char[] { ' ' }, new char[] { ' ' });

		if (!isRTPOverTCP)
		{
			String posibleVideoRTPPayloadType = cleanResponse.GetFieldValue("RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!String.IsNullOrEmpty(posibleVideoRTPPayloadType))
			{
				VideoPayloadNumber = int.Parse(posibleVideoRTPPayloadType);
			}
			else
			{
				return false;
			}
		}
		else
		{
			// Over TCP the payload number comes from the rtpmap attribute, not the media line;
			// int.Parse throws if the extracted text is empty or not numeric.
			VideoPayloadNumber = int.Parse(cleanResponse.GetFieldValue("rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));	
		}			

		VideoTrackId = "track" + cleanResponse.GetFieldValue("trac", new char[] { 'k' }, new char[] { '%', '?' });						
		var sprop = cleanResponse.GetFieldValue("sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ' , ';'});
		// sprop-parameter-sets holds base64 SPS and PPS split by a comma, e.g. "Z0IAKeKQ,aM48gA"
		// gives SPS "Z0IAKeKQ" and PPS "aM48gA". With no comma, parsing fails.
		if (String.IsNullOrEmpty(sprop) || sprop.IndexOf(",") < 0)
		{
			return false;
		}
		// The split is at the first comma: SPS is the text before it, and PPS is all the text
		// after it.
		var sps = sprop.Substring(0, sprop.IndexOf(","));
		var pps = sprop.Substring(sprop.IndexOf(",") + 1, sprop.Length - sprop.IndexOf(",") - 1);
		// Each parameter set gets the H264Rtsp frame start bytes in front, so StartReceiving can
		// pass them to the video callback as separate frames.
		byte[] startCode = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264Rtsp);
		SpsBytes = ByteArrayJoiner.Concat2(startCode, Convert.FromBase64String(sps)).ToArray();
		PpsBytes = ByteArrayJoiner.Concat2(startCode, Convert.FromBase64String(pps)).ToArray();

		// Audio is parsed only when the caller asked for it; otherwise the session is video only.
		if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
		{

			// The audio lookup narrows the already video-narrowed text again.
			cleanResponse = cleanResponse.GetFieldValue("audio", new char[] { ' ' }, new char[] { });

			String posibleAudioRTPPayloadType = cleanResponse.GetFieldValue("RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!String.IsNullOrEmpty(posibleAudioRTPPayloadType))
			{
				AudioPayloadNumber = int.Parse(posibleAudioRTPPayloadType);
				AudioTrackId2 = "track" + cleanResponse.GetFieldValue("trac", new char[] { 'k' }, new char[] { '%', '?' });
				// The text is lowercased for codec matching, so the later "mode" and "726" lookups
				// also run on lowercase text.
				cleanResponse = cleanResponse.ToLower();
				var codecType = cleanResponse.GetFieldValue("rtpmap", new char[] { ' ' }, new char[] { '/' });

				//Сформировываем конфиг для декодера
				var configAudioStream = new MemoryStream();
				// Config layout: BinaryWriter writes the name's character count as a 4-byte int,
				// then the name as UTF-8. AAC and G726 also get the extracted parameter text, so a
				// 5-character name alone gives 9 bytes.
				BinaryWriter configAudioStreamWriter = new BinaryWriter(configAudioStream);
				String device = String.Empty;


				// The codec checks are substring tests in a fixed order, and the first match wins.
				if (codecType.Contains("mpeg"))
				{
					device = EncodingFormats.AACADTS.ToString();
					var extractedConfigAudioStream = cleanResponse.GetFieldValue("mode", new char[] { ';' }, new char[] { '%' });
					configAudioStreamWriter.Write(device.Length);
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(device));
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(extractedConfigAudioStream));						
				}
				else if (codecType.Contains("726"))
				{
					device = EncodingFormats.G726.ToString();
					var extractedConfigAudioStream = cleanResponse.GetFieldValue("726", new char[] { '-' }, new char[] { '/' });
					configAudioStreamWriter.Write(device.Length);
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(device));
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(extractedConfigAudioStream));
				}
				else if (codecType.Contains("amr"))
				{
					device = EncodingFormats.AMR.ToString();									
					configAudioStreamWriter.Write(device.Length);
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(device));
				}
				else if (codecType.Contains("pcma"))
				{
					device = EncodingFormats.G711A.ToString();
					configAudioStreamWriter.Write(device.Length);
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(device));
				}
				else if (codecType.Contains("pcmu"))
				{
					device = EncodingFormats.G711U.ToString();
					configAudioStreamWriter.Write(device.Length);
					configAudioStreamWriter.Write(Encoding.UTF8.GetBytes(device));			
				}
				else
				{
					// An unsupported codec drops audio but still returns true, so the session goes
					// on as video only and AudioSpecificConfig is not set.
					Logger.LogError(string.Format("Macroscop не поддерживает тип кодека {0}",codecType));
					StreamType = RtspStreamType.VideoOnly;
					return true;
				}


				AudioSpecificConfig = new byte[configAudioStream.Length];
				// Writing leaves the position at the end, so it seeks to the start before copying
				// the whole stream into AudioSpecificConfig.
				configAudioStream.Seek(0, SeekOrigin.Begin);
				configAudioStream.Read(AudioSpecificConfig, 0, (int)configAudioStream.Length);

				configAudioStreamWriter.Close();
				configAudioStream.Close();

				// This is set to VideoAndAudio even when only AudioOnly was requested.
				StreamType = RtspStreamType.VideoAndAudio;					
			}
			else
			{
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

	override public Boolean ParseSetupResponse(String response, Boolean isRTPOverTCP)
	{		
		// A timeout found in the reply replaces the default; int.Parse throws on text that is not
		// numeric.
		String posibleTimeout = response.GetFieldValue("timeout", new char[] { '=' }, new char[] { });
		if (String.IsNullOrEmpty(posibleTimeout))
		{				
			SessionTimeout2 = 15; //По умолчанию время сессии 15 секунд 
		}
		else
		{
			SessionTimeout2 = int.Parse(posibleTimeout);

		}
		// A reply without a Session value is rejected, because nothing after this can identify the
		// session.
		SessionId3 = response.GetFieldValue("Session", new char[] { ':' }, new char[] { ';','\n', '\r' });
		if (string.IsNullOrEmpty(SessionId3))
			return false;
		
		// The interleaved channels are used first and client_port is the fallback; the start is
		// the text before '-'. For "interleaved=0-1" this gives start "0" and end "1", and
		// StartReceiving later turns them into the video channel bytes.
		SetupInterleavedStart = response.GetFieldValue("interleaved", new char[] { '=' }, new char[] { '-' });
		if (SetupInterleavedStart == String.Empty)
		{
			SetupInterleavedStart = response.GetFieldValue("client_port", new char[] { '=' }, new char[] { '-' });
			if (SetupInterleavedStart == String.Empty)
				return false; 
		}

		SetupInterleavedEnd = response.GetFieldValue("interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
		if (SetupInterleavedEnd == String.Empty)
		{
			SetupInterleavedEnd = response.GetFieldValue("client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (SetupInterleavedEnd == String.Empty)
				return false;
		}
		return true;
	}

	override public Boolean ParseTransport(String response, Boolean isRTPOverTCP)
	{
		// Same extraction as the setup reply, but into the Transport fields, which StartReceiving
		// uses for the audio channels.
		TransportInterleavedStart = response.GetFieldValue("interleaved", new char[] { '=' }, new char[] { '-' });
		if (string.IsNullOrEmpty(TransportInterleavedStart))
		{
			TransportInterleavedStart = response.GetFieldValue("client_port", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(TransportInterleavedStart))
				return false;
		}

		TransportInterleavedEnd = response.GetFieldValue("interleaved", new char[] { '-' }, new char[] { ';','\n', '\r' });
		if (string.IsNullOrEmpty(TransportInterleavedEnd))
		{
			TransportInterleavedEnd = response.GetFieldValue("client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(TransportInterleavedEnd))
				return false;
		}
		return true;
	}
}
