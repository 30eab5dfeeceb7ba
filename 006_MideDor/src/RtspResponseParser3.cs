/*
 * Parses the text of RTSP responses into the fields of the RtspResponseParserBase it extends.
 * ParseDescribeResponse walks the SDP in a DESCRIBE reply section by section for video, audio and
 * metadata, as selected by RequestedStreamType. It records payload types, track ids, control URLs,
 * the H.264 parameter sets and a packed audio codec description, and sets the shared StreamFlags.
 * From those flags it sets DetectedStreamType. The three SETUP parsers read the session, timeout
 * and interleaved or client_port ranges from the replies that follow.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using Gardalor.Config;
using Basic.Deprecated;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

public class RtspResponseParser3 : RtspResponseParserBase
{
	/// <summary>
	/// Receives the first sprop-parameter-sets entry, base64-decoded and prefixed with the H.264
	/// frame start bytes.
	/// </summary>
	public byte[] SpropSpsBytes;
	/// <summary>
	/// Receives the second sprop-parameter-sets entry in the same form, or just the start bytes
	/// when there is no second entry.
	/// </summary>
	public byte[] SpropPpsBytes;
	public RtspResponseParser3()
	{
	}
	public override bool ParseDescribeResponse(string b, bool c)
	{
		// CR and LF both become '%', so "\r\n" turns into "%%", and '%' then serves as the
		// end-of-line marker in the lookups below.
		string e = (string)b.Clone();
		e = e.Replace("\r", "%");
		e = e.Replace("\n", "%");
		string f;
		string m;
		string p;

		string s = ConfigParser.ExtractValue(e, "Content-Base", new char[] {':', ' '}, new char[] {'%'}).Trim();
		if (!string.IsNullOrEmpty(s))
		{
			this.ContentBase = s;
		}

		System.Text.RegularExpressions.Regex x = null;
		System.Text.RegularExpressions.Match y = null;
		// Video parsing runs for the four requested types that include video.
		if (this.RequestedStreamType == NetworkStreamType.VideoOnly || this.RequestedStreamType == NetworkStreamType.VideoAndAudio || this.RequestedStreamType == NetworkStreamType.VideoAndMetadata || this.RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			// The pattern allows one optional whitespace character on each side of '=', so
			// "m=video" and "m = video" both match.
			x = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
			y = x.Match(e);
			// From here on, lookups in this branch and in the later branches run on the text
			// ExtractValue returns for the matched media line.
			e = ConfigParser.ExtractValue(e, y.Value, new char[] {' '}, new char[0]);
			this.PayloadTypeText = ConfigParser.ExtractValue(b, "0", new char[] {' '}, new char[] {' '});
			// c selects the payload-type source: after "RTP/AVP" in the media line, or from the
			// rtpmap attribute. A missing value in the first case returns false before any flag is
			// touched, and non-numeric text makes int.Parse throw.
			if (!c)
			{
				f = ConfigParser.ExtractValue(e, "RTP/AVP", new char[] {' '}, new char[] {'%', '?', ' '});
				if (!string.IsNullOrEmpty(f))
				{
					this.VideoPayloadType = int.Parse(f);
				}
				else
				{
					return false;
				}
			}
			else
			{
				this.VideoPayloadType = int.Parse(ConfigParser.ExtractValue(e, "rtpmap", new char[] {':'}, new char[] {' ', 'H'}));
			}
			if (this.IncludeTrackId)
			{
				this.VideoTrackId = ("track" + ConfigParser.ExtractValue(e, "trac", new char[] {'k'}, new char[] {'%', '?'}));
				// The id is exactly "track" only when nothing followed "trac", so the "videoID="
				// form is tried next.
				if (this.VideoTrackId == "track")
				{
					this.VideoTrackId = ("videoID=" + ConfigParser.ExtractValue(e, "videoID", new char[] {'='}, new char[] {'%', '?'}));
				}
			}
			this.VideoControlUrl = ConfigParser.ExtractValue(e, "control", new char[] {':'}, new char[] {'%'});
			// Only control values containing "rtsp" are kept, and any other value becomes empty.
			this.VideoControlUrl = (this.VideoControlUrl.Contains("rtsp") ? this.VideoControlUrl : "");
			string @as = "";
			string by = "";
			string @do = "";
			@as = ConfigParser.ExtractValue(e, "sprop-parameter-sets", new char[] {'='}, new char[] {'%', '?', ' ', ';'});
			byte[] ev;
			if (this.HasConfig)
			{
				// Split always yields at least one element, so gd[0] exists even for an empty
				// value. For "AAA,BBB", by is "AAA" and @do is "BBB". When HasConfig is false,
				// both stay empty.
				string[] gd = @as.Split(new char[] {','});
				if (gd.Length < 2)
				{
					by = gd[0];
				}
				else
				{
					by = gd[0];
					@do = gd[1];
				}
			}
			// Both parameter sets get the same H.264 start-byte prefix, so they can be fed to a
			// decoder as standalone NAL units.
			ev = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);

			this.SpropSpsBytes = Enumerable.ToArray<byte>(
				ByteArrayHelper.Concat(ev, Base64Decoder.Decode(by)));

			this.SpropPpsBytes = Enumerable.ToArray<byte>(
				ByteArrayHelper.Concat(ev, Base64Decoder.Decode(@do)));

			// The flags are reset only here, so AudioOnly and MetadataOnly requests start from
			// whatever StreamFlags held before.
			StreamFlags.Reset ();
			StreamFlags.HasVideo = true;
		}
		if (this.RequestedStreamType == NetworkStreamType.AudioOnly || this.RequestedStreamType == NetworkStreamType.VideoAndAudio || this.RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			x = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
			y = x.Match(e);
			// Without an "m=audio" line, audio is marked absent and a warning is logged.
			if (!string.IsNullOrEmpty(y.Value))
			{
				e = ConfigParser.ExtractValue(e, y.Value, new char[] {' '}, new char[0]);
				m = ConfigParser.ExtractValue(e, "RTP/AVP", new char[] {' '}, new char[] {'%', '?', ' '});
				if (!string.IsNullOrEmpty(m))
				{
					this.AudioPayloadType = int.Parse(m);
					if (this.IncludeTrackId)
					{
						this.AudioTrackId = ("track" + ConfigParser.ExtractValue(e, "trac", new char[] {'k'}, new char[] {'%', '?'}));
						if (this.AudioTrackId == "track")
						{
							this.AudioTrackId = ("audioID=" + ConfigParser.ExtractValue(e, "audioID", new char[] {'='}, new char[] {'%', '?'}));
						}
					}
					this.AudioControlUrl = ConfigParser.ExtractValue(e, "control", new char[] {':'}, new char[] {'%'});
					this.AudioControlUrl = (this.AudioControlUrl.Contains("rtsp") ? this.AudioControlUrl : "");
					// Lower-casing makes the codec tests case-insensitive, so "MPEG4-GENERIC"
					// matches "mpeg".
					string id = e.ToLower();
					string @if = ConfigParser.ExtractValue(id, "rtpmap", new char[] {' '}, new char[] {'/'});
					// AudioConfigBytes layout: a 4-byte little-endian length from
					// BinaryWriter.Write(int), then the codec name in UTF-8, then optional
					// parameter text. For Amr this is 03 00 00 00 followed by 'A','m','r', 7 bytes
					// in all.
					MemoryStream @in = new MemoryStream();
					BinaryWriter @is = new BinaryWriter(@in);
					string on = string.Empty;
					// The tests run in order and the first match wins.
					if (@if.Contains("mpeg"))
					{
						on = EncodingFormats.AAc.ToString();
						// For AAC, the text found after "mode" is appended with no length prefix.
						string @or = ConfigParser.ExtractValue(id, "mode", new char[] {';'}, new char[] {'%'});
						@is.Write(on.Length);
						@is.Write(Encoding.UTF8.GetBytes(on));
						@is.Write(Encoding.UTF8.GetBytes(@or));

					}
					else if (@if.Contains("726"))
					{
						on = EncodingFormats.G726_8.ToString();
						// For G.726, the text between "726-" and the next '/' is appended, again
						// without a length.
						string @add = ConfigParser.ExtractValue(id, "726", new char[] {'-'}, new char[] {'/'});
						@is.Write(on.Length);
						@is.Write(Encoding.UTF8.GetBytes(on));
						@is.Write(Encoding.UTF8.GetBytes(@add));
					}
					else if (@if.Contains("amr"))
					{
						on = EncodingFormats.Amr.ToString();
						@is.Write(on.Length);
						@is.Write(Encoding.UTF8.GetBytes(on));
					}
					else if (@if.Contains("pcma"))
					{
						on = EncodingFormats.PcmAlaw.ToString();
						@is.Write(on.Length);
						@is.Write(Encoding.UTF8.GetBytes(on));
					}
					else if (@if.Contains("pcmu"))
					{
						on = EncodingFormats.PcmUlaw.ToString();
						@is.Write(on.Length);
						@is.Write(Encoding.UTF8.GetBytes(on));
					}
					else
					{
						// An unknown codec is logged, still encoded as Unsupported, and HasAudio
						// is still set to true.
						Logger.Error("LtvGorizont не поддерживает тип кодека " + @if);
						on = EncodingFormats.Unsupported.ToString();
						@is.Write(on.Length);
						@is.Write(Encoding.UTF8.GetBytes(on));
					}
					// The stream is rewound and copied whole into AudioConfigBytes before the
					// writer and stream are closed.
					this.AudioConfigBytes = new byte[@in.Length];
					@in.Seek(0L, SeekOrigin.Begin);
					@in.Read(this.AudioConfigBytes, 0, (int)@in.Length);
					@is.Close();
					@in.Close();
					StreamFlags.HasAudio = true;
                }
                else
                {
					StreamFlags.HasAudio = false;
					Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
				}
			}
			else
			{
				StreamFlags.HasAudio = false;
				Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
			}
		}
		// This branch searches e as left by the branches above, not the whole response.
		if (this.RequestedStreamType == NetworkStreamType.MetadataOnly || this.RequestedStreamType == NetworkStreamType.VideoAndMetadata || this.RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			x = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
			y = x.Match(e);
			e = ConfigParser.ExtractValue(e, y.Value, new char[] {' '}, new char[0]);
			// Narrows once more to the text after the next "m=" before reading the payload type.
			e = ConfigParser.ExtractValue(e, "m=", new char[] {' '}, new char[0]);
			p = ConfigParser.ExtractValue(e, "RTP/AVP", new char[] {' '}, new char[] {'%', '?', ' '});
			if (!string.IsNullOrEmpty(p))
			{
				this.MetadataPayloadType = int.Parse(p);
				if (this.IncludeTrackId)
				{
					this.MetadataTrackId = ("track" + ConfigParser.ExtractValue(e, "trac", new char[] {'k'}, new char[] {'%', '?'}));
				}
				this.MetadataControlUrl = ConfigParser.ExtractValue(e, "control", new char[] {':'}, new char[] {'%'});
				this.MetadataControlUrl = (this.MetadataControlUrl.Contains("rtsp") ? this.MetadataControlUrl : "");
				StreamFlags.HasMetadata = true;
			}
			else
			{
				StreamFlags.HasMetadata = false;
				Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
			}
		}
		// A VideoOnly request clears audio and metadata flags even if earlier state had set them.
		if (this.RequestedStreamType == NetworkStreamType.VideoOnly)
		{
			StreamFlags.HasAudio = false;
			StreamFlags.HasMetadata = false;
		}
		// Audio with metadata and no video, or no flags at all, match none of these cases and
		// leave DetectedStreamType unchanged.
		if (StreamFlags.HasVideo && StreamFlags.HasAudio && StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
		}
		else if (StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.VideoAndAudio;
		}
		else if (StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.VideoAndMetadata;
		}
		else if (StreamFlags.HasVideo && !StreamFlags.HasAudio && !StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.VideoOnly;
		}
		else if (!StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.MetadataOnly;
		}
		else if (!StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.AudioOnly;
		}
		
		// Missing audio or metadata only logs warnings, so the single false result comes from the
		// video payload-type check.
		return true;
	}
	/// <summary>
	/// SessionTimeout defaults to 15 when no "timeout=" is present, and it is assigned before the
	/// session check, so it changes even on a false return.
	/// </summary>
	public override bool ParseSessionSetupResponse(string b, bool c)
	{
		string e = ConfigParser.ExtractValue(b, "timeout", new char[] {'='}, new char[0]);
		if (string.IsNullOrEmpty(e))
		{
			this.SessionTimeout = 15;
		}
		else
		{
			this.SessionTimeout = int.Parse(e);
		}
		this.SessionId = ConfigParser.ExtractValue(b, "Session", new char[] {':'}, new char[] {';', '\n', '\r'});
		if (string.IsNullOrEmpty(this.SessionId))
		{
			return false;
		}
		// The start is read between '=' and '-', and the end after '-'. For "interleaved=0-1" that
		// gives "0" and "1". If "interleaved" yields nothing, "client_port" is tried, and if both
		// fail the method returns false.
		this.SessionInterleavedStart = ConfigParser.ExtractValue(b, "interleaved", new char[] {'='}, new char[] {'-'});
		if (this.SessionInterleavedStart == string.Empty)
		{
			this.SessionInterleavedStart = ConfigParser.ExtractValue(b, "client_port", new char[] {'='}, new char[] {'-'});
			if (this.SessionInterleavedStart == string.Empty)
			{
				return false;
			}
		}
		this.SessionInterleavedEnd = ConfigParser.ExtractValue(b, "interleaved", new char[] {'-'}, new char[] {';', '\n', '\r'});
		if (this.SessionInterleavedEnd == string.Empty)
		{
			this.SessionInterleavedEnd = ConfigParser.ExtractValue(b, "client_port", new char[] {'-'}, new char[] {';', '\n', '\r'});
			if (this.SessionInterleavedEnd == string.Empty)
			{
				return false;
			}
		}

		return true;
	}
	/// <summary>
	/// Same range extraction as the session setup, storing the second SETUP's start and end in
	/// RtpChannelRange and RtpChannelRangeEnd.
	/// </summary>
	public override bool ParseSecondSetupResponse(string b, bool c)
	{
		this.RtpChannelRange = ConfigParser.ExtractValue(b, "interleaved", new char[] {'='}, new char[] {'-'});
		if (string.IsNullOrEmpty(this.RtpChannelRange))
		{
			this.RtpChannelRange = ConfigParser.ExtractValue(b, "client_port", new char[] {'='}, new char[] {'-'});
			if (string.IsNullOrEmpty(this.RtpChannelRange))
			{
				return false;
			}
		}
		this.RtpChannelRangeEnd = ConfigParser.ExtractValue(b, "interleaved", new char[] {'-'}, new char[] {';', '\n', '\r'});
		if (string.IsNullOrEmpty(this.RtpChannelRangeEnd))
		{
			this.RtpChannelRangeEnd = ConfigParser.ExtractValue(b, "client_port", new char[] {'-'}, new char[] {';', '\n', '\r'});
			if (string.IsNullOrEmpty(this.RtpChannelRangeEnd))
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Same range extraction again for the third SETUP, storing into InterleavedChannelStart and
	/// InterleavedChannelEnd.
	/// </summary>
	public override bool ParseThirdSetupResponse(string b, bool c)
	{
		this.InterleavedChannelStart = ConfigParser.ExtractValue(b, "interleaved", new char[] {'='}, new char[] {'-'});
		if (string.IsNullOrEmpty(this.InterleavedChannelStart))
		{
			this.InterleavedChannelStart = ConfigParser.ExtractValue(b, "client_port", new char[] {'='}, new char[] {'-'});
			if (string.IsNullOrEmpty(this.InterleavedChannelStart))
			{
				return false;
			}
		}
		this.InterleavedChannelEnd = ConfigParser.ExtractValue(b, "interleaved", new char[] {'-'}, new char[] {';', '\n', '\r'});
		if (string.IsNullOrEmpty(this.InterleavedChannelEnd))
		{
			this.InterleavedChannelEnd = ConfigParser.ExtractValue(b, "client_port", new char[] {'-'}, new char[] {';', '\n', '\r'});
			if (string.IsNullOrEmpty(this.InterleavedChannelEnd))
			{
				return false;
			}
		}
		return true;
	}
}
