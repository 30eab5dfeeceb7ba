/*
 * Turns RTSP reply text into track settings. ParseMediaDescription reads the video payload type,
 * the track id and a hex config string decoded into ConfigBytes. When audio was requested, it also
 * reads the audio payload type and track id and writes a codec blob into AudioConfigBytes.
 * ParseSessionTransport and ParseSetupResponse read transport channels, with a client_port
 * fallback, and both port pairs, and only the former requires a Session value. Each value is
 * pulled with StringParser.GetFieldValue by a key plus start and end character sets, and a false
 * return can leave earlier fields already changed.
 */
using System;
using System.IO;
using System.Text;

public class RtspTrackParser3 : RtspTrackBase
{
	public byte[] ConfigBytes;
	public RtspTrackParser3 ()
	{
	}
	/// <summary>
	/// Set RequestedStreamType before calling, since it alone decides whether the audio part is
	/// parsed.
	/// </summary>
	public override bool ParseMediaDescription (string response, bool flag)
	{
		//:sdp
		response = response.Replace ("\r", @"%");
		// CR and LF both become '%', which the end-character sets below treat as a line break, so
		// a value stops at the end of its line.
		response = response.Replace ("\n", @"%");
		//:local video
		response = StringParser.GetFieldValue (response, "video", new char[]
		{
			' '
		}, new char[0]);
		//:local VideoPayloadType
		string payloadType = StringParser.GetFieldValue (response, "RTP/AVP", new char[]
		{
			' '
		}, new char[]
		{
			'%',
			'?',
			' '
		});
		// An empty payload type gives false, but a non-numeric one makes int.Parse throw.
		if (!string.IsNullOrEmpty (((payloadType))))
        {
            VideoPayloadType = int.Parse(payloadType);
		}
		else
		{
			return false;
		}
		// The stored id always starts with "track", whatever follows the key.
		VideoTrackId = "track" + StringParser.GetFieldValue (response, "trac", new char[]
		{
			'k'
		}, new char[]
		{
			'%',
			'?'
		});

		//:local config
		string config = StringParser.GetFieldValue (response, "config", new char[]
		{
			'='
		}, new char[]
		{
			';',
			'%',
			'.',
			',',
			' ',
			'\t'
		});
		// A missing config returns false after the video payload type and track id are already
		// stored.
		if (config == string.Empty)
        {
            return false;
        }

		// Upper-casing lets lowercase a-f reach the A-F cases, and any other character matches no
		// case and leaves its nibble at 0.
		config=config.ToUpper();
		byte[]numbers=new byte[config.Length];
		for(int i=0;i< config.Length;i++)
		{
			switch(config.Substring(i,1))
			{
				case "0":
					{
						numbers[i]=0;
						break;
					}
				case "1":
					{
						numbers[i]=1;
						break;
					}
				case "2":
					{
						numbers[i]=2;
						break;
					}
				case "3":
					{
						numbers[i]=3;
						break;
					}
				case "4":
					{
						numbers[i]=4;
						break;
					}
				case "5":
					{
						numbers[i]=5;
						break;
					}
				case "6":
					{
						numbers[i]=6;
						break;
					}
				case "7":
					{
						numbers[i]=7;
						break;
					}
				case "8":
					{
						numbers[i]=8;
						break;
					}
				case "9":
					{
						numbers[i]=9;
						break;
					}
				case "A":
					{
						numbers[i]=10;
						break;
					}
				case "B":
					{
						numbers[i]=11;
						break;
					}
				case "C":
					{
						numbers[i]=12;
						break;
					}
				case "D":
					{
						numbers[i]=13;
						break;
					}
				case "E":
					{
						numbers[i]=14;
						break;
					}
				case "F":
					{
						numbers[i]=15;
						break;
					}
			}
		}
		// Two characters make one byte, high nibble first, and the array is never shorter than 29
		// bytes. For "1a0" the nibbles are 1, 10 and 0: result[0] is 1*16+10 = 26, the unpaired 0
		// is dropped, and bytes 1 to 28 stay 0.
		byte[]result=new byte[Math.Max(29,numbers.Length/2)];
		
		// numbers.Length/2 never exceeds result.Length, so the loop covers exactly the full
		// character pairs.
		for(int i=0;i<Math.Min(numbers.Length/2,result.Length);i++)
		{
			result[i]=(byte)((numbers[i*2]*16)+numbers[i*2+1]);
		}
	
		ConfigBytes = result;

		if (
			(this.RequestedStreamType == MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.AudioOnly || this.RequestedStreamType == MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
		)
		{
			// This search runs on the text already narrowed by the video key, not on the full
			// reply.
			response = StringParser.GetFieldValue (response, "audio", new char[]
			{
				' '
			}, new char[0]);
			string audioPayload = StringParser.GetFieldValue (response, "RTP/AVP", new char[]
			{
				' '
			}, new char[]
			{
				'%',
				'?',
				' '
			});
			if (!string.IsNullOrEmpty (audioPayload))
			{
				this.AudioPayloadType = int.Parse (audioPayload);
			}
			else
			{
				// This returns false with ConfigBytes and the video fields already set.
				return false;
			}
			this.AudioTrackId = "track" + StringParser.GetFieldValue (response, "trac", new char[]
			{
				'k'
			}, new char[]
			{
				'%',
				'?'
			});
			// Case-sensitive substring tests on this text pick the codec in order, and text
			// matching none of them is treated as G711.
			string rtpmap = StringParser.GetFieldValue (response, "rtpmap", new char[]
			{
				' '
			}, new char[]
			{
				'/'
			});

			MemoryStream memoryStream = new MemoryStream ();
			BinaryWriter binaryWriter = new BinaryWriter (memoryStream);
			System.String ort;

            if (rtpmap.Contains("mpeg"))
            {
                ort = (Basic.Deprecated.EncodingFormats.MPEG4_AAC).ToString();
                string mode = StringParser.GetFieldValue(response, "mode", new char[]
				{
                    ';'
				}, new char[]
				{
					'%'
				});
				// The blob is the name length as a 4-byte int, then the name in ASCII, then the
				// mode text with no length prefix.
				binaryWriter.Write (ort.Length);
				binaryWriter.Write (Encoding.ASCII.GetBytes (ort));
				binaryWriter.Write (Encoding.ASCII.GetBytes (mode));
			}
            else if (rtpmap.Contains("726"))
            {
                ort = (Basic.Deprecated.EncodingFormats.G726).ToString();
                string bitrate = StringParser.GetFieldValue(response, "726", new char[]
				{
					'-'
				}, new char[]
				{
					'/'
				});
				binaryWriter.Write (ort.Length);
				binaryWriter.Write (Encoding.ASCII.GetBytes (ort));
				// The bitrate text follows the name with no length prefix, as with the mode above.
				binaryWriter.Write (Encoding.ASCII.GetBytes (bitrate));
			}
            else if (rtpmap.Contains("AMR"))
            {
                ort = (Basic.Deprecated.EncodingFormats.AMR).ToString();
				binaryWriter.Write (ort.Length);
				binaryWriter.Write (Encoding.ASCII.GetBytes (ort));
			}
			else
			{
                ort = (Basic.Deprecated.EncodingFormats.G711).ToString();
				binaryWriter.Write (ort.Length);
				binaryWriter.Write (Encoding.ASCII.GetBytes (ort));
			}

			this.AudioConfigBytes=new byte[memoryStream.Length];
			memoryStream.Seek(0,SeekOrigin.Begin);
			memoryStream.Read(this.AudioConfigBytes,0,(int)memoryStream.Length);
			binaryWriter.Close ();
			memoryStream.Close ();

			// VideoAndAudio is stored even when only AudioOnly was requested.
			NegotiatedStreamType = MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
		}

		//:rtsp_stream_type=VideoOnly
		else
		{
			NegotiatedStreamType = MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly;
		}
		return true;
	}

	public override bool ParseSessionTransport (string response, bool flag)
	{
        // Session is required, and ';' in the end set keeps anything after the id out of
        // SessionId.
        SessionId = StringParser.GetFieldValue(response, "Session", new char[]
		{
            ':'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (string.IsNullOrEmpty (this.SessionId))
		{
			return false;
		}
		//:tcp or udp
        this.InterleavedRtpChannel = StringParser.GetFieldValue(response, "interleaved", new char[]
		{
            '='
		}, new char[]
		{
            '-'
		});
		// With no interleaved value, both channel fields fall back to the client_port numbers, so
		// they hold either channel or port numbers as text.
		if (string.IsNullOrEmpty (this.InterleavedRtpChannel))
		{
			this.InterleavedRtpChannel = StringParser.GetFieldValue (response, "client_port", new char[]
			{
                '='
			}, new char[]
			{
                '-'
			});
			if (string.IsNullOrEmpty (this.InterleavedRtpChannel))
			{
				return false;
			}
		}
		this.InterleavedRtcpChannel = StringParser.GetFieldValue (response, "interleaved", new char[]
		{
            '-'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (string.IsNullOrEmpty (this.InterleavedRtcpChannel))
		{
			this.InterleavedRtcpChannel = StringParser.GetFieldValue (response, "client_port", new char[]
			{
                '-'
			}, new char[]
			{
                ';',
                '\n',
                '\r'
			});
			if (string.IsNullOrEmpty (this.InterleavedRtcpChannel))
			{
				return false;
			}
		}

		string port;
        port = StringParser.GetFieldValue(response, "client_port", new char[]
		{
            '='
		}, new char[]
		{
            '-'
		});
		// Each port is parsed only when found, so an absent one keeps its earlier value (0 on a
		// new object), and no port is needed for a true result.
		if (!string.IsNullOrEmpty (port))
        {
            this.ClientRtpPort = int.Parse(port);
		}
        port = StringParser.GetFieldValue(response, "client_port", new char[]
		{
            '-'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (!string.IsNullOrEmpty (port))
        {
            this.ClientRtcpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue (response, "server_port", new char[]
		{
            '='
		}, new char[]
		{
            '-'
		});
		if (!string.IsNullOrEmpty (port))
        {
            this.ServerRtpPort = int.Parse(port);
		}
		port = StringParser.GetFieldValue (response, "server_port", new char[]
		{
            '-'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (!string.IsNullOrEmpty (port))
        {
            this.ServerRtcpPort = int.Parse(port);
		}
		return true;
	}

	/// <summary>
	/// This does the same extraction as ParseSessionTransport into the Setup-prefixed fields, but
	/// reads and requires no Session value.
	/// </summary>
	public override bool ParseSetupResponse (string response, bool flag)
	{
		this.SetupInterleavedRtpChannel = StringParser.GetFieldValue (response, "interleaved", new char[]
		{
            '='
		}, new char[]
		{
            '-'
		});
		if (string.IsNullOrEmpty (this.SetupInterleavedRtpChannel))
		{
			this.SetupInterleavedRtpChannel = StringParser.GetFieldValue (response, "client_port", new char[]
			{
                '='
			}, new char[]
			{
                '-'
			});
			if (string.IsNullOrEmpty (this.SetupInterleavedRtpChannel))
			{
				return false;
			}
		}
		this.SetupInterleavedRtcpChannel = StringParser.GetFieldValue (response, "interleaved", new char[]
		{
            '-'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (string.IsNullOrEmpty (this.SetupInterleavedRtcpChannel))
		{
			this.SetupInterleavedRtcpChannel = StringParser.GetFieldValue (response, "client_port", new char[]
			{
                '-'
			}, new char[]
			{
                ';',
                '\n',
                '\r'
			});
			if (string.IsNullOrEmpty (this.SetupInterleavedRtcpChannel))
			{
				return false;
			}
		}
		string port = StringParser.GetFieldValue (response, "client_port", new char[]
		{
            '='
		}, new char[]
		{
            '-'
		});
		// As above, a missing port leaves its Setup field unchanged and does not cause a false
		// return.
		if (!string.IsNullOrEmpty (port))
        {
            this.SetupClientRtpPort = int.Parse(port);
		}
        port = StringParser.GetFieldValue(response, "client_port", new char[]
		{
            '-'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (!string.IsNullOrEmpty (port))
        {
            this.SetupClientRtcpPort = int.Parse(port);
		}
        port = StringParser.GetFieldValue(response, "server_port", new char[]
		{
            '='
		}, new char[]
		{
            '-'
		});
		if (!string.IsNullOrEmpty (port))
        {
            this.SetupServerRtpPort = int.Parse(port);
		}
        port = StringParser.GetFieldValue(response, "server_port", new char[]
		{
            '-'
		}, new char[]
		{
            ';',
            '\n',
            '\r'
		});
		if (!string.IsNullOrEmpty (port))
        {
            this.SetupServerRtcpPort = int.Parse(port);
		}
		return true;
	}
}
