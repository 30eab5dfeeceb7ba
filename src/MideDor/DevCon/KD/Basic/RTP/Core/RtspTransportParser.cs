/*
 * Parses RTSP response text into the session state inherited from RtspSessionBase3.
 * ParseMediaDescription works through a session description starting at the video media section.
 * It fills the video payload type, track id, control URL and H.264 parameter-set bytes, then reads
 * the audio and metadata sections when they were requested, and finally sets NegotiatedStreamType
 * from what it found. ParseSessionHeaders reads the timeout, session id and the first RTP/RTCP
 * channel pair. ParseInterleavedChannels and ParseClientPortChannels store further pairs in the
 * Second and Third fields, using the same interleaved-then-client_port lookup.
 */
using System;
using System.Text;
using Basic.Deprecated;

namespace MideDor.DevCon.KD.Basic.RTP.Core
{
	public class RtspTransportParser : RtspSessionBase3
	{
		/// <summary>
		/// Holds the H.264 frame start bytes followed by the decoded first sprop-parameter-sets
		/// entry; it is rebuilt whenever ParseMediaDescription gets past the video payload step.
		/// </summary>
		public byte[] SpsBytes;
		/// <summary>
		/// Built the same way from the second entry, which stays an empty string when only one set
		/// is listed or ConfigPresent is false.
		/// </summary>
		public byte[] PpsBytes;

		public RtspTransportParser()
			: base()
		{
		}

