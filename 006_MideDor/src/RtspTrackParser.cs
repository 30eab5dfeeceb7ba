/*
 * Parses RTSP response text into the stream settings held by this RtspParserBase subclass.
 * ParseSdpMedia handles the requested video, audio and metadata sections in that order. All three
 * share one working copy of the SDP text, and each step narrows it further. The method fills in
 * payload types, track ids, control URLs, H264 parameter sets and a packed audio codec descriptor,
 * then sets StreamFlags and derives DetectedStreamType from those flags. The three SETUP-response
 * methods read channel or port pairs from interleaved= and fall back to client_port=. Each returns
 * false when a required value is missing; only ParseSdpMedia reads its ignore flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Basic;
using Basic.Deprecated;
using Microsoft.Win32.SafeHandles;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspTrackParser : RtspParserBase
{
    /// <summary>
    /// SPS and PPS from sprop-parameter-sets, each decoded from Base64 and prefixed with the H264
    /// frame start bytes. When no set is found, each array holds only the prefix.
    /// </summary>
    public byte[] VideoSpsBytes;
    public byte[] VideoPpsBytes;

public override bool ParseSdpMedia(string rtp, bool ignore)
	{
		// CR and LF both become '%', so the SDP is one line and later lookups can use '%' as the
		// line end.
		string text = (string)rtp.Clone();
		text = text.Replace("\r", "%");
		text = text.Replace("\n", "%");
		string text2 = ConfigParser.ExtractValue(text, "Content-Base", new char[]
		{
			':',
			' '
		}, new char[]
		{
			'%'
		}).Trim();
		// An empty Content-Base leaves the earlier ContentBase in place.
		if (!string.IsNullOrEmpty(text2))
		{
			this.ContentBase = text2;
		}
		Regex regex = null;
		Match match = null;
		byte[] frameStartBytes;
		if (this.RequestedStreamType == NetworkStreamType.VideoOnly || this.RequestedStreamType == NetworkStreamType.VideoAndAudio || this.RequestedStreamType == NetworkStreamType.VideoAndMetadata || this.RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			// The pattern allows optional whitespace around '=', so both "m=video" and "m = video"
			// match. Later video lookups run on the text narrowed by the matched marker.
			regex = new Regex("m\\s?=\\s?video");
			match = regex.Match(text);
			text = ConfigParser.ExtractValue(text, match.Value, new char[]
			{
				' '
			}, new char[0]);
			this.PayloadTypeText = ConfigParser.ExtractValue(rtp, "0", new char[]
			{
				' '
			}, new char[]
			{
				' '
			});
			// Without ignore, the payload type comes from the media line after RTP/AVP, and a
			// missing value fails the whole parse. With ignore, it is read from rtpmap between ':'
			// and a space or 'H'; for "rtpmap:96 H264/90000" that gives "96". int.Parse throws if
			// that value is empty or non-numeric.
			if (!ignore)
			{
				string videoPayload = ConfigParser.ExtractValue(text, "RTP/AVP", new char[]
				{
					' '
				}, new char[]
				{
					'%',
					'?',
					' '
				});
				if (!string.IsNullOrEmpty(videoPayload))
				{
					this.VideoPayloadType = int.Parse(videoPayload);
				}
				else
				{
					return false;
				}
			}
			else
			{
				this.VideoPayloadType = int.Parse(ConfigParser.ExtractValue(text, "rtpmap", new char[]
				{
					':'
				}, new char[]
				{
					' ',
					'H'
				}));
			}
			if (this.IncludeTrackId)
			{
				// The key "trac" with start delimiter 'k' yields what follows "track", and the
				// prefix is put back; "trackID=1" becomes "trackID=1" again.
				this.VideoTrackId = "track" + ConfigParser.ExtractValue(text, "trac", new char[]
				{
					'k'
				}, new char[]
				{
					'%',
					'?'
				});
				// Nothing followed "track", so the videoID= form is tried instead.
				if (this.VideoTrackId == "track")
				{
					this.VideoTrackId = "videoID=" + ConfigParser.ExtractValue(text, "videoID", new char[]
					{
						'='
					}, new char[]
					{
						'%',
						'?'
					});
				}
			}
			this.VideoControlUrl = ConfigParser.ExtractValue(text, "control", new char[]
			{
				':'
			}, new char[]
			{
				'%'
			});
			// Only values containing "rtsp" are kept as control URLs; any other value becomes
			// empty.
			this.VideoControlUrl = ((!this.VideoControlUrl.Contains("rtsp")) ? "" : this.VideoControlUrl);
			string s = "";
			string text3 = "";
			string text4 = "";
			s = ConfigParser.ExtractValue(text, "sprop-parameter-sets", new char[]
			{
				'='
			}, new char[]
			{
				'%',
				'?',
				' ',
				';'
			});
			if (this.HasConfig)
			{
				// Takes the part before the first comma as SPS and the part after it as PPS. With
				// no comma, PPS stays empty, and if HasConfig is false both stay empty.
				string[] array = s.Split(new char[]
				{
					','
				});
				if (array.Length < 2)
				{
					text3 = array[0];
				}
				else
				{
					text3 = array[0];
					text4 = array[1];
				}
			}
			frameStartBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);
			// Convert.FromBase64String("") returns an empty array, so an absent set leaves just
			// the start bytes.
			this.VideoSpsBytes = frameStartBytes.Concat(Convert.FromBase64String(text3)).ToArray<byte>();
			this.VideoPpsBytes = frameStartBytes.Concat(Convert.FromBase64String(text4)).ToArray<byte>();
			StreamFlags.SetVideoInformation();
			StreamFlags.HasVideo = true;
		}
		if (this.RequestedStreamType == NetworkStreamType.AudioOnly || this.RequestedStreamType == NetworkStreamType.VideoAndAudio || this.RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			// Runs on the text as left by the video branch, not on the full SDP.
			regex = new Regex("m\\s?=\\s?audio");
			match = regex.Match(text);
			// With no audio media line, HasAudio is cleared and only a warning is logged. The
			// parse still succeeds.
			if (!string.IsNullOrEmpty(match.Value))
			{
				text = ConfigParser.ExtractValue(text, match.Value, new char[]
				{
					' '
				}, new char[0]);
				string text5 = ConfigParser.ExtractValue(text, "RTP/AVP", new char[]
				{
					' '
				}, new char[]
				{
					'%',
					'?',
					' '
				});
				if (!string.IsNullOrEmpty(text5))
				{
					this.AudioPayloadType = int.Parse(text5);
					if (this.IncludeTrackId)
					{
						this.AudioTrackId = "track" + ConfigParser.ExtractValue(text, "trac", new char[]
						{
							'k'
						}, new char[]
						{
							'%',
							'?'
						});
						// Same fallback as for video, using the audioID= form.
						if (this.AudioTrackId == "track")
						{
							this.AudioTrackId = "audioID=" + ConfigParser.ExtractValue(text, "audioID", new char[]
							{
								'='
							}, new char[]
							{
								'%',
								'?'
							});
						}
					}
					this.AudioControlUrl = ConfigParser.ExtractValue(text, "control", new char[]
					{
						':'
					}, new char[]
					{
						'%'
					});
					this.AudioControlUrl = ((!this.AudioControlUrl.Contains("rtsp")) ? "" : this.AudioControlUrl);
					// Codec detection uses a lowercased copy so it ignores case. The rtpmap value
					// runs from the space to '/'; for "rtpmap:97 MPEG4-GENERIC/16000" it is
					// "mpeg4-generic", which selects AAC.
					string text6 = text.ToLower();
					string text7 = ConfigParser.ExtractValue(text6, "rtpmap", new char[]
					{
						' '
					}, new char[]
					{
						'/'
					});
					// AudioConfigBytes is laid out as a 4-byte little-endian length from
					// BinaryWriter.Write(int), then the UTF-8 format name, then an optional
					// codec-specific tail with no length of its own. The name is ASCII, so its
					// character count equals its byte count.
					MemoryStream memoryStream = new MemoryStream();
					BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
					string empty = string.Empty;
					if (text7.Contains("mpeg"))
					{
						empty = EncodingFormats.AAC.ToString();
						// For AAC, the tail is the mode text up to the end of the line.
						string s2 = ConfigParser.ExtractValue(text6, "mode", new char[]
						{
							';'
						}, new char[]
						{
							'%'
						});
						binaryWriter.Write(empty.Length);
						binaryWriter.Write(Encoding.UTF8.GetBytes(empty));
						binaryWriter.Write(Encoding.UTF8.GetBytes(s2));
					}
					else
					{
		if(text7.Contains("726"))
		{
			empty = EncodingFormats.G726.ToString();
			// For G726, the tail is the bit rate between '-' and '/'; "g726-32/8000" gives "32".
			string s3 = ConfigParser.ExtractValue(text6, "726", new char[]
			{
				'-'
			}, new char[]
			{
				'/'
			});
			binaryWriter.Write(empty.Length);
			binaryWriter.Write(Encoding.UTF8.GetBytes(empty));
			binaryWriter.Write(Encoding.UTF8.GetBytes(s3));
		}
		else
		{
			if (text7.Contains("amr"))
			{
				empty = EncodingFormats.AMR.ToString();
				binaryWriter.Write(empty.Length);
				binaryWriter.Write(Encoding.UTF8.GetBytes(empty));
			}
			else
			{
				if (text7.Contains("pcma"))
				{
					empty = EncodingFormats.G711A.ToString();
					binaryWriter.Write(empty.Length);
					binaryWriter.Write(Encoding.UTF8.GetBytes(empty));
				}
				else
				{
					if (text7.Contains("pcmu"))
					{
						empty = EncodingFormats.G711U.ToString();
						binaryWriter.Write(empty.Length);
						binaryWriter.Write(Encoding.UTF8.GetBytes(empty));
					}
					else
					{
						// An unknown codec is logged and recorded as None, with no tail, so audio
						// is still flagged as present.
						Logger.Error("LtvGorizont не поддерживает тип кодека " + text7);
						empty = EncodingFormats.None.ToString();
						binaryWriter.Write(empty.Length);
						binaryWriter.Write(Encoding.UTF8.GetBytes(empty));
					}
				}
			}
		}
					}
					// The writer's output is copied out by rewinding the stream and reading back
					// exactly its length.
					this.AudioConfigBytes = new byte[(int)memoryStream.Length];
					memoryStream.Seek(0L, SeekOrigin.Begin);
					memoryStream.Read(this.AudioConfigBytes, 0, (int)memoryStream.Length);
					binaryWriter.Close();
					memoryStream.Close();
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
		if (this.RequestedStreamType == NetworkStreamType.MetadataOnly || this.RequestedStreamType == NetworkStreamType.VideoAndMetadata || this.RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			// The metadata section is reached by narrowing twice, past the audio media marker and
			// then past the next "m=" marker. Its payload type and control are read from what
			// remains.
			regex = new Regex("m\\s?=\\s?audio");
			match = regex.Match(text);
			text = ConfigParser.ExtractValue(text, match.Value, new char[]
			{
				' '
			}, new char[0]);
			text = ConfigParser.ExtractValue(text, "m=", new char[]
			{
				' '
			}, new char[0]);
			string text8 = ConfigParser.ExtractValue(text, "RTP/AVP", new char[]
			{
				' '
			}, new char[]
			{
				'%',
				'?',
				' '
			});
			if (!string.IsNullOrEmpty(text8))
			{
				this.MetadataPayloadType = int.Parse(text8);
				if (this.IncludeTrackId)
				{
					// Unlike video and audio, there is no fallback form when "track" is not found.
					this.MetadataTrackId = "track" + ConfigParser.ExtractValue(text, "trac", new char[]
					{
						'k'
					}, new char[]
					{
						'%',
						'?'
					});
				}
				this.MetadataControlUrl = ConfigParser.ExtractValue(text, "control", new char[]
				{
					':'
				}, new char[]
				{
					'%'
				});
				this.MetadataControlUrl = ((!this.MetadataControlUrl.Contains("rtsp")) ? "" : this.MetadataControlUrl);
				StreamFlags.HasMetadata = true;
			}
			else
			{
				StreamFlags.HasMetadata = false;
				Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
			}
		}
		// For VideoOnly the audio and metadata branches did not run, so both flags are cleared
		// here, keeping the result below VideoOnly.
		if (this.RequestedStreamType == NetworkStreamType.VideoOnly)
		{
			StreamFlags.HasAudio = false;
			StreamFlags.HasMetadata = false;
		}
		// Maps the three flags to a stream type. Audio with metadata but no video, and no flags at
		// all, match no case and leave DetectedStreamType unchanged.
		if (StreamFlags.HasVideo && StreamFlags.HasAudio && StreamFlags.HasMetadata)
		{
			this.DetectedStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
		}
		else
		{
			if (StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata)
			{
				this.DetectedStreamType = NetworkStreamType.VideoAndAudio;
			}
			else
			{
				if (StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)
				{
					this.DetectedStreamType = NetworkStreamType.VideoAndMetadata;
				}
				else
				{
					if (StreamFlags.HasVideo && !StreamFlags.HasAudio && !StreamFlags.HasMetadata)
					{
						this.DetectedStreamType = NetworkStreamType.VideoOnly;
					}
					else
					{
						if (!StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)
						{
							this.DetectedStreamType = NetworkStreamType.MetadataOnly;
						}
						else
						{
							if (!StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata)
							{
								this.DetectedStreamType = NetworkStreamType.AudioOnly;
							}
						}
					}
				}
			}
		}
		// Missing audio or metadata only clears flags; the only failure is a missing video payload
		// when ignore is false.
		return true;
	}

	public override bool ParseSetupResponse(string response, bool ignore)
	{
		// The timeout runs from '=' to ';' or a line end, and defaults to 15 when absent.
		// "Session: 1234;timeout=60" gives 60 and SessionId "1234". int.Parse throws on a
		// non-numeric value.
		string text = ConfigParser.ExtractValue(response, "timeout", new char[]
		{
			'='
		}, new char[]
		{
			';',
			'\n',
			'\r'
		});
		if (string.IsNullOrEmpty(text))
		{
			this.SessionTimeout = 15;
		}
		else
		{
			this.SessionTimeout = int.Parse(text);
		}
		this.SessionId = ConfigParser.ExtractValue(response, "Session", new char[]
		{
			':'
		}, new char[]
		{
			';',
			'\n',
			'\r'
		});
		// A SETUP response without a session id is treated as a failure.
		if (string.IsNullOrEmpty(this.SessionId))
		{
			return false;
		}
		// The start is the part before '-', for example "interleaved=0-1" gives "0". If
		// interleaved is absent, the client_port pair is used instead.
		this.SessionInterleavedStart = ConfigParser.ExtractValue(response, "interleaved", new char[]
		{
			'='
		}, new char[]
		{
			'-'
		});
		if (this.SessionInterleavedStart == string.Empty)
		{
			this.SessionInterleavedStart = ConfigParser.ExtractValue(response, "client_port", new char[]
			{
				'='
			}, new char[]
			{
				'-'
			});
			if (this.SessionInterleavedStart == string.Empty)
			{
				return false;
			}
		}
		// The end is read from '-' up to ';' or a line end, so "interleaved=0-1" gives "1", with
		// the same client_port fallback.
		this.SessionInterleavedEnd = ConfigParser.ExtractValue(response, "interleaved", new char[]
		{
			'-'
		}, new char[]
		{
			';',
			'\n',
			'\r'
		});
		if (this.SessionInterleavedEnd == string.Empty)
		{
			this.SessionInterleavedEnd = ConfigParser.ExtractValue(response, "client_port", new char[]
			{
				'-'
			}, new char[]
			{
				';',
				'\n',
				'\r'
			});
			if (this.SessionInterleavedEnd == string.Empty)
			{
				return false;
			}
		}
		return true;
	}

	public override bool ParseChannelIdentifiers(string response, bool ignore)
	{
		// Same start and end extraction as the SETUP parse, stored as RtpChannelRange.
		// IsNullOrEmpty here also treats a null result as missing.
		this.RtpChannelRange = ConfigParser.ExtractValue(response, "interleaved", new char[]
		{
			'='
		}, new char[]
		{
			'-'
		});
		if (string.IsNullOrEmpty(this.RtpChannelRange))
		{
			this.RtpChannelRange = ConfigParser.ExtractValue(response, "client_port", new char[]
			{
				'='
			}, new char[]
			{
				'-'
			});
			if (string.IsNullOrEmpty(this.RtpChannelRange))
			{
				return false;
			}
		}
		// The end value must also be found, or the method returns false even though the start was
		// stored.
		this.RtpChannelRangeEnd = ConfigParser.ExtractValue(response, "interleaved", new char[]
		{
			'-'
		}, new char[]
		{
			';',
			'\n',
			'\r'
		});
		if (string.IsNullOrEmpty(this.RtpChannelRangeEnd))
		{
			this.RtpChannelRangeEnd = ConfigParser.ExtractValue(response, "client_port", new char[]
			{
				'-'
			}, new char[]
			{
				';',
				'\n',
				'\r'
			});
			if (string.IsNullOrEmpty(this.RtpChannelRangeEnd))
			{
				return false;
			}
		}
		return true;
	}

	public override bool ParseInterleavedChannels(string response, bool ignore)
	{
		// Same interleaved and client_port extraction, stored as InterleavedChannelStart and
		// InterleavedChannelEnd.
		this.InterleavedChannelStart = ConfigParser.ExtractValue(response, "interleaved", new char[]
		{
			'='
		}, new char[]
		{
			'-'
		});
		if (string.IsNullOrEmpty(this.InterleavedChannelStart))
		{
			this.InterleavedChannelStart = ConfigParser.ExtractValue(response, "client_port", new char[]
			{
				'='
			}, new char[]
			{
				'-'
			});
			if (string.IsNullOrEmpty(this.InterleavedChannelStart))
			{
				return false;
			}
		}
		// A response with a start but no '-' separated end fails here, leaving the start value
		// already set.
		this.InterleavedChannelEnd = ConfigParser.ExtractValue(response, "interleaved", new char[]
		{
			'-'
		}, new char[]
		{
			';',
			'\n',
			'\r'
		});
		if (string.IsNullOrEmpty(this.InterleavedChannelEnd))
		{
			this.InterleavedChannelEnd = ConfigParser.ExtractValue(response, "client_port", new char[]
			{
				'-'
			}, new char[]
			{
				';',
				'\n',
				'\r'
			});
			if (string.IsNullOrEmpty(this.InterleavedChannelEnd))
			{
				return false;
			}
		}
		return true;
	}
}
