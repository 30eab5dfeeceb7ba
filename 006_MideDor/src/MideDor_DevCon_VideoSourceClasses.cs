/*
 * Two RTSP sound-frame providers and two SDP parsers share one audio codec description. Each
 * provider's connect step picks video-only or video-and-audio from the sound setting, builds a new
 * session and opens it. A parser reads the SDP reply and packs the audio codec into
 * AudioCodecConfig: a 4-byte length written by BinaryWriter, the format name in UTF-8, then
 * optional attribute text. Each audio handler unpacks that blob for every payload, builds a raw
 * sound frame from it, then publishes and raises the frame, so a session must be open before audio
 * arrives.
 */
using Gardalor.RealTimeFrameProviding;
using System.Linq;
using System.Threading;
using MideDor.DevCon.CNB.Basic.RTP.Core;

public abstract class RtspFrameProviderSoundBase : RtspStreamSource10
{
	public RtspFrameProviderSoundBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	/// <summary>
	/// Sound on asks for video and audio, otherwise video only. The result of base.TryConnect is
	/// ignored, and a new session replaces rtspClient each time; the return value is whatever Open
	/// reports.
	/// </summary>
	protected override bool TryConnect(CancellationToken token)
	{
		RtspStreamType streamType = RtspStreamType.None;
		if (conParams.IsSoundOn) streamType = RtspStreamType.VideoAndAudio;
		else streamType = RtspStreamType.VideoOnly;
		base.TryConnect(token);
		rtspClient = new RtspValidatingSession(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, sendKeepAlive, useTcpTransport, authenticateRequests, requestAudioTrack, requestVideoTrack, conParams.IsIpv6Enabled);
			return rtspClient.Open();
	}

	/// <summary>
	/// Empty or null payloads are dropped. The format name comes from AudioCodecConfig: a 4-byte
	/// length, then that many UTF-8 bytes, then any trailing bytes, which G726 uses for its rate.
	/// </summary>
	protected override void HandleSoundData(byte[] payload, bool marker)
	{
		if (payload == null || payload.Length == 0) return;
		int length = System.BitConverter.ToInt32(rtspClient.Session.AudioCodecConfig, 0);
		string nameOfFormat = System.Text.Encoding.UTF8.GetString(rtspClient.Session.AudioCodecConfig, 4, length).Trim();
		Gardalor.Frames.Sound.RawSoundFrame frame = null;
		// The G726 match ignores case. The trailing text is read as kbit/s, so "32" gives 32 *
		// 1000 = 32000; int.Parse throws if that text is not a number.
		if (string.Compare(nameOfFormat, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
		{
			string rateG726 = System.Text.Encoding.UTF8.GetString(rtspClient.Session.AudioCodecConfig, 4 + length, (rtspClient.Session.AudioCodecConfig.Length - 4 - length));
			frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload), int.Parse(rateG726) * 1000, Gardalor.Frames.Sound.GBitOrder.MSB);
		}
		else if (string.Compare(nameOfFormat, "l16") == 0) frame = new Gardalor.Frames.Sound.RawPCMFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload), 8000, 16, 1, Gardalor.Frames.Sound.GBitOrder.MSB);
		else
		{
			// Any other name falls to the decoder. L16 is wrapped as 8000 Hz, 16-bit, mono,
			// MSB-first PCM, matched case-sensitively against the lowercase "l16" the parsers
			// write.
			byte[] buffer = g711Decoder.Decode(payload);
			if (buffer == null) return;
			frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
		}
		// The frame is published through FrameProviderBase3 first, then raised to this provider's
		// subscribers.
		FrameProviderBase3.PublishRawFrame(frame);
		base.RaiseSoundFrame(frame);
	}
}

public abstract class RtspSoundProviderBase : RtspAudioVideoProvider2
{
	/// <summary>
	/// The current session, replaced on each Connect. OnAudioData reads its
	/// Session.AudioCodecConfig, so it must be set before audio data is handled.
	/// </summary>
	protected RtspVideoSession2 Session3;

	public RtspSoundProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