		public override bool ParseMediaDescription(string response, bool useRtpMap)
		{
			string str = (string)response.Clone();
			// Line breaks become '%', so the '%' terminators passed to GetFieldValue below end
			// each lookup at the end of its SDP line; the untouched response is still used for
			// PayloadTypeText.
			str = str.Replace("\r", "%");
			str = str.Replace("\n", "%");
			string r;
			string m;
			string n;

			string baseadres = MessageFieldReader.GetFieldValue(str, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
			if (!String.IsNullOrEmpty(baseadres))
			{
				ContentBase = baseadres;
			}

			// Optional whitespace around '=' is allowed, so both "m=video" and "m = video" match;
			// str is then narrowed with the matched text as key, so the later control, track and
			// sprop lookups start in the video section.
			var regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
			var resm = regex.Match(str);
			str = MessageFieldReader.GetFieldValue(str, resm.Value, new char[] { ' ' }, new char[0]);

			PayloadTypeText = MessageFieldReader.GetFieldValue(response, "0", new char[] { ' ' }, new char[] { ' ' });

			// Without rtpmap, the payload type is the number after "RTP/AVP", e.g. "m=video 0
			// RTP/AVP 96" gives 96, and this is the only path that returns false. With rtpmap,
			// "a=rtpmap:96 H264/90000" gives 96, and a missing or non-numeric value makes
			// int.Parse throw instead.
			if (!useRtpMap)
			{
				r = MessageFieldReader.GetFieldValue(str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
				if (!string.IsNullOrEmpty(r))
				{
					VideoPayloadType = int.Parse(r);
				}
				else
				{
					return false;
				}
			}
			else
			{
				VideoPayloadType = int.Parse(MessageFieldReader.GetFieldValue(str, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
			}

			// When no "track" value follows, VideoTrackId is the bare string "track", so the
			// videoID= form is tried instead.
			if (_isNvr)
			{
				VideoTrackId = "track" + MessageFieldReader.GetFieldValue(str, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				if (VideoTrackId == "track")
				{
					VideoTrackId = "videoID=" + MessageFieldReader.GetFieldValue(str, "videoID", new char[] { '=' }, new char[] { '%', '?' });
				}
			}

			VideoControlUrl = MessageFieldReader.GetFieldValue(str, "control", new char[] { ':' }, new char[] { '%' });
			// Any control value that does not contain "rtsp" becomes empty, relative values
			// included.
			VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
			string SPS_EPS = "";
			string sps = "";
			string eps = "";
			
			SPS_EPS = MessageFieldReader.GetFieldValue(str, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });

			// For example, "abc=,def=" gives sps "abc=" and eps "def="; a single entry leaves eps
			// empty, and entries after the second are ignored.
			if (ConfigPresent)
			{
				string[] array = SPS_EPS.Split(',');
				if (array.Length < 2)
				{
					sps = array[0];
				}
				else
				{
					sps = array[0];
					eps = array[1];
				}
			}

			var byteInforationsForFrameStart = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);
			SpsBytes = System.Linq.Enumerable.ToArray<byte>(
				ByteArrayJoiner.Concat2(
					byteInforationsForFrameStart,
					StandardSettings.FromBase64StringToByteArray(sps)
				)
			);
			PpsBytes = System.Linq.Enumerable.ToArray<byte>(
				ByteArrayJoiner.Concat2(
					byteInforationsForFrameStart,
					StandardSettings.FromBase64StringToByteArray(eps)
				)
			);

			// Reset runs before the audio and metadata blocks, which set HasAudio and HasMetadata
			// only when their stream type was requested.
			StreamState.Reset();

			if (RequestedStreamType == RtspStreamType.AudioOnly ||
				RequestedStreamType == RtspStreamType.VideoAndAudio ||
				RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
			{
				// The search runs on str, which is already narrowed from the video section onward,
				// so an audio section is found only after video.
				regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
				resm = regex.Match(str);

				if (!string.IsNullOrEmpty(resm.Value))
				{
					str = MessageFieldReader.GetFieldValue(str, resm.Value, new char[] { ' ' }, new char[0]);
					m = MessageFieldReader.GetFieldValue(str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
					if (!string.IsNullOrEmpty(m))
					{
						AudioPayloadType = int.Parse(m);
						if (_isNvr)
						{
							AudioTrackId = "track" + MessageFieldReader.GetFieldValue(str, "trac", new char[] { 'k' }, new char[] { '%', '?' });
							if (AudioTrackId == "track")
							{
								AudioTrackId = "audioID=" + MessageFieldReader.GetFieldValue(str, "audioID", new char[] { '=' }, new char[] { '%', '?' });
							}
						}

						AudioControlUrl = MessageFieldReader.GetFieldValue(str, "control", new char[] { ':' }, new char[] { '%' });
						AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";
						string str1 = str.ToLower();
						// The codec name is the lowercased rtpmap value up to '/', e.g.
						// "a=rtpmap:97 g726-32/8000" gives "g726-32". It is checked for mpeg, then
						// 726, then amr, and anything else is treated as G711.
						string S1 = MessageFieldReader.GetFieldValue(str1, "rtpmap", new char[] { ' ' }, new char[] { '/' });
						var ms = new System.IO.MemoryStream();
						System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
						string res = String.Empty;
						if (S1.Contains("mpeg"))
						{
							res = EncodingFormats.ADPCM.ToString();
							string m1 = MessageFieldReader.GetFieldValue(str1, "mode", new char[] { ';' }, new char[] { '%' });
							// Layout: a 4-byte little-endian int holding the name length (for
							// these ASCII names, characters equal bytes), then the name's UTF-8
							// bytes, then an extra string with no length prefix for ADPCM and
							// G726. For example "g726-32/8000" writes 4, "G726", "32".
							bw.Write(res.Length);
							bw.Write(Encoding.UTF8.GetBytes(res));
							bw.Write(Encoding.UTF8.GetBytes(m1));
						}
						else if (S1.Contains("726"))
						{
							res = EncodingFormats.G726.ToString();
							string D2 = MessageFieldReader.GetFieldValue(str1, "726", new char[] { '-' }, new char[] { '/' });
							bw.Write(res.Length);
							bw.Write(Encoding.UTF8.GetBytes(res));
							bw.Write(Encoding.UTF8.GetBytes(D2));
						}
						else if (S1.Contains("amr"))
						{
							res = EncodingFormats.AMR.ToString();
							bw.Write(res.Length);
							bw.Write(Encoding.UTF8.GetBytes(res));
						}
						else
						{
							res = EncodingFormats.G711.ToString();
							bw.Write(res.Length);
							bw.Write(Encoding.UTF8.GetBytes(res));
						}
						// The written bytes are copied out before the writer is closed, because
						// closing the BinaryWriter also closes the MemoryStream.
						AudioFormatInfo = new byte[ms.Length];
						ms.Seek(0, System.IO.SeekOrigin.Begin);
						ms.Read(AudioFormatInfo, 0, (int)ms.Length);
						bw.Close();
						ms.Close();
						StreamState.HasAudio = true;
					}
					else
					{
						// Audio was requested, but its section has no payload type; the logged
						// message says the decoder information is missing and the device may not
						// support sound.
						StreamState.HasAudio = false;
						Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера."
								+ " Возможно, устройство не поддерживает звук.");

					}
				}
				else
				{
					StreamState.HasAudio = false;
					Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера."
								+ " Возможно, устройство не поддерживает звук.");

				}
			}


			if (RequestedStreamType == RtspStreamType.MetadataOnly ||
				RequestedStreamType == RtspStreamType.VideoAndMetadata ||
				RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
			{
				// Metadata is taken from the section after the audio one: str is narrowed past the
				// audio m= line, then past the next "m=", before its payload type is read.
				regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
				resm = regex.Match(str);
				str = MessageFieldReader.GetFieldValue(str, resm.Value, new char[] { ' ' }, new char[0]);
				str = MessageFieldReader.GetFieldValue(str, "m=", new char[] { ' ' }, new char[0]);

				n = MessageFieldReader.GetFieldValue(str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
				if (!string.IsNullOrEmpty(n))
				{
					MetadataPayloadType = int.Parse(n);
					if (_isNvr)
					{
						// There is no ID-style fallback here, so a missing value leaves
						// MetadataTrackId as the bare string "track".
						MetadataTrackId = "track" + MessageFieldReader.GetFieldValue(str, "trac", new char[] { 'k' }, new char[] { '%', '?' });
					}
					MetadataControlUrl = MessageFieldReader.GetFieldValue(str, "control", new char[] { ':' }, new char[] { '%' });
					MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";
					StreamState.HasMetadata = true;
				}
				else
				{
					StreamState.HasMetadata = false;
					Logger.LogError("В RTP-сообщении отсутствует информация для метадаты."
								+ " Возможно, устройство не поддерживает метаданные.");

				}
			}

			// Neither block above runs for a VideoOnly request, so both flags are cleared here.
			if (RequestedStreamType == RtspStreamType.VideoOnly)
			{
				StreamState.HasAudio = false;
				StreamState.HasMetadata = false;
			}

			// Each flag combination maps to a video-based type, so anything requested but not
			// found is dropped. For example, VideoAndAudio with no audio section ends as
			// VideoOnly.
			if (StreamState.HasMetadata && StreamState.HasAudio)
			{
				NegotiatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
			}
			else if (StreamState.HasMetadata && !StreamState.HasAudio)
			{
				NegotiatedStreamType = RtspStreamType.VideoAndMetadata;
			}
			else if (!StreamState.HasMetadata && StreamState.HasAudio)
			{
				NegotiatedStreamType = RtspStreamType.VideoAndAudio;
			}
			else if (!StreamState.HasMetadata && !StreamState.HasAudio)
			{
				NegotiatedStreamType = RtspStreamType.VideoOnly;
			}

			return true;
		}

		public override bool ParseSessionHeaders(string response, bool useRtpMap)
		{
			// The timeout defaults to 15 when there is no timeout= value; a non-numeric value
			// makes int.Parse throw.
			string str = MessageFieldReader.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
			if (String.IsNullOrEmpty(str))
			{
				SessionTimeout = 15;
			}
			else
			{
				SessionTimeout = int.Parse(str);
			}

			// The session id runs from ':' to ';' or the end of the line, so a trailing
			// ";timeout=60" is excluded; an empty id fails the parse.
			SessionId = MessageFieldReader.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });

			if (string.IsNullOrEmpty(SessionId))
			{
				return false;
			}

			// The RTP channel is the text between '=' and '-', e.g. "interleaved=2-3" gives "2";
			// client_port is the fallback for UDP transport. RTCP below reads from '-' to ';' or
			// the end of the line, giving "3".
			RtpChannelText = MessageFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
			if (RtpChannelText == string.Empty)
			{
				RtpChannelText = MessageFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
				if (RtpChannelText == string.Empty)
				{
					return false;
				}
			}

			RtcpChannelText = MessageFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (RtcpChannelText == string.Empty)
			{
				RtcpChannelText = MessageFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
				if (RtcpChannelText == string.Empty)
				{
					return false;
				}
			}
			return true;
		}

		public override bool ParseInterleavedChannels(string response, bool useRtpMap)
		{
			// Uses the same interleaved-then-client_port lookup as ParseSessionHeaders and stores
			// the result in the Second pair; no session id or timeout is read here.
			SecondRtpChannelText = MessageFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(SecondRtpChannelText))
			{
				SecondRtpChannelText = MessageFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
				if (string.IsNullOrEmpty(SecondRtpChannelText))
				{
					return false;
				}
			}
			SecondRtcpChannelText = MessageFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(SecondRtcpChannelText))
			{
				SecondRtcpChannelText = MessageFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
				if (string.IsNullOrEmpty(SecondRtcpChannelText))
				{
					return false;
				}
			}
			return true;
		}

		public override bool ParseClientPortChannels(string response, bool useRtpMap)
		{
			// The same lookup again, stored in the Third pair; a missing RTP or RTCP value returns
			// false.
			ThirdRtpChannelText = MessageFieldReader.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
			if (string.IsNullOrEmpty(ThirdRtpChannelText))
			{
				ThirdRtpChannelText = MessageFieldReader.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
				if (string.IsNullOrEmpty(ThirdRtpChannelText))
				{

					return false;
				}
			}
			ThirdRtcpChannelText = MessageFieldReader.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(ThirdRtcpChannelText))
			{
				ThirdRtcpChannelText = MessageFieldReader.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
				if (string.IsNullOrEmpty(ThirdRtcpChannelText))
				{

					return false;
				}
			}
			return true;
		}
	}
}
