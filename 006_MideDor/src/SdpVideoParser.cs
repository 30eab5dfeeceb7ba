/*
 * Parses the SDP of a DESCRIBE response into the parser state. It reads the video section's
 * payload type, track and control values, and optionally decodes the hex "config" parameter into
 * ConfigData. When audio was requested, it reads the audio section into AudioPayloadType, control
 * values and an AudioConfigBlob. StreamType then tells the session classes which RTP channels to
 * open.
 */
using System;
using System.IO;
using Basic.Deprecated;
using MideDor.DevCon.CNB.Basic.RTP.Core;

	public class SdpVideoParser : RtspResponseParser4
	{
		/// <summary>
		/// Bytes decoded from the SDP "config" parameter; stays null unless ParseConfig is on and a
		/// config value was found.
		/// </summary>
		public byte[] ConfigData;

		public override bool ParseSdp(string sdp,bool flag){
			string text = (string)sdp.Clone();
			// CR and LF both become '%', so every SDP line ends in '%', which the extractions
			// below use as their end marker.
			text = text.Replace("\r", "%");
			text = text.Replace("\n", "%");
			
			string dataFormat, dataFormatAudio;
			#region

			string contentBase;
			if (!string.IsNullOrEmpty(contentBase=ConfigParser.ExtractValue(text,"Content-Base",new char[]{':',' '},new char[]{'%'}).Trim()))
			    ContentBase = contentBase;
			// The regex allows optional whitespace around '=', so "m=video" and "m = video" both
			// match; text is then narrowed starting from the matched marker.
			System.Text.RegularExpressions.Regex tess = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
			var matchs=tess.Match(text);
			text = ConfigParser.ExtractValue(text,matchs.Value,new char[]{' '},new char[0]);
		    VideoMediaId =
				ConfigParser.ExtractValue(text,	//Форматы данных
				"0",			
						new char[] { ' ' },
						new char[] { ' ' });
		  dataFormat =
		              ConfigParser.ExtractValue(text,      //id формата данных
		                  "RTP/AVP",			
		                  new char[] { ' '},
		                  new char[] {'%', '?',' '});

		    // A missing payload type ends parsing with false, and a non-numeric one makes
		    // Convert.ToInt32 throw; for "m=video 0 RTP/AVP 96" the value is "96".
		    if (!string.IsNullOrEmpty(dataFormat))
		    {
		        VideoPayloadType =
		        Convert.ToInt32(dataFormat);       
		    }
		    else return false;

		    if (UseTrackControl)
		    {
		       // The lookup starts at "trac" and the 'k' delimiter, so the literal "track" is put
		       // back in front of the extracted part.
		       VideoTrackId = "track" + 
		               ConfigParser.ExtractValue(text,			//a=control:trackID=0 или rtsp://...
		                   "trac",			
		                new char[] { 'k' },
		                new char[] { '%','?'});

		    }
		    VideoControlUrl =
                  ConfigParser.ExtractValue(text,			//a=control:trackID=0 или rtsp://...
                      "control",
                  new char[] { ':' },
                  new char[] { '%'});

		    // Only absolute control URLs are kept; a relative value such as "trackID=0" becomes an
		    // empty string.
		    VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
				if(ParseConfig)
				{
										
						string config =
						ConfigParser.ExtractValue(text,
						"config",
						new char[] { '=' },
						new char[] { ';', '%', '.', ',', ' ', '\t' });
						if (config == string.Empty) return false;
						config = config.ToUpper();
						var temp = new byte[config.Length];
						for (int i = 0; i < config.Length; i++)
						{
							// Each hex digit becomes its 0–15 value; any other character hits the
							// default case and leaves 0 in temp.
							switch (config.Substring(i, 1))
							{
								case "0": temp[i] = 0; break;
								case "1": temp[i] = 1; break;
								case "2": temp[i] = 2; break;
								case "3": temp[i] = 3; break;
								case "4": temp[i] = 4; break;
								case "5": temp[i] = 5; break;
								case "6": temp[i] = 6; break;
								case "7": temp[i] = 7; break;
								case "8": temp[i] = 8; break;
								case "9": temp[i] = 9; break;
								case "A": temp[i] = 10; break;
								case "B": temp[i] = 11; break;
								case "C": temp[i] = 12; break;
								case "D": temp[i] = 13; break;
								case "E": temp[i] = 14; break;
								case "F": temp[i] = 15; break;

								default: break;
							}
						}
						// Digit pairs are packed high nibble first into a zero-padded buffer of at
						// least 29 bytes, and an odd trailing digit is dropped; "000001B0" gives
						// 00 00 01 B0 followed by 25 zero bytes.
						var bu = new byte[Math.Max(29, temp.Length / 2)];
						for (int i = 0; i < Math.Min(temp.Length / 2, bu.Length); i++)
						{
							bu[i] = (byte)(temp[i * 2] * 16 + temp[i * 2 + 1]);
						}
						ConfigData = bu;
					
				}
		#endregion

				// The audio search runs on the text already narrowed by the video step, not on the
				// full SDP.
				if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
				{
					tess = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
					matchs = tess.Match(text);
				    text = ConfigParser.ExtractValue(text,matchs.Value,new char[]{' '},new char[0]);
					dataFormatAudio =
				        ConfigParser.ExtractValue(text,      //id формата данных
				            "RTP/AVP",			
				            new char[] { ' '},
				            new char[] { '%', '?',' '});

					if (!string.IsNullOrEmpty(dataFormatAudio))
					{
						AudioPayloadType=Convert.ToInt32(dataFormatAudio);
						if (UseTrackControl)
						{
							AudioTrackId = "track" + 
				                ConfigParser.ExtractValue(text,			//a=control:trackID=0 или rtsp://...
				                    "trac",			
				                    new char[] { 'k' },
				                    new char[] { '%', '?' });

						}
					    AudioControlUrl =
				              ConfigParser.ExtractValue(text,			//a=control:trackID=0 или rtsp://...
				                  "control",
				              new char[] { ':' },
				              new char[] { '%' });

					    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

					    // Lower-casing comes after the control URL is read, so the URL keeps its
					    // case while the rtpmap and mode lookups match lower-case names.
					    text=text.ToLower();

					    var typeee =
				          ConfigParser.ExtractValue(text,
				              "rtpmap",
				          new char[] { ' ' },
				          new char[] { '/' });

						System.IO.MemoryStream ms = new MemoryStream();
						System.IO.BinaryWriter bw = new BinaryWriter(ms);
						string codec = string.Empty;
						// The first matching test wins; an encoding name that none of the four
						// tests match is recorded as G7221.
						if (typeee.Contains("mpeg"))
						{
							codec = EncodingFormats.AAC.ToString();
							//Если рассматривать реализацию с mpeg4, то читаем и упаковываем в массив параметры "mode"
							string mode =
				                ConfigParser.ExtractValue(text,
				                    "mode",
				                new char[] { ';' },
				                new char[] { '%' });
							// Blob layout: the codec name's length as a 4-byte int, the name's
							// UTF-8 bytes, then for AAC the mode text or for G726 the bits text,
							// without its own length prefix.
							bw.Write(codec.Length);
							bw.Write(System.Text.Encoding.UTF8.GetBytes(codec));
							bw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
						}
						else if (typeee.Contains("726"))
						{
							codec = EncodingFormats.G726.ToString();
							var bits =
				                ConfigParser.ExtractValue(text,
				                    "726",
				                new char[] { '-' },
				                new char[] { '/' });
							bw.Write(codec.Length);
							bw.Write(System.Text.Encoding.UTF8.GetBytes(codec));
							bw.Write(System.Text.Encoding.UTF8.GetBytes(bits));
						}
						else if (typeee.Contains("amr"))
						{
							codec = EncodingFormats.GSMAMR.ToString();
							bw.Write(codec.Length);
							bw.Write(System.Text.Encoding.UTF8.GetBytes(codec));
						}
						else if (typeee.Contains("l16"))
						{
							codec = "l16";
							bw.Write(codec.Length);
							bw.Write(System.Text.Encoding.UTF8.GetBytes(codec));
						}
						else
						{
							codec = EncodingFormats.G7221.ToString();
							bw.Write(codec.Length);
							bw.Write(System.Text.Encoding.UTF8.GetBytes(codec));
						}
						AudioConfigBlob = new byte[ms.Length];
						ms.Seek(0, SeekOrigin.Begin);
						ms.Read(AudioConfigBlob, 0, (int)ms.Length);
						bw.Close();
						ms.Close();
						// StreamType becomes VideoAndAudio even when only AudioOnly was requested.
						StreamType = RtspStreamType.VideoAndAudio;
					}
					else
					{
						// Without an audio payload type, the session falls back to video only and
						// logs a warning instead of failing.
						StreamType = RtspStreamType.VideoOnly;
		                  // Записываем в журнал
		                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера." +
		                              " Возможно, устройство не поддерживает звук.");
					}
				}
				else
					StreamType = RtspStreamType.VideoOnly;
				return true;
		}

    
    }