	/// <summary>
	/// Same choice as the first provider. Here the depacketizer is reset after base.Connect and
	/// before the new session is built, and base.Connect's result is ignored.
	/// </summary>
	protected override bool Connect(CancellationToken token)
	{
		RtspStreamType streamType = RtspStreamType.None;
		if (conParams.IsSoundOn) streamType = RtspStreamType.VideoAndAudio;
		else streamType = RtspStreamType.VideoOnly;
		base.Connect(token);
		Depacketizer.Reset();
		Session3 = new RtspVideoSession2(conParams.Login, conParams.Password, streamType, host, port, Path2, conParams.IsNarrow, UseRtcp, UseTcp, UseKeepAlive, UseMulticast, UseRtpOverRtsp, conParams.IsIpv6Enabled);
			return Session3.Open();
	}

	/// <summary>
	/// Same unpacking as the first provider's handler, reading Session3's config instead of
	/// rtspClient's and decoding other formats with AudioCodec.
	/// </summary>
	protected override void OnAudioData(byte[] payload, bool marker)
	{
		if (payload == null || payload.Length == 0) return;
		int length = System.BitConverter.ToInt32(Session3.Session.AudioCodecConfig, 0);
		string nameOfFormat = System.Text.Encoding.UTF8.GetString(Session3.Session.AudioCodecConfig, 4, length).Trim();
		Gardalor.Frames.Sound.RawSoundFrame frame = null;
		if (string.Compare(nameOfFormat, Basic.Deprecated.EncodingFormats.G726.ToString(), true) == 0)
		{
			string rateG726 = System.Text.Encoding.UTF8.GetString(Session3.Session.AudioCodecConfig, 4 + length, (Session3.Session.AudioCodecConfig.Length - 4 - length));
			frame = new Gardalor.Frames.Sound.RawG726Frame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload), int.Parse(rateG726) * 1000, Gardalor.Frames.Sound.GBitOrder.MSB);
		}
		else if (string.Compare(nameOfFormat, "l16") == 0) frame = new Gardalor.Frames.Sound.RawPCMFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(payload), 8000, 16, 1, Gardalor.Frames.Sound.GBitOrder.MSB);
		else
		{
			byte[] buffer = AudioCodec.Decode(payload);
			if (buffer == null) return;
			frame = new Gardalor.Frames.Sound.RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
		}
		FrameProviderBase3.PublishRawFrame(frame);
		base.RaiseSoundFrame(frame);
	}
}

public class SdpAudioVideoParser : SdpResponseParser2
{
	public SdpAudioVideoParser() { }

