/*
 * Parses RTSP replies from a camera. TryLogin reads an SDP description reply and fills inherited
 * members: payload types, track and control strings, H.264 parameter bytes, an audio codec header
 * and the enabled-stream flags. The other three overrides each read a SETUP reply into a pair of
 * channel or port fields. Every lookup goes through StringAdapter.GetFieldValue with a key, start
 * characters and stop characters. TryLogin narrows one working string block by block, so the
 * video, audio and metadata steps must run in that order.
 */
using System;
using System.IO;
using System.Linq;

using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

public class RtspResponseParser8 : CameraStreamBase5 {

	/// <summary>
	/// Holds the H.264 start code followed by the decoded first entry of sprop-parameter-sets.
	/// </summary>
	public byte[] VideoConfigBytes;
	/// <summary>
	/// Holds the same start code followed by the decoded second entry of sprop-parameter-sets.
	/// </summary>
	public byte[] AudioConfigBytes;

	public RtspResponseParser8() {
	}

	// Performs additional video content analysys and gets info for encoding settings which is not defined in SDP description
	public override bool TryLogin( string response, bool onvifSimpleProfile ) {
		// Both line-break characters become '%', so later lookups can use '%' as an end-of-line
		// stop; a CRLF pair turns into "%%".
		string responseLower = ( string ) response.Clone();
		responseLower = responseLower.Replace( "\r", "%" );
		responseLower = responseLower.Replace( "\n", "%" );
		string rtpAvpType, rtpMapType, codecName;

		// Get base URI
		string baseUri = StringAdapter.GetFieldValue( responseLower, "Content-Base", new char[] { ':', ' '
		}, new char[] { '%' } ).Trim();
		// Location changes only when a Content-Base header is found; otherwise the earlier value
		// stays.
		if ( !string.IsNullOrEmpty( baseUri ) ) {
			this.Location = baseUri;
		}
		System.Text.RegularExpressions.Regex regulEx = null;
		System.Text.RegularExpressions.Match match = null;

		// Obtain type of video codec from RTP

		if ( this.TransportType == NetworkStreamType.VideoOnly ||
			this.TransportType == NetworkStreamType.VideoAndAudio ||
			this.TransportType == NetworkStreamType.VideoAndMetadata ||
			this.TransportType == NetworkStreamType.VideoaAndAudioAndMetadata ) {

			regulEx = new System.Text.RegularExpressions.Regex( @"m\s?=\s?video" );
			match = regulEx.Match( responseLower );
			// The working text is replaced by what follows the matched video media marker, so
			// later lookups in this block search from that section onward.
			responseLower = StringAdapter.GetFieldValue( responseLower, match.Value, new char[] { ' ' }, new char[] { } );
			// This reads the unmodified response, so its stop character is a space rather than
			// '%'.
			this.ServerName = StringAdapter.GetFieldValue( response, "0",
				new char[] { ' ' }, new char[] { ' ' } );

			if ( !onvifSimpleProfile ) {
				// For "m=video 0 RTP/AVP 96%" this yields "96".
				rtpAvpType = StringAdapter.GetFieldValue( responseLower, "RTP/AVP",
					new char[] { ' ' }, new char[] { '%', '?', ' ' } );
				if ( !string.IsNullOrEmpty( rtpAvpType ) ) {
					// int.Parse throws if the extracted text is not numeric.
					this.PayloadTypeVideo = int.Parse( rtpAvpType );
				} else {
					return false;
				}
			} else {
				// In this branch the payload type comes from the rtpmap line; a missing rtpmap
				// returns false as in the other branch.
				rtpAvpType = StringAdapter.GetFieldValue( responseLower, "rtpmap", new char[] { ':' },
					new char[] { ' ', 'H' } );
				if ( string.IsNullOrEmpty( rtpAvpType ) ) {
					return false;
				}
				this.PayloadTypeVideo = int.Parse( rtpAvpType );
			}

			// Извлекаем информацию VideoId
			if ( this.OnvifSimpleProfile ) {
				// This depends on the OnvifSimpleProfile property, not the parameter.
				// "a=control:track1%" gives "track1"; if nothing follows "trac", only "track"
				// remains and the videoID form is tried instead.
				this.Path = "track" + StringAdapter.GetFieldValue( responseLower, "trac", new char[] { 'k' }, new char[] { '%', '?' } );

				if ( this.Path == "track" ) {
					this.Path = "videoID=" + StringAdapter.GetFieldValue( responseLower, "videoID", new char[] { '=' }, new char[] { '%', '?' } );
				}
			}

			// Takes the control attribute value up to the end of its line.
			this.UserAgent = StringAdapter.GetFieldValue( responseLower, "control", new char[] { ':' }, new char[] {
			'%' } );

			// если URI относительный, недостающая часть находится в Content-Base - оставляем поле пустым
			this.UserAgent = this.UserAgent.Contains( "rtsp" ) ? this.UserAgent : "";

			// Извлекаем информацию о SPS и PPS для h264
			string strSpropParameterSets = "", strSPS = "", strPPS = "";

			strSpropParameterSets = StringAdapter.GetFieldValue( responseLower, "sprop-parameter-sets", new char[] { '=' },
				new char[] { '%', '?', ' ', ';' } );

			// The parameter sets are split only when AutoReconnect is set; otherwise strSPS and
			// strPPS stay empty strings. With one comma-separated entry only strSPS is filled.
			if ( this.AutoReconnect ) {
				string[] sets = strSpropParameterSets.Split( new char[] { ',' } );
				if ( sets.Length < 2 ) {
					strSPS = sets[ 0 ];
				} else {
					strSPS = sets[ 0 ];
					strPPS = sets[ 1 ];
				}
			}
			// Both config arrays begin with this H.264 start code, followed by the Base64-decoded
			// set.
			byte[] framestart = FrameStartCodes.GetFrameStartBytes( VideoStreamFormats.H264 );
			this.VideoConfigBytes = ByteArrayJoiner.Concat2( framestart, Base64Converter.ToByteArray( strSPS ) ).ToArray();
			this.AudioConfigBytes = ByteArrayJoiner.Concat2( framestart, Base64Converter.ToByteArray( strPPS ) ).ToArray();

			// Reset runs before VideoEnabled is set. The audio and metadata flags are then written
			// by their own blocks.
			this.Options.Reset();
			this.Options.VideoEnabled = true;
		}

		// Обработка аудио от устройства

		if ( this.TransportType == NetworkStreamType.AudioOnly ||
			this.TransportType == NetworkStreamType.VideoAndAudio ||
			this.TransportType == NetworkStreamType.VideoaAndAudioAndMetadata ) {

			// Если содержится информация о звуковом потоке:

			regulEx = new System.Text.RegularExpressions.Regex( @"m\s?=\s?audio" );
			match = regulEx.Match( responseLower );

			// A missing audio section only disables audio and logs an error; TryLogin still
			// returns true.
			if ( !string.IsNullOrEmpty( match.Value ) ) {

				// The search starts inside text the video block may already have narrowed, so the
				// audio marker must come after the video section.
				responseLower = StringAdapter.GetFieldValue( responseLower, match.Value, new char[] { ' ' }, new char[] { } );

				rtpAvpType = StringAdapter.GetFieldValue( responseLower, "RTP/AVP",
					new char[] { ' ' }, new char[] { '%', '?', ' ' } );

				if ( !string.IsNullOrEmpty( rtpAvpType ) ) {

					this.PayloadTypeAudio = int.Parse( rtpAvpType );

					// Извлекаем информацию AudioId
					if ( this.OnvifSimpleProfile ) {
						this.Query = "track" + StringAdapter.GetFieldValue( responseLower,
							"trac", new char[] { 'k' }, new char[] { '%', '?' } );

						if ( this.Query == "track" ) {
							this.Query = "audioID=" + StringAdapter.GetFieldValue( responseLower,
								"audioID", new char[] { '=' }, new char[] { '%', '?' } );
						}
					}

					this.Referer = StringAdapter.GetFieldValue( responseLower, "control", new char[] { ':' }, new char[] {
				'%' } );

					// если URI относительный, недостающая часть находится в Content-Base - оставляем поле пустым
					this.Referer = this.Referer.Contains( "rtsp" ) ? this.Referer : "";

					// Lowercasing lets the codec substring checks below match regardless of case.
					string codec_info = responseLower.ToLower();
					// For "a=rtpmap:97 mpeg4-generic/16000%" this yields "mpeg4-generic".
					codecName = StringAdapter.GetFieldValue( codec_info, "rtpmap", new char[] { ' ' },
						new char[] { '/' } );
					MemoryStream mem = new MemoryStream();
					BinaryWriter wrt = new BinaryWriter( mem );
					string format_str = string.Empty;
					// The first matching substring wins, so the order of these checks decides the
					// codec.
					if ( codecName.Contains( "mpeg" ) ) {
						format_str = Basic.Deprecated.EncodingFormats.aac_adts.ToString();
						string mode_aac = StringAdapter.GetFieldValue( codec_info, "mode", new char[] { ';' }, new char[] { '%' } );
						// The header layout is a 4-byte little-endian length, the UTF-8 name, then
						// extra parameter bytes with no length prefix. For "amr" that is 03 00 00
						// 00 followed by three name bytes, seven bytes in all.
						wrt.Write( format_str.Length );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( format_str ) );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( mode_aac ) );
					} else if ( codecName.Contains( "726" ) ) {
						format_str = Basic.Deprecated.EncodingFormats.g726.ToString();
						// For "g726-32/8000" the text between '-' and '/' gives "32".
						string bitrate_g726 = StringAdapter.GetFieldValue( codec_info, "726", new char[] { '-' }, new char[] { '/' } );
						wrt.Write( format_str.Length );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( format_str ) );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( bitrate_g726 ) );
					} else if ( codecName.Contains( "amr" ) ) {
						format_str = Basic.Deprecated.EncodingFormats.amr.ToString();
						wrt.Write( format_str.Length );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( format_str ) );
					} else if ( codecName.Contains( "pcma" ) ) {
						format_str = Basic.Deprecated.EncodingFormats.g711a.ToString();
						wrt.Write( format_str.Length );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( format_str ) );
					} else if ( codecName.Contains( "pcmu" ) ) {
						format_str = Basic.Deprecated.EncodingFormats.g711u.ToString();
						wrt.Write( format_str.Length );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( format_str ) );
					} else {
						// An unsupported codec still produces a header with the UNDEFINED name,
						// and audio stays enabled.
						Logger.Log( "Macroscop не поддерживает тип кодека " + codecName );
						format_str = Basic.Deprecated.EncodingFormats.UNDEFINED.ToString();
						wrt.Write( format_str.Length );
						wrt.Write( System.Text.Encoding.UTF8.GetBytes( format_str ) );
					}
					// The stream is copied into KeyFrameHeader before the writer and stream are
					// closed.
					this.KeyFrameHeader = new byte[ mem.Length ];
					mem.Seek( 0, SeekOrigin.Begin );
					mem.Read( this.KeyFrameHeader, 0, ( int ) mem.Length );
					wrt.Close();
					mem.Close();
					this.Options.AudioEnabled = true;
				} else {
					this.Options.AudioEnabled = false;
					Logger.LogError( "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук." );
				}
			} else {
				this.Options.AudioEnabled = false;
				Logger.LogError( "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук." );
			}
		}

		// Обработка метадаты от устройства

		if ( this.TransportType == NetworkStreamType.MetadataOnly ||
			this.TransportType == NetworkStreamType.VideoAndMetadata ||
			this.TransportType == NetworkStreamType.VideoaAndAudioAndMetadata ) {

			// The text is narrowed at the matched marker and then at the next "m=", so the RTP/AVP
			// lookup reads the media line after it.
			regulEx = new System.Text.RegularExpressions.Regex( @"m\s?=\s?audio" );
			match = regulEx.Match( responseLower );

			responseLower = StringAdapter.GetFieldValue( responseLower, match.Value, new char[] { ' ' }, new char[] { } );
			responseLower = StringAdapter.GetFieldValue( responseLower, "m=", new char[] { ' ' }, new char[] { } );
			rtpMapType = StringAdapter.GetFieldValue( responseLower, "RTP/AVP",
				new char[] { ' ' }, new char[] { '%', '?', ' ' } );

			if ( !string.IsNullOrEmpty( rtpMapType ) ) {

				this.PayloadTypeMetadata = int.Parse( rtpMapType );

				// Извлекаем информацию MetadataId
				if ( this.OnvifSimpleProfile ) {
					// Unlike the video and audio blocks, there is no ID= fallback when nothing
					// follows "trac".
					this.Token = "track" + StringAdapter.GetFieldValue( responseLower,
						"trac", new char[] { 'k' }, new char[] { '%', '?' } );
				}

				// The control value is cleared below unless it contains "rtsp".
				this.CustomHeader = StringAdapter.GetFieldValue( responseLower, "control", new char[] { ':' },
					new char[] { '%' } );

				// если URI относительный, недостающая часть находится в Content-Base - оставляем поле пустым
				this.CustomHeader = this.CustomHeader.Contains( "rtsp" ) ? this.CustomHeader : "";

				this.Options.MetadataEnabled = true;
			} else {
				this.Options.MetadataEnabled = false;
				Logger.LogError( "В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные." );
			}
		}

		// Проверка возможных сочетаний аудио/видео/метадата потоков и установка соответствующего типа для устройства

		if ( this.TransportType == NetworkStreamType.VideoOnly ) {
			// Both flags are forced off, so the mapping below always yields VideoOnly in this
			// mode.
			this.Options.AudioEnabled = false;
			this.Options.MetadataEnabled = false;
		}

		// Присваиваем соответствующий тип переменной устройства по найденным потокам

		if ( this.Options.VideoEnabled && this.Options.AudioEnabled && this.Options.MetadataEnabled ) {
			// This maps the enabled flags to a stream type. Audio plus metadata without video, or
			// no flags at all, leaves FallbackTransportType unchanged. For example, VideoAndAudio
			// with no audio line becomes VideoOnly.
			this.FallbackTransportType = NetworkStreamType.VideoaAndAudioAndMetadata;
		} else if ( this.Options.VideoEnabled && this.Options.AudioEnabled && !this.Options.MetadataEnabled ) {
			this.FallbackTransportType = NetworkStreamType.VideoAndAudio;
		} else if ( this.Options.VideoEnabled && !this.Options.AudioEnabled && this.Options.MetadataEnabled ) {
			this.FallbackTransportType = NetworkStreamType.VideoAndMetadata;
		} else if ( this.Options.VideoEnabled && !this.Options.AudioEnabled && !this.Options.MetadataEnabled ) {
			this.FallbackTransportType = NetworkStreamType.VideoOnly;
		} else if ( !this.Options.VideoEnabled && this.Options.AudioEnabled && !this.Options.MetadataEnabled ) {
			this.FallbackTransportType = NetworkStreamType.AudioOnly;
		} else if ( !this.Options.VideoEnabled && !this.Options.AudioEnabled && this.Options.MetadataEnabled ) {
			this.FallbackTransportType = NetworkStreamType.MetadataOnly;
		}// иначе - тип не изменился

		// Only a missing video payload type makes TryLogin return false.
		return true;
	}

	// Разбор ответа SETUP: таймаут, идентификатор сессии и каналы передачи
	public override bool ProbeCapabilities( string response, bool onvifSimpleProfile ) {

		// извлекаем информацию о таймауте, чтобы переподключиться в случае чего
		string strTimeout = StringAdapter.GetFieldValue( response, "timeout", new char[] { '=' }, new char[] { } );
		// With no timeout field the delay defaults to 15. "Session: 1234;timeout=60" gives 60.
		if ( string.IsNullOrEmpty( strTimeout ) ) {
			this.ReconnectDelay = 15;
		} else {
			this.ReconnectDelay = int.Parse( strTimeout );
		}

		// Проверяем наличие идентификатора сессии
		this.ProfileName = StringAdapter.GetFieldValue( response, "Session", new char[] { ':' }, new char[] {
		';', '\n', '\r' } );
		// The session value runs up to ';' or a line break; without it the SETUP reply is
		// rejected.
		if ( string.IsNullOrEmpty( this.ProfileName ) ) {
			return false;
		}

		// Определяем соединение, по которому будет транспортироваться видеопоток
		this.Hostname = StringAdapter.GetFieldValue( response, "interleaved", new char[] { '=' }, new char[] { '-' } );
		// The interleaved channels are preferred, and client_port is the fallback. For
		// "interleaved=0-1" this takes "0" and the next lookup takes "1".
		if ( this.Hostname == string.Empty ) {
			this.Hostname = StringAdapter.GetFieldValue( response, "client_port", new char[] { '=' }, new char[] { '-' } );
			if ( this.Hostname == string.Empty ) {
				return false;
			}
		}

		// The second number of the pair is bounded by '-' and ';' or a line break.
		this.Username = StringAdapter.GetFieldValue( response, "interleaved", new char[] { '-' }, new char[] {
		';', '\n', '\r' } );

		if ( this.Username == string.Empty ) {
			this.Username = StringAdapter.GetFieldValue( response, "client_port", new char[] { '-' }, new char[] {
		';', '\n', '\r' } );
			if ( this.Username == string.Empty ) {
				return false;
			}
		}

		return true;
	}

	#region здесь и далее - проверка наличия необходимых переменных для парсинга SETUP для каждого вида потока данных
	// Парсинг Setup-ответа для аудио
	public override bool OpenControlChannel( string response, bool onvifSimpleProfile ) {

		// Same interleaved-then-client_port lookup as ProbeCapabilities, storing the pair in
		// SessionKey and Password.
		this.SessionKey = StringAdapter.GetFieldValue( response, "interleaved", new char[] { '=' }, new char[] { '-' } );
		if ( string.IsNullOrEmpty( this.SessionKey ) ) {
			this.SessionKey = StringAdapter.GetFieldValue( response, "client_port", new char[] { '=' }, new char[] { '-' } );
			if ( string.IsNullOrEmpty( this.SessionKey ) ) {
				return false;
			}
		}

		this.Password = StringAdapter.GetFieldValue( response, "interleaved", new char[] { '-' }, new char[] {
		';', '\n', '\r' } );
		if ( string.IsNullOrEmpty( this.Password ) ) {
			this.Password = StringAdapter.GetFieldValue( response, "client_port", new char[] { '-' }, new char[] {
		';', '\n', '\r' } );
			if ( string.IsNullOrEmpty( this.Password ) ) {
				return false;
			}
		}

		return true;
	}
	// Парсинг Setup-ответа для метадаты
	public override bool NegotiateTransport( string response, bool onvifSimpleProfile ) {
		// Same lookup again, storing the pair in DeviceModel and DeviceSerial; a missing value in
		// either half returns false.
		this.DeviceModel = StringAdapter.GetFieldValue( response, "interleaved", new char[] { '=' }, new char[] { '-' } );
		if ( string.IsNullOrEmpty( this.DeviceModel ) ) {
			this.DeviceModel = StringAdapter.GetFieldValue( response, "client_port", new char[] { '=' }, new char[] { '-' } );
			if ( string.IsNullOrEmpty( this.DeviceModel ) ) {
				return false;
			}
		}

		this.DeviceSerial = StringAdapter.GetFieldValue( response, "interleaved", new char[] { '-' }, new char[] {
		';', '\n', '\r' } );
		if ( string.IsNullOrEmpty( this.DeviceSerial ) ) {
			this.DeviceSerial = StringAdapter.GetFieldValue( response, "client_port", new char[] { '-' }, new char[] {
		';', '\n', '\r' } );
			if ( string.IsNullOrEmpty( this.DeviceSerial ) ) {
				return false;
			}
		}

		return true;
	}
	#endregion
}
