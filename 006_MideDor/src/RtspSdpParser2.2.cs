/*
 * Parses the text of RTSP server replies into the fields of the base parser that later session
 * setup reads. ParseSdp turns an SDP body into payload types, track ids, control URLs, codec
 * configuration bytes and stream flags, then derives DetectedStreamType from those flags.
 * ParseSession reads the Session and Transport headers of a SETUP reply into the session id,
 * timeout, interleaved channel range and client/server ports. ParseVideoSetup and ParseAudioSetup
 * read the channel range of the per-track SETUP replies into separate fields. All the methods rely
 * on ConfigParser.ExtractValue with a key, a set of start characters and a set of end characters,
 * and report failure by returning false.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System.Net.Sockets;
using System.Text.RegularExpressions;

/// Внутренний класс установки сессий в потоках данных
public class RtspSdpParser2 : RtspSdpParserBase {
	/// Закодированые в HEX-строку параметры mpeg4-generic
	public byte[] ConfigBytes;

    /// Конструктор класса
	public RtspSdpParser2() {
	}

    /// Разбор SDP для потока в RTSP-сессии
	public override bool ParseSdp(string b, bool c)	//SDP
	{
		// Пример SDP-информации в ответе:
		// v=0
		// o=- 674107283950252877 674107283950252877 IN IP4 0.0.0.0
		// s=Stream
		// u=http:///
		// e=admin@
		// t=0 0
		// a=range:npt=0-
		// a=control:*
		// m=video 0 RTP/AVP 96
		// c=IN IP4 0.0.0.0
		// a=control:trackID=0
		// a=x-dimensions:1280,720
		// a=recvonly
		// a=rtpmap:96 H264/90000
		// a=fmtp:96 profile-level-id=420010;sprop-parameter-sets=Z0KAKI1oPAPL,aM48gA==
		// m=audio 0 RTP/AVP 97
		// c=IN IP4 0.0.0.0
		// a=control:trackID=1
		// a=sendonly
		// a=rtpmap:97 mpeg4-generic/16000
		// a=fmtp:97 profile-level-id=15;mode=AAC-hbr;sizelength=13;indexlength=3;indexdeltalength=3;config=1408
		// m=application 0 RTP/AVP 98
		// c=IN IP4 0.0.0.0
		// a=control:trackID=2
		// a=sendonly
		// a=rtpmap:98 vnd.onvif.metadata/90000
		// a=fmtp:98 DecoderTag=h3c-v3 inst=1 space=2 DispatchType=DynSustain
		string e = (string)b.Clone();

		// CR and LF both become '%', so every SDP line ends in '%' (a CRLF pair gives "%%"), and
		// the later lookups use '%' as their end character.
		e = e.Replace("\r", "%");
		e = e.Replace("\n", "%");

		//Проверяем если ли в SDP информация об URL - если ли, апдейтим её
		string es = ConfigParser.ExtractValue (e, "Content-Base", new Char[] { ':', ' ' }, new Char[] { '%' }).Trim();
		// ContentBase is overwritten only when the reply carries a non-empty value; otherwise the
		// value set earlier stays.
		if (!string.IsNullOrEmpty(es)) {
		    ContentBase = es;
		}

		//Преобразуем SDP для дальнейшего разбора по формату видеофайла
		//Разбор информации о видеоданных
		Regex x = new Regex(@"m\s?=\s?video");
        // The regex accepts optional whitespace around '=', and e is replaced by the ExtractValue
        // result for the matched marker, so every later lookup in this method searches that
        // narrowed text rather than the whole SDP.
        Match y = x.Match(e);
		e = ConfigParser.ExtractValue (e, y.Value, new Char[] { ' ' }, new Char[0] { });

		PayloadTypeText = ConfigParser.ExtractValue (e, "0", new Char[] { ' ' }, new Char[] { ' ' });

		// The video payload type is required: without it the method returns false before any
		// stream flag is touched; int.Parse throws if the text between the start and end
		// characters is not a plain integer.
		string f = ConfigParser.ExtractValue (e, "RTP/AVP", new Char[] { ' ' }, new Char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(f))
        {
            VideoPayloadType = int.Parse(f);
        }
        else
        {
            return false;
        }

		if (IncludeTrackId == true)
		{
			// If the "trac" lookup finds nothing, the id is exactly "track", and that equality is
			// what triggers the "videoID=" fallback.
			VideoTrackId = "track" + ConfigParser.ExtractValue (e, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
            if (VideoTrackId == "track")
                VideoTrackId = "videoID=" + ConfigParser.ExtractValue (e, "videoID", new Char[] { '=' }, new Char[] { '%', '?' });
		}

		VideoControlUrl = ConfigParser.ExtractValue (e, "control", new Char[] { ':' }, new Char[] { '%' });

        // Only an absolute URL is kept: a relative value such as "trackID=0" contains no "rtsp"
        // and is stored as an empty string.
        VideoControlUrl = (VideoControlUrl.Contains("rtsp")) ? VideoControlUrl : "";

        // With HasConfig set, a missing config attribute fails the whole parse; the search runs on
        // the narrowed text, which in the sample above also holds the audio fmtp line with
        // config=1408.
        if (HasConfig == true)
		{
			string mpcfg = ConfigParser.ExtractValue (e, "config", new Char[] { '=' }, new Char[] { ';', '%', '.', ',', ' ', '\t' });
            if (mpcfg == string.Empty)
                return false;

			// Upper-casing lets lowercase hex digits match the cases below.
			mpcfg = mpcfg.ToUpper ();

			byte[] bb_set1 = new byte[mpcfg.Length];

			// Each character becomes its nibble value; any non-hex character hits the default
			// branch and leaves 0 in that slot instead of failing.
			for (int i1 = 0; i1 < mpcfg.Length; i1++) {
				switch (mpcfg.Substring (i1, 1)) {
				case "0":
					bb_set1 [i1] = 0;
					break;
				case "1":
					bb_set1 [i1] = 1;
					break;
				case "2":
					bb_set1 [i1] = 2;
					break;
				case "3":
					bb_set1 [i1] = 3;
					break;
				case "4":
					bb_set1 [i1] = 4;
					break;
				case "5":
					bb_set1 [i1] = 5;
					break;
				case "6":
					bb_set1 [i1] = 6;
					break;
				case "7":
					bb_set1 [i1] = 7;
					break;
				case "8":
					bb_set1 [i1] = 8;
					break;
				case "9":
					bb_set1 [i1] = 9;
					break;
				case "A":
					bb_set1 [i1] = 10;
					break;
				case "B":
					bb_set1 [i1] = 11;
					break;
				case "C":
					bb_set1 [i1] = 12;
					break;
				case "D":
					bb_set1 [i1] = 13;
					break;
				case "E":
					bb_set1 [i1] = 14;
					break;
				case "F":
					bb_set1 [i1] = 15;
					break;
				default:
					break;
				}
			}

			// Pairs of nibbles form bytes, and the array is at least 29 bytes long with zero
			// padding. For "1408", the nibbles 1,4,0,8 give 0x14 and 0x08, followed by 27 zero
			// bytes; with an odd digit count the last nibble is dropped.
			byte[] bb_set2 = new byte [Math.Max(29, bb_set1.Length / 2)];

			for (int m2 = 0; m2 < Math.Min(bb_set1.Length / 2, bb_set2.Length); m2 ++) {
				bb_set2 [m2] = (byte)((bb_set1 [m2 * 2]) * 16 + (bb_set1 [m2 * 2 + 1]));
			}

			ConfigBytes = bb_set2;
		}

		// Once the video section has parsed, video is always flagged present; audio and metadata
		// flags are set only by the branches below.
		StreamFlags.Reset();
		StreamFlags.HasVideo = true;

		//Разбираем SDP в аудио-потоке если нужно
		if (RequestedStreamType == NetworkStreamType.AudioOnly ||
		    RequestedStreamType == NetworkStreamType.VideoAndAudio ||
		    RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) {
		    x = new Regex(@"m\s?=\s?audio");
		    y = x.Match(e);
		    // Match.Value is empty when no audio media line exists, which sends control to the
		    // warning branch.
		    if (!string.IsNullOrEmpty(y.Value))
		    {
		        // This narrows e again, this time to the audio section, and the metadata branch
		        // below starts from this narrowed text.
		        e = ConfigParser.ExtractValue(e, y.Value, new Char[] {' '}, new Char[0] {});
		        string m = ConfigParser.ExtractValue(e, "RTP/AVP", new Char[] {' '}, new Char[] {'%', '?', ' '});
		        if (!string.IsNullOrEmpty(m))
		        {
		           AudioPayloadType = int.Parse(m);
		           if (IncludeTrackId)
		           {
		              AudioTrackId = "track" + ConfigParser.ExtractValue(e, "trac", new Char[]{'k'}, new Char[]{'%', '?'});
		              if (AudioTrackId == "track")
			           AudioTrackId = "audioID=" + ConfigParser.ExtractValue(e, "audioID", new Char[]{'='}, new Char[]{'%', '?'});
		           }
                  
                  AudioControlUrl = ConfigParser.ExtractValue (e, "control", new Char[]{':'}, new Char[]{'%'});
                  
                  AudioControlUrl = (AudioControlUrl.Contains("rtsp")) ? AudioControlUrl : "";
		           
                  // Lower-casing makes the codec-name checks case-insensitive; c1 holds the rtpmap
                  // text up to the '/' before the clock rate.
                  string lc = e.ToLower ();
                  string c1 = ConfigParser.ExtractValue (lc, "rtpmap", new Char[]{' '}, new Char[]{'/'});
 
 
		           // AudioConfigBytes gets this layout: a 4-byte little-endian length from
		           // BinaryWriter.Write(int), then the UTF-8 name of the encoding format, then for
		           // some codecs extra bytes with no length prefix. The length is the name's
		           // character count, which equals its byte count for ASCII names.
		           System.IO.MemoryStream ms = new MemoryStream ();
		           System.IO.BinaryWriter bw = new BinaryWriter (ms);

		           string s = string.Empty;

		           // The checks are substring tests made in order, so the first name that matches
		           // wins; "mpeg4-generic" is caught by "mpeg".
		           if (c1.Contains ("mpeg"))
		           {
		     		s = Basic.Deprecated.EncodingFormats.PCMX_MPEG4_GENERIC_MPEG4.ToString ();
		               string mode = ConfigParser.ExtractValue (lc, "mode", new Char[]{';'}, new Char[]{'%'});
		               bw.Write (s.Length);
		               bw.Write (Encoding.UTF8.GetBytes (s));
		               // For MPEG-4 generic, the text of the mode lookup follows the name, e.g.
		               // part of "mode=AAC-hbr;...".
		               bw.Write (Encoding.UTF8.GetBytes (mode));
		           }
		           else if (c1.Contains ("726"))
		           {
		     		s = Basic.Deprecated.EncodingFormats.ADPCM.ToString ();
		               // For G.726, the text after "726-" up to '/' is appended, taken from the
		               // rtpmap entry.
		               string kind = ConfigParser.ExtractValue (lc, "726", new Char[]{'-'}, new Char[]{'/'});
		               bw.Write (s.Length);
		               bw.Write (Encoding.UTF8.GetBytes (s));
		               bw.Write (Encoding.UTF8.GetBytes (kind));
		           }
		           else if (c1.Contains ("amr"))
		           {
				s = Basic.Deprecated.EncodingFormats.AMR.ToString ();
				bw.Write (s.Length);
				bw.Write (Encoding.UTF8.GetBytes (s));
		           }
		           else if (c1.Contains ("g7231"))
		           {
		     		// The G.723.1 check looks for "g7231" with no dot, as the lower-cased rtpmap
		     		// name is expected to carry it.
		     		s = Basic.Deprecated.EncodingFormats.G_723.ToString ();
		               bw.Write (s.Length);
		               bw.Write (Encoding.UTF8.GetBytes (s));
		           }
		           else if (c1.Contains ("pcma"))
		           {
		     		// Example for PCMA: the enum name "G_711_A" has 7 characters, so the result is
		     		// 07 00 00 00 followed by those 7 bytes, 11 bytes in total.
		     		s = Basic.Deprecated.EncodingFormats.G_711_A.ToString ();
		               bw.Write (s.Length);
		               bw.Write (Encoding.UTF8.GetBytes (s));
		           }
		           else if (c1.Contains ("pcmu"))
		           {
		     		s = Basic.Deprecated.EncodingFormats.G_711_Mu.ToString ();
		               bw.Write (s.Length);
		               bw.Write (Encoding.UTF8.GetBytes (s));
		           }
				else {
					// An unknown codec does not fail the parse: audio is still flagged present,
					// and the config names the NONE format.
					Logger.Error("LtvGorizont не поддерживает тип кодека " + 
					                                                          c1);
					s = Basic.Deprecated.EncodingFormats.NONE.ToString();
					bw.Write(s.Length);
					bw.Write(Encoding.UTF8.GetBytes(s));						
				}			           
		           
		           AudioConfigBytes = new byte[ms.Length];
                	// The writer leaves the stream position at the end, so it is rewound before
                	// the copy. Closing the BinaryWriter also closes the MemoryStream, which is
                	// why the bytes are read out first.
                	ms.Seek(0, SeekOrigin.Begin);
		           ms.Read(AudioConfigBytes, 0, (int)ms.Length);
                	bw.Close();
                	ms.Close();
		           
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

		//Разбираем SDP в метаданных если нужно
		if (RequestedStreamType == NetworkStreamType.MetadataOnly ||
		    RequestedStreamType == NetworkStreamType.VideoAndMetadata ||
		    RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) {
		    
		    // The code finds the audio marker and then the next "m=", so it takes metadata from
		    // the media section that follows audio, as in the sample above.
		    x = new Regex(@"m\s?=\s?audio");
		    y = x.Match(e);
		    e = ConfigParser.ExtractValue (e, y.Value, new Char[] {' '}, new Char[0] {});
		    e = ConfigParser.ExtractValue (e, "m=", new Char[] {' '}, new Char[0] {});

		    string m = ConfigParser.ExtractValue (e, "RTP/AVP", new Char[] {' '}, new Char[] {'%', '?', ' '});
		    if (!string.IsNullOrEmpty(m))
		    {
		        // The metadata track id has no "videoID=" or "audioID=" style fallback, unlike
		        // video and audio.
		        MetadataPayloadType = int.Parse(m);
		        if (IncludeTrackId)
		        {
		            MetadataTrackId = "track" + ConfigParser.ExtractValue (e, "trac", new Char[] {'k'}, new Char[] {'%', '?'});
		        }

                MetadataControlUrl = ConfigParser.ExtractValue (e, "control", new Char[] {':'}, new Char[] {'%'});
                MetadataControlUrl = (MetadataControlUrl.Contains("rtsp")) ? MetadataControlUrl : "";

		        StreamFlags.HasMetadata = true;
		    }
		    else
		    {
		        StreamFlags.HasMetadata = false;
		        Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
		    }
		}

		// Данные
		if (RequestedStreamType == NetworkStreamType.VideoOnly) {
		    StreamFlags.HasAudio = false;
		    StreamFlags.HasMetadata = false;
		}
		
		// The flag combination is mapped to a stream type; if no branch matches,
		// DetectedStreamType keeps its previous value.
		if (StreamFlags.HasVideo && StreamFlags.HasAudio && StreamFlags.HasMetadata) {
		    DetectedStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
		}
		else if (StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata) {
		    DetectedStreamType = NetworkStreamType.VideoAndAudio;    
		}
		else if (StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)             
		{
			DetectedStreamType = NetworkStreamType.VideoAndMetadata;            
		}
		else if (StreamFlags.HasVideo && !StreamFlags.HasAudio && !StreamFlags.HasMetadata) {
		    DetectedStreamType = NetworkStreamType.VideoOnly;              
		}
		else if (!StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata) {
		    DetectedStreamType = NetworkStreamType.MetadataOnly;              
		}
		else if (!StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata) {
		    DetectedStreamType = NetworkStreamType.AudioOnly;
		}
		
		

		return true;
	}

    /// Разбор REST-Session
	public override bool ParseSession(string b, bool c)	//RestSESSION
	{
		// Sample
		// Session: 1028163;timeout=61
		// Transport: RTP/AVP/TCP;interleaved=2-7
		//
		//Transport: RTP/AVP/TCP; destination=192.168.135.31; interleaved=0-1
		//Session: -4522633160244045369; timeout=65

		//Разбираем таймаут если он есть
		string timeout = ConfigParser.ExtractValue (b, "timeout", new Char[] { '=' }, new Char[0] { });
		// 15 seconds is used when the reply has no timeout parameter; a present but non-numeric
		// value makes int.Parse throw.
		if (string.IsNullOrEmpty(timeout))
		{
			SessionTimeout = 15; //Зашитый таймаут сессии
		}
		else {
			SessionTimeout = int.Parse(timeout); //Таймаут сессии в секундах - время, через которое сервер разорвёт связь
		}

		//Разбираем номер сессии
		SessionId = ConfigParser.ExtractValue (b, "Session", new Char[] { ':' }, new Char[] { ';', '\n', '\r' });
		// A reply without a session id is rejected before any channel or port field is set.
		if (string.IsNullOrEmpty (SessionId)) {
			return false;
		}

        // Interleaved (TCP) channels are preferred; client_port is the fallback for a UDP
        // transport, and the reply fails when neither is present. Both ends of the range stay
        // strings.
        SessionInterleavedStart = ConfigParser.ExtractValue (b, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        if (string.IsNullOrEmpty(SessionInterleavedStart))
        {
            SessionInterleavedStart = ConfigParser.ExtractValue (b, "client_port", new Char[] { '=' }, new Char[] { '-' });
            if (string.IsNullOrEmpty(SessionInterleavedStart))
            {
                return false;
            }
        }
        // The end of the range is the text after '-' up to ';' or a line break, with the same
        // fallback and failure rule as the start.
        SessionInterleavedEnd = ConfigParser.ExtractValue (b, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionInterleavedEnd))
        {
            SessionInterleavedEnd = ConfigParser.ExtractValue (b, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionInterleavedEnd))
            {
                return false;
            }
        }

        // Ports are optional: each field is set only when its value is found, so a missing port
        // keeps the previous value.
        string pl = ConfigParser.ExtractValue (b, "client_port", new Char[] { '=' }, new Char[] { '-' });
        if (!string.IsNullOrEmpty(pl))
        {
            ClientRtpPort = int.Parse(pl);
        }

        pl = ConfigParser.ExtractValue (b, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(pl))
        {
            ClientRtcpPort = int.Parse(pl);
        }

		pl = ConfigParser.ExtractValue (b, "server_port", new Char[] { '=' }, new Char[] { '-' });
		if (!string.IsNullOrEmpty(pl))
		{
			ServerRtpPort = int.Parse(pl);
		}

		pl = ConfigParser.ExtractValue (b, "server_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(pl))
		{
			ServerRtcpPort = int.Parse(pl);
		}

        return true;
	}

    /// Разбор REST-ответа установки видео
	public override bool ParseVideoSetup(string b, bool c)	//RestVideo
	{
		// Same start/end rule as in ParseSession, stored in the video channel fields: interleaved
		// first, then client_port, with failure when neither gives a value.
		RtpChannelRange = ConfigParser.ExtractValue (b, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        if (string.IsNullOrEmpty(RtpChannelRange))
        {
            RtpChannelRange = ConfigParser.ExtractValue (b, "client_port", new Char[] { '=' }, new Char[] { '-' });
            if (string.IsNullOrEmpty(RtpChannelRange))
            {
                return false;
            }
        }
		RtpChannelRangeEnd = ConfigParser.ExtractValue (b, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(RtpChannelRangeEnd))
		{
			RtpChannelRangeEnd = ConfigParser.ExtractValue (b, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(RtpChannelRangeEnd))
			{
				return false;
			}
		}

		// The video client and server ports are filled only when present and are not needed for
		// success.
		string pl = ConfigParser.ExtractValue (b, "client_port", new Char[] { '=' }, new Char[] { '-' });
		if (!string.IsNullOrEmpty(pl))
		{
			ChannelClientRtp = int.Parse(pl);
		}

		pl = ConfigParser.ExtractValue (b, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(pl))
		{
			ChannelClientRtcp = int.Parse(pl);
		}

		pl = ConfigParser.ExtractValue (b, "server_port", new Char[] { '=' }, new Char[] { '-' });
		if (!string.IsNullOrEmpty(pl))
		{
			ChannelServerRtp = int.Parse(pl);
		}

		pl = ConfigParser.ExtractValue (b, "server_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
		if (!string.IsNullOrEmpty(pl))
		{
			ChannelServerRtcp = int.Parse(pl);
		}

        return true;
	}

    /// Разбор REST-ответа установки аудио
	public override bool ParseAudioSetup(string b, bool c)	//RestAudio
	{
		// Only the audio channel range is read here; audio ports are not parsed from this reply.
		InterleavedChannelStart = ConfigParser.ExtractValue (b, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedChannelStart))
        {
			InterleavedChannelStart = ConfigParser.ExtractValue (b, "client_port", new Char[] { '=' }, new Char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedChannelStart))
            {
                return false;
            }
        }
		InterleavedChannelEnd = ConfigParser.ExtractValue (b, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
		if (string.IsNullOrEmpty(InterleavedChannelEnd))
		{
			InterleavedChannelEnd = ConfigParser.ExtractValue (b, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });
			if (string.IsNullOrEmpty(InterleavedChannelEnd))
			{
				return false;
			}
		}

        return true;
	}
}