	public override bool ParseSdp(string response, bool useRtpMap)
	{
		// CR and LF both become '%', so '%' works as the end-of-line delimiter in every field
		// lookup below.
		string sd = (string)response.Clone();

		sd = sd.Replace("\r", "%");
		sd = sd.Replace("\n", "%");

		string value, strSieTest;

		// Content-Base is optional; an empty value keeps the existing ContentBase.
		string strContentBase = TextFieldExtractor.GetFieldValue(sd, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
		if (!string.IsNullOrEmpty(strContentBase)) ContentBase = strContentBase;

		// The pattern allows one optional space around '='. Later lookups then work on the text
		// from the m=video line onward, as passed to GetFieldValue.
		System.Text.RegularExpressions.Regex textRegEx = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
		System.Text.RegularExpressions.Match matchResult = textRegEx.Match(sd);
		sd = TextFieldExtractor.GetFieldValue(sd, matchResult.Value, new char[] { ' ' }, new char[] { });
		VideoPayloadType = TextFieldExtractor.GetFieldValue(sd, "0", new char[] { ' ' }, new char[] { ' ' });
		// Without rtpmap the payload number is the token after "RTP/AVP", and an empty token fails
		// the parse. With rtpmap it is the text between ':' and a space or 'H', and int.Parse
		// throws if that text is not numeric.
		if (!useRtpMap)
		{
			value = TextFieldExtractor.GetFieldValue(sd, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(value)) VideoPayloadNumber = int.Parse(value);
			else return false;
		}
		else
		{
			VideoPayloadNumber = int.Parse(TextFieldExtractor.GetFieldValue(sd, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
		}

		if (UseTrackIds) VideoTrackUrl = "track" + TextFieldExtractor.GetFieldValue(sd, "trac", new char[] { 'k' }, new char[] { '%', '?' });
		// A control value is kept only if it contains "rtsp", otherwise it is cleared, so relative
		// controls end up empty.
		VideoControlUrl = TextFieldExtractor.GetFieldValue(sd, "control", new char[] { ':' }, new char[] { '%' });
		VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

		string encs = "";
		string sps = "";
		string pps = "";                                
		// sprop-parameter-sets is split at the first comma: for "AAA,BBB", SPS is "AAA" and PPS is
		// "BBB". A value with no comma makes Substring throw.
		if (HasAudioConfig)
		{
			encs = TextFieldExtractor.GetFieldValue(sd, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
			sps = encs.Substring(0, encs.IndexOf(","));
			pps = encs.Substring(encs.IndexOf(",") + 1, encs.Length - encs.IndexOf(",") - 1);
		}
		// Each Base64 set is decoded and prefixed with the MPEG4 start bytes.
		byte[] bFrameBegin = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.MPEG4);
		VideoSpsBytes = ByteArrayJoiner.Concat2(bFrameBegin, System.Convert.FromBase64String(sps)).ToArray();
		VideoPpsBytes = ByteArrayJoiner.Concat2(bFrameBegin, System.Convert.FromBase64String(pps)).ToArray();

		// Audio is parsed only when the requested type includes audio; otherwise the negotiated
		// type is video only.
		if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
		{
			textRegEx = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
			matchResult = textRegEx.Match(sd);
			// The search text is narrowed again, to the m=audio section, so the later lookups read
			// audio fields.
			sd = TextFieldExtractor.GetFieldValue(sd, matchResult.Value, new char[] { ' ' }, new char[] { });
			strSieTest = TextFieldExtractor.GetFieldValue(sd, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(strSieTest))
			{
				AudioPayloadType = int.Parse(strSieTest);
				if (UseTrackIds) AudioTrackUrl = "track" + TextFieldExtractor.GetFieldValue(sd, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				AudioControlUrl = TextFieldExtractor.GetFieldValue(sd, "control", new char[] { ':' }, new char[] { '%' });
				AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

				// Lowercasing makes codec matching case-insensitive. The checks run in order mpeg,
				// 726, amr, l16, and anything unmatched is recorded as G711U.
				string sdLc = sd.ToLower();
				string rtpMapAttribute = TextFieldExtractor.GetFieldValue(sdLc, "rtpmap", new char[] { ' ' }, new char[] { '/' });
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
				string strRez = string.Empty;
				if (rtpMapAttribute.Contains("mpeg"))
				{
					strRez = Basic.Deprecated.EncodingFormats.MPEG4.ToString();
					string attr = TextFieldExtractor.GetFieldValue(sdLc, "mode", new char[] { ';' }, new char[] { '%' });
					// The prefix is the name's char count, which equals its UTF-8 byte count for
					// these ASCII names; the handlers rely on this to find where the attribute
					// text starts.
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
					bw.Write(System.Text.Encoding.UTF8.GetBytes(attr));
				}
				else if (rtpMapAttribute.Contains("726"))
				{
					strRez = Basic.Deprecated.EncodingFormats.G726.ToString();
					// For G726 the attribute is the text between '-' and '/' after "726", which
					// the handlers parse as the rate.
					string attr = TextFieldExtractor.GetFieldValue(sdLc, "726", new char[] { '-' }, new char[] { '/' });
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
					bw.Write(System.Text.Encoding.UTF8.GetBytes(attr));
				}
				else if (rtpMapAttribute.Contains("amr"))
				{
					strRez = Basic.Deprecated.EncodingFormats.AMR.ToString();
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
				}
				else if (rtpMapAttribute.Contains("l16"))
				{
					strRez = "l16";
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
				}
				else
				{
					strRez = Basic.Deprecated.EncodingFormats.G711U.ToString();
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
				}
				// The stream's bytes are copied out before the writer and stream are closed.
				AudioCodecConfig = new byte[ms.Length];
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				ms.Read(AudioCodecConfig, 0, (int)ms.Length);
				bw.Close(); ms.Close();

				NegotiatedStreamType = RtspStreamType.VideoAndAudio;
			}
			else
			{
				// The requested audio could not be found, so the result falls back to video only
				// and an error is logged.
				NegotiatedStreamType = RtspStreamType.VideoOnly;
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}
		else
		{
			NegotiatedStreamType = RtspStreamType.VideoOnly;
		}

		return true;
	}
}

public class SdpVideoOnlyParser : RtspResponseParser4
{
	public SdpVideoOnlyParser() { }

	/// <summary>
	/// Same as the other parser but without SPS/PPS. useRtpMap is not read here: the video payload
	/// number always comes from "RTP/AVP", and an empty token fails the parse.
	/// </summary>
	public override bool ParseSdp(string response, bool useRtpMap)
	{
		string sd = (string)response.Clone();
		sd = sd.Replace("\r", "%");
		sd = sd.Replace("\n", "%");
		string value, stringValueCheckFSBH;

		string strContentBase = TextFieldExtractor.GetFieldValue(sd, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
		if (!string.IsNullOrEmpty(strContentBase)) ContentBase = strContentBase;

		System.Text.RegularExpressions.Regex textRegEx = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
		System.Text.RegularExpressions.Match matchResult = textRegEx.Match(sd);
		sd = TextFieldExtractor.GetFieldValue(sd, matchResult.Value, new char[] { ' ' }, new char[] { });
		VideoPayloadType = TextFieldExtractor.GetFieldValue(sd, "0", new char[] { ' ' }, new char[] { ' ' });
		value = TextFieldExtractor.GetFieldValue(sd, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
		if (!string.IsNullOrEmpty(value)) VideoPayloadNumber = int.Parse(value);
		else return false;

		if (UseTrackIds) VideoTrackUrl = "track" + TextFieldExtractor.GetFieldValue(sd, "trac", new char[] { 'k' }, new char[] { '%', '?' });
		VideoControlUrl = TextFieldExtractor.GetFieldValue(sd, "control", new char[] { ':' }, new char[] { '%' });
		VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

		if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
		{
			textRegEx = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
			matchResult = textRegEx.Match(sd);
			sd = TextFieldExtractor.GetFieldValue(sd, matchResult.Value, new char[] { ' ' }, new char[] { });
			stringValueCheckFSBH = TextFieldExtractor.GetFieldValue(sd, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
			if (!string.IsNullOrEmpty(stringValueCheckFSBH))
			{
				AudioPayloadType = int.Parse(stringValueCheckFSBH);
				if (UseTrackIds) AudioTrackUrl = "track" + TextFieldExtractor.GetFieldValue(sd, "trac", new char[] { 'k' }, new char[] { '%', '?' });
				AudioControlUrl = TextFieldExtractor.GetFieldValue(sd, "control", new char[] { ':' }, new char[] { '%' });
				AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

				// Same codec order and AudioCodecConfig layout as the other parser, so both
				// provider handlers can read either parser's result.
				string sdLc = sd.ToLower();
				string rtpMapAttribute = TextFieldExtractor.GetFieldValue(sdLc, "rtpmap", new char[] { ' ' }, new char[] { '/' });
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
				string strRez = string.Empty;
				if (rtpMapAttribute.Contains("mpeg"))
				{
					strRez = Basic.Deprecated.EncodingFormats.MPEG4.ToString();
					string attr = TextFieldExtractor.GetFieldValue(sdLc, "mode", new char[] { ';' }, new char[] { '%' });
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
					bw.Write(System.Text.Encoding.UTF8.GetBytes(attr));
				}
				else if (rtpMapAttribute.Contains("726"))
				{
					strRez = Basic.Deprecated.EncodingFormats.G726.ToString();
					string attr = TextFieldExtractor.GetFieldValue(sdLc, "726", new char[] { '-' }, new char[] { '/' });
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
					bw.Write(System.Text.Encoding.UTF8.GetBytes(attr));
				}
				else if (rtpMapAttribute.Contains("amr"))
				{
					strRez = Basic.Deprecated.EncodingFormats.AMR.ToString();
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
				}
				else if (rtpMapAttribute.Contains("l16"))
				{
					strRez = "l16";
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
				}
				else
				{
					strRez = Basic.Deprecated.EncodingFormats.G711U.ToString();
					bw.Write(strRez.Length);
					bw.Write(System.Text.Encoding.UTF8.GetBytes(strRez));
				}
				AudioCodecConfig = new byte[ms.Length];
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				ms.Read(AudioCodecConfig, 0, (int)ms.Length);
				bw.Close(); ms.Close();

				NegotiatedStreamType = RtspStreamType.VideoAndAudio;
			}
			else
			{
				NegotiatedStreamType = RtspStreamType.VideoOnly;
				Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}
		else
		{
			NegotiatedStreamType = RtspStreamType.VideoOnly;
		}

		return true;
	}
}
