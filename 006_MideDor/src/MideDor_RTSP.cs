/*
 * Drives an RTSP session over a single TCP connection and turns its responses into receivers for
 * video, audio and metadata. RtspSource3 relies on TcpRtspClient4 for each request and response
 * check; when a base check passes, it passes the same response text to its RtspSessionState6 in
 * Session2. The DESCRIBE response fills payload types, control URLs, parameter sets and the
 * negotiated StreamType. The first, second and third SETUP responses fill three pairs of
 * interleaved channel numbers. RunReceiveLoop reads all of that state, so it works only after
 * those responses have been parsed; it then builds one StreamChunk2 per negotiated stream and runs
 * an RtspStreamReader over the connection.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor;
using Basic.Deprecated;
using MideDor.DevCon.Sanyo.Basic.RTP;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;


public class RtspSource3 : TcpRtspClient4
{
	/// <summary>
	/// Only the texts, stream type, address and two base flags go to the base client; every other
	/// flag is stored in a fresh RtspSessionState6. The default ContentBase is the scheme, host, a
	/// colon, the port and ResourcePath with no separator, so ResourcePath must begin with a slash;
	/// a Content-Base header in the DESCRIBE response later replaces it.
	/// </summary>
	public RtspSource3(
		string reservedText3,
		string reservedText4,
		RtspStreamType streamType,
		string host,
		int port,
		string path,
		bool baseFlag1,
		bool reservedFlag1,
		bool reservedFlag3,
		bool reservedFlag4,
		bool useTrackIds,
		bool includeConfig,
		bool baseFlag2)
		:
		base(
			reservedText3,
			reservedText4,
			streamType,
			host,
			port,
			path,
			baseFlag1,
			baseFlag2
			)
	{
		Session2 = new RtspSessionState6();
		Session2.ReservedFlag2 = false;
		Session2.ReservedText3 = reservedText3;
		Session2.ReservedText4 = reservedText4;
		Session2.ReservedFlag1 = reservedFlag1;
		Session2.IncludeConfig = includeConfig;
		Session2.ReservedFlag4 = reservedFlag4;
		Session2.RequestedStreamType = streamType;
		Session2.ReservedFlag3 = reservedFlag3;
		Session2.Availability = new StreamAvailability();
		Session2.UseTrackIds = useTrackIds;
		Session2.ContentBase = String.Format("rtsp://{0}:{1}{2}", host, port, ResourcePath);

	}
	protected override bool IsOptionsResponse(string response)
	{
		if (!base.IsOptionsResponse(response))
		{
			return false;
		}
		return true;
	}
	/// <summary>
	/// useRtpMap is false here, so the video payload type is read from the m= line rather than from
	/// rtpmap.
	/// </summary>
	protected override bool ProcessDescribeResponse(string response)
	{
		if (!base.ProcessDescribeResponse(response))
		{
			return false;
		}
		return Session2.ParseSdpMedia(response, false);
	}
	/// <summary>
	/// The first SETUP fills the session id, timeout and the channel pair that the video receiver
	/// uses.
	/// </summary>
	protected override bool IsSetupResponse(string response)
	{
		if (!base.IsSetupResponse(response))
		{
			return false;
		}
		return Session2.ParseSessionHeader(response, false);
	}
	/// <summary>
	/// The second SETUP fills the VideoInterleaved pair, which RunReceiveLoop gives to the audio
	/// receiver.
	/// </summary>
	protected override bool IsSecondSetupResponse(string response)
	{
		if (!base.IsSecondSetupResponse(response))
		{
			return false;
		}
		return Session2.ParseTransportPorts(response, false);
	}
	/// <summary>
	/// The third SETUP fills the metadata channel pair.
	/// </summary>
	protected override bool IsThirdSetupResponse(string response)
	{
		if (!base.IsThirdSetupResponse(response))
		{
			return false;
		}
		return Session2.ParseInterleavedOnly(response, false);
	}
	/// <summary>
	/// Each receiver is keyed by a channel pair and a payload type from Session2. Convert.ToByte
	/// throws if a stored channel text is not a number from 0 to 255.
	/// </summary>
	public override void RunReceiveLoop(
		Action<byte[], bool> videoHandler,
		Action<byte[], bool> audioHandler,
		Action<byte[], bool> metadataHandler,
		Action<byte[]> rawHandler,
		CancellationToken cancellationToken)
	{
		List<StreamChunk2> list = new List<StreamChunk2>();
		// StreamType here is the value chosen at the end of ParseSdpMedia, not the requested type.
		if (Session2.StreamType == RtspStreamType.VideoAndAudio
			|| Session2.StreamType == RtspStreamType.VideoOnly
			|| Session2.StreamType == RtspStreamType.VideoaAndAudioAndMetadata
			|| Session2.StreamType == RtspStreamType.VideoAndMetadata)
		{
			StreamChunk2 rtspReceiver =
				new StreamChunk2(
					Convert.ToByte(Session2.InterleavedStart),        // Interleaved #
					Convert.ToByte(Session2.InterleavedEnd),          // Interleaved #
					Session2.VideoPayloadType,                        // RTP Payload Type
					FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.SanyoMjpeg), // Frame Prefix
					false,
					videoHandler,
					rawHandler);

			list.Add(rtspReceiver);

			// The parameter sets go to the video handler with the flag true before the reader
			// starts, so the handler gets them ahead of any video packet.
			videoHandler((Session2 as RtspSessionState6).SpsBytes, true);
			videoHandler((Session2 as RtspSessionState6).PpsBytes, true);
		}

		// The audio channels come from the VideoInterleaved pair that ParseTransportPorts filled
		// from the second SETUP.
		if (Session2.StreamType == RtspStreamType.VideoAndAudio || Session2.StreamType == RtspStreamType.AudioOnly
			|| Session2.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{
			StreamChunk2 rtspReceiver =
				new StreamChunk2(
					Convert.ToByte(Session2.VideoInterleavedStart),   // Interleaved #
					Convert.ToByte(Session2.VideoInterleavedEnd),     // Interleaved #
					Session2.AudioPayloadType,                        // RTP Payload Type
					null,                                             // Frame Prefix
					false,
					audioHandler,
					rawHandler);

			list.Add(rtspReceiver);
		}

		if (Session2.StreamType == RtspStreamType.VideoaAndAudioAndMetadata
			|| Session2.StreamType == RtspStreamType.VideoAndMetadata)
		{

			StreamChunk2 metaDataReceiver =
				new StreamChunk2(
					Convert.ToByte(Session2.MetadataInterleavedStart), // Interleaved #
					Convert.ToByte(Session2.MetadataInterleavedEnd),   // Interleaved #
					Session2.MetadataPayloadType,                      // RTP Payload Type
					null,                                              // Frame Prefix
					false,
					metadataHandler,
					rawHandler);

			list.Add(metaDataReceiver);

		}

		// For example, a MetadataOnly StreamType matches none of the three checks, leaves the list
		// empty and reaches the exception.
		if (list.Count > 0)
		{
			// Interleaved RTP and RTCP share the one TCP connection, so the same stream serves
			// both roles.
			RtspStreamReader rtp = new RtspStreamReader(
						Connection.GetStream(),            // reading/writing RTP over the TCP
						Connection.GetStream(),            // reading/writing RTP Control over the TCP
						list,
						Session2
						);

			rtp.RunReceiveLoop(cancellationToken);
		}
		else
		{
			throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
	}
}


/// <summary>
/// Parses SDP and SETUP responses into the shared session fields that the receive loop reads.
/// </summary>
public class RtspSessionState6 : RtspResponseParserBase
{
	/// <summary>
	/// Each array holds the frame start bytes followed by the Base64-decoded item from
	/// sprop-parameter-sets.
	/// </summary>
	public byte[] SpsBytes;
	public byte[] PpsBytes;
	public RtspSessionState6() : base()
	{
	}

	public override bool ParseSdpMedia(string response, bool useRtpMap)
	{
		// Each CR and LF becomes '%', so field reads can stop at line ends by using '%'. For
		// example, "a=control:x\r\n" becomes "a=control:x%%".
		string text = (string)response.Clone();
		text = text.Replace("\r", "%");
		text =  text.Replace("\n", "%");
		string videoPayload, audioPayload, metadataPayload;
		string result = RtspFieldReader.GetFieldValue(text, "Content-Base", new[] { ':', ' '}, new[] { '%' }).Trim();
		if (!String.IsNullOrEmpty(result))
		{
			ContentBase = result;
		}


		// The pattern accepts one optional whitespace on each side of '='.
		Regex regex = new Regex(@"m\s?=\s?video");
		Match match = regex.Match(text);

		// From here on, text starts at the video media line, so later lookups find the video
		// section's fields first.
		text = RtspFieldReader.GetFieldValue(text, match.Value, new[] { ' ' }, new char[0]);
		VideoChannel = RtspFieldReader.GetFieldValue(response, "0", new[] { ' ' }, new[] { ' ' });
		if (!useRtpMap)
		{
			// For "m=video 0 RTP/AVP 96", the token after "RTP/AVP" is "96". Int32.Parse throws on
			// text that is not a number.
			videoPayload = RtspFieldReader.GetFieldValue(text, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
			if (!String.IsNullOrEmpty(videoPayload))
			{
				VideoPayloadType = Int32.Parse(videoPayload);
			}
			else
			{
				return false;
			}
		}
		else
		{
			// For "a=rtpmap:96 H264/90000", the value between ':' and the first space or 'H' is
			// "96".
			VideoPayloadType = Int32.Parse(RtspFieldReader.GetFieldValue(text, "rtpmap", new[] { ':' }, new[] { ' ', 'H' }));
		}
		if (UseTrackIds)
		{
			VideoTrackId = "track" + RtspFieldReader.GetFieldValue(text, "trac", new[] { 'k' }, new[] { '%', '?' });
		}

		VideoControlUrl = RtspFieldReader.GetFieldValue(text, "control", new[] { ':' }, new[] { '%' });

		// A control value is kept only if it contains "rtsp"; otherwise it is cleared.
		VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
		string input = "";
		string sps = "";
		string pps = "";
		input = RtspFieldReader.GetFieldValue(text, "sprop-parameter-sets", new[] { '=' }, new[] { '%', '?', ' ', ';' });

		if (IncludeConfig)
		{
			// The list is split at its first comma, so "AAA,BBB" gives sps "AAA" and pps "BBB". If
			// there is no comma, IndexOf returns -1 and Substring throws.
			sps = input.Substring(0, input.IndexOf(","));
			pps = input.Substring(input.IndexOf(",") + 1, (input.Length - input.IndexOf(",")) - 1);
		}
		byte[] array = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.SanyoMjpeg);
		SpsBytes = ByteArrayJoiner.Concat2(array, Convert.FromBase64String(sps)).ToArray<byte>();
		PpsBytes = ByteArrayJoiner.Concat2(array, Convert.FromBase64String(pps)).ToArray<byte>();
		// Availability is cleared before the audio and metadata checks set its flags for this
		// response.
		Availability.Reset();

		if (RequestedStreamType == RtspStreamType.AudioOnly
			|| RequestedStreamType == RtspStreamType.VideoAndAudio
			|| RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{

			regex = new Regex(@"m\s?=\s?audio");
			match = regex.Match(text);

			if (!String.IsNullOrEmpty(match.Value))
			{
				// The text is cut again to start at the audio media line, so fields that follow
				// are read from the audio section.
				text = RtspFieldReader.GetFieldValue(text, match.Value, new[] { ' ' }, new char[0]);
				audioPayload = RtspFieldReader.GetFieldValue(text, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
				if (!String.IsNullOrEmpty(audioPayload))
				{
					AudioPayloadType = Int32.Parse(audioPayload);
					if (UseTrackIds)
					{
						AudioTrackId = "track" + RtspFieldReader.GetFieldValue(text, "trac", new[] { 'k' }, new[] { '%', '?' });
					}
					AudioControlUrl = RtspFieldReader.GetFieldValue(text, "control", new[] { ':' }, new[] { '%' });
					AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";


					// The format name is the lowercased text between the space and '/' after
					// rtpmap. For example, "a=rtpmap:97 mpeg4-generic/16000" gives
					// "mpeg4-generic".
					string lowerText = text.ToLower();
					string formatName = RtspFieldReader.GetFieldValue(lowerText, "rtpmap", new[] { ' ' }, new[] { '/' });
					MemoryStream memoryStream = new MemoryStream();
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
					string formatText = string.Empty;
					// AudioConfigBytes layout: a 4-byte little-endian Int32 with the format name's
					// length, then the UTF-8 name, then an optional parameter (mode or bit rate)
					// with no length prefix. Any name that is not mpeg, 726 or amr falls back to
					// PCM.
					if (formatName.Contains("mpeg"))
					{
						formatText = EncodingFormats.mpeg4_generic.ToString();
						string mode = RtspFieldReader.GetFieldValue(lowerText, "mode", new[] { ';' }, new[] { '%' });
						binaryWriter.Write(formatText.Length);
						binaryWriter.Write(Encoding.UTF8.GetBytes(formatText));
						binaryWriter.Write(Encoding.UTF8.GetBytes(mode));
					}
					else
					{
						if (formatName.Contains("726"))
						{
							formatText = EncodingFormats.G726.ToString();
							// For "g726-32/8000", the text between '-' and '/' is "32".
							string bitRate = RtspFieldReader.GetFieldValue(lowerText, "726", new[] { '-' }, new[] { '/' });
							binaryWriter.Write(formatText.Length);
							binaryWriter.Write(Encoding.UTF8.GetBytes(formatText));
							binaryWriter.Write(Encoding.UTF8.GetBytes(bitRate));
						}
						else
						{
							if (formatName.Contains("amr"))
							{
								formatText = EncodingFormats.AMR.ToString();
								binaryWriter.Write(formatText.Length);
								binaryWriter.Write(Encoding.UTF8.GetBytes(formatText));
							}
							else
							{
								formatText = EncodingFormats.PCM.ToString();
								binaryWriter.Write(formatText.Length);
								binaryWriter.Write(Encoding.UTF8.GetBytes(formatText));
							}
						}
					}
					// The stream's whole contents are copied into AudioConfigBytes before both
					// writer and stream are closed.
					AudioConfigBytes = new byte[memoryStream.Length];
					memoryStream.Seek(0L, SeekOrigin.Begin);
					memoryStream.Read(AudioConfigBytes, 0, (int)memoryStream.Length);
					binaryWriter.Close();
					memoryStream.Close();
					Availability.AudioFound = true;
				}
				else
				{
					Availability.AudioFound = false;
					Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
				}
			}
			else
			{
				Availability.AudioFound = false;
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}

		if (RequestedStreamType == RtspStreamType.MetadataOnly
			|| RequestedStreamType == RtspStreamType.VideoAndMetadata
			|| RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{

			regex = new Regex(@"m\s?=\s?audio");
			match = regex.Match(text);
			// The metadata search starts at the audio line and then skips to the next "m=", so the
			// metadata section is expected to follow audio.
			text = RtspFieldReader.GetFieldValue(text, match.Value, new[] { ' ' }, new char[0]);
			text = RtspFieldReader.GetFieldValue(text, "m=", new[] { ' ' }, new char[0]);
			metadataPayload = RtspFieldReader.GetFieldValue(text, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
			if (!String.IsNullOrEmpty(metadataPayload))
			{
				MetadataPayloadType = Int32.Parse(metadataPayload);
				if (UseTrackIds)
				{
					MetadataTrackId = "track" + RtspFieldReader.GetFieldValue(text, "trac", new[] { 'k' }, new[] { '%', '?' });
				}
				MetadataControlUrl = RtspFieldReader.GetFieldValue(text, "control", new[] { ':' }, new[] { '%' });

				MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

				// In this class AudioReady holds whether metadata was found, and the stream-type
				// choice below treats it as the metadata flag.
				Availability.AudioReady = true;
			}
			else
			{
				Availability.AudioReady = false;
				Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
			}
		}
		if (RequestedStreamType == RtspStreamType.VideoOnly)
		{
			Availability.AudioFound = false;
			Availability.AudioReady = false;
		}

		// AudioFound and AudioReady map to four types: both true gives video, audio and metadata;
		// AudioReady alone gives video and metadata; AudioFound alone gives video and audio;
		// neither gives video only.
		if (Availability.AudioReady && Availability.AudioFound)
		{
			StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
		}
		else
		{
			if (Availability.AudioReady && !Availability.AudioFound)
			{
				StreamType = RtspStreamType.VideoAndMetadata;
			}
			else
			{
				if (!Availability.AudioReady && Availability.AudioFound)
				{
					StreamType = RtspStreamType.VideoAndAudio;
				}
				else
				{
					if (!Availability.AudioReady && !Availability.AudioFound)
					{
						StreamType = RtspStreamType.VideoOnly;
					}
				}
			}
		}

		// Only a missing video payload type returns false; missing audio or metadata just narrows
		// StreamType.
		return true;
	}

	public override bool ParseSessionHeader(string response, bool option)
	{

		// With no timeout field, the session timeout defaults to 15.
		string timeout = RtspFieldReader.GetFieldValue(response, "timeout", new[] { '=' }, new[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(timeout))
		{
			SessionTimeout = 15;
		}
		else
		{
			SessionTimeout = Int32.Parse(timeout);
		}
		// Without a Session value the SETUP counts as failed.
		SessionId = RtspFieldReader.GetFieldValue(response, "Session", new[] {':'}, new[] { ';', '\n', '\r' });
		if (String.IsNullOrEmpty(SessionId))
		{
			return false;
		}
		// For "interleaved=0-1", the start is "0" (between '=' and '-') and the end is "1" (after
		// '-' up to ';' or a line end). If interleaved is missing, client_port is read the same
		// way.
		InterleavedStart = RtspFieldReader.GetFieldValue(response, "interleaved", new[] { '=' }, new[] { '-' });
		if (InterleavedStart == String.Empty)
		{
			InterleavedStart = RtspFieldReader.GetFieldValue(response, "client_port", new[] { '=' }, new[] { '-' });
			if (InterleavedStart == String.Empty)
			{
				return false;
			}
		}
		InterleavedEnd = RtspFieldReader.GetFieldValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
		if (InterleavedEnd == String.Empty)
		{
			InterleavedEnd = RtspFieldReader.GetFieldValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
			if (InterleavedEnd == String.Empty)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Same lookup as ParseSessionHeader, applied to the second SETUP and stored in the
	/// VideoInterleaved pair.
	/// </summary>
	public override bool ParseTransportPorts(string response, bool option)
	{
		VideoInterleavedStart = RtspFieldReader.GetFieldValue(response, "interleaved", new[] {'='}, new[] { '-' });
		if (string.IsNullOrEmpty(VideoInterleavedStart))
		{
			VideoInterleavedStart = RtspFieldReader.GetFieldValue(response, "client_port", new[] { '=' }, new[] { '-' });
			if (string.IsNullOrEmpty(VideoInterleavedStart))
			{
				return false;
			}
		}
		VideoInterleavedEnd = RtspFieldReader.GetFieldValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(VideoInterleavedEnd))
		{
			VideoInterleavedEnd = RtspFieldReader.GetFieldValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(VideoInterleavedEnd))
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Same lookup again, applied to the third SETUP and stored in the metadata channel pair.
	/// </summary>
	public override bool ParseInterleavedOnly(string response, bool option)
	{
		MetadataInterleavedStart = RtspFieldReader.GetFieldValue(response, "interleaved", new[] { '=' }, new[] { '-' });
		if (string.IsNullOrEmpty(MetadataInterleavedStart))
		{
			MetadataInterleavedStart = RtspFieldReader.GetFieldValue(response, "client_port", new[] { '=' }, new[] { '-' });
			if (string.IsNullOrEmpty(MetadataInterleavedStart))
			{
				return false;
			}
		}
		MetadataInterleavedEnd = RtspFieldReader.GetFieldValue(response, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(MetadataInterleavedEnd))
		{
			MetadataInterleavedEnd = RtspFieldReader.GetFieldValue(response, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(MetadataInterleavedEnd))
			{
				return false;
			}
		}
		return true;
	}
}
