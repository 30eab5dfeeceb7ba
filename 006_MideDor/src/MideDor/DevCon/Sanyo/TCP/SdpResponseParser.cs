using MideDor.DevCon.Sanyo.Basic.RTP.Core;
using System;
using System.IO;
using System.Text.RegularExpressions;
namespace MideDor.DevCon.Sanyo.TCP
{
    /// <summary>
    /// Parses the text of RTSP replies (DESCRIBE body, SETUP headers) into the fields of
    /// RtspResponseParserBase; each Parse method returns false when a field it depends on is
    /// missing.
    /// </summary>
    public class SdpResponseParser : RtspResponseParserBase
    {
        /// <summary>
        /// Packed bytes of the video "config" hex string, padded with zeros to at least 29 bytes;
        /// set only when IncludeConfig is true.
        /// </summary>
        public byte[] VideoConfigBytes;
        public SdpResponseParser()
        {

        }
        /// <summary>
        /// Reads the SDP body: content base, video track, optional config bytes, then audio and
        /// metadata tracks as RequestedStreamType asks, and finally sets StreamType from what was
        /// found.
        /// </summary>
        public override bool ParseSdpMedia(string b, bool c)
        {
            string text = (string)b.Clone();
            // Line breaks become '%' so that every field lookup below can stop at end of line with
            // a single terminator character.
            text = text.Replace("\r", "%").Replace("\n", "%");
            string text2 = TextParser.GetFieldValue(text, "Content-Base", new char[]
            {
                ':',
                ' '
            }, new char[]
            {
                '%'
            }).Trim();
            // An empty Content-Base keeps whatever ContentBase already held.
            if (!string.IsNullOrEmpty(text2))
            {
                this.ContentBase = text2;
            }
            // Allows an optional space on each side of '=', so "m=video" and "m = video" both
            // match.
            Regex regex = new Regex("m\\s?=\\s?video");
            Match match = regex.Match(text);
            // From here on text holds only what follows the video media line, so later lookups
            // cannot pick up values from the session part above it.
            text = TextParser.GetFieldValue(text, match.Value, new char[]
            {
                ' '
            }, new char[0]);
            // Takes the token after the first "0" followed by a space; with "m=video 0 RTP/AVP 96"
            // that is "RTP/AVP", not a number.
            this.VideoChannel = TextParser.GetFieldValue(text, "0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // The first token after "RTP/AVP", e.g. "96" from "RTP/AVP 96%". int.Parse throws if
            // that token is not numeric.
            string text3 = TextParser.GetFieldValue(text, "RTP/AVP", new char[]
            {
                ' '
            }, new char[]
            {
                '%',
                '?',
                ' '
            });
            if (!string.IsNullOrEmpty(text3))
            {
                this.VideoPayloadType = int.Parse(text3);
            }
            else
            {
                // With no video payload type the whole description is rejected and audio and
                // metadata are not read.
                return false;
            }
            if (this.UseTrackIds)
            {
                // Rebuilds the id from the digits after "track", e.g. "trackID=1" is not split,
                // but "track1%" gives "track1".
                this.VideoTrackId = ("track" + TextParser.GetFieldValue(text, "trac", new char[]
                {
                    'k'
                }, new char[]
                {
                    '%',
                    '?'
                }));
            }
            this.VideoControlUrl = TextParser.GetFieldValue(text, "control", new char[]
            {
                ':'
            }, new char[]
            {
                '%'
            });
            // A relative control value such as "trackID=1" is dropped to "", so only absolute rtsp
            // URLs are kept.
            this.VideoControlUrl = (this.VideoControlUrl.Contains("rtsp") ? this.VideoControlUrl : "");
            if (this.IncludeConfig)
            {
                // Stops at the first separator, so "config=000001B0;" yields "000001B0".
                string text4 = TextParser.GetFieldValue(text, "config", new char[]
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
                if (text4 == string.Empty)
                {
                    return false;
                }
                // Lower-case hex digits are folded to upper case so the switch below accepts them;
                // any other character is left as 0.
                text4 = text4.ToUpper();
                byte[] array = new byte[text4.Length];
                for (int i = 0; i < text4.Length; i++)
                {
                    switch (text4.Substring(i, 1))
                    {
                        case "0":
                            array[i] = 0;
                            break;
                        case "1":
                            array[i] = 1;
                            break;
                        case "2":
                            array[i] = 2;
                            break;
                        case "3":
                            array[i] = 3;
                            break;
                        case "4":
                            array[i] = 4;
                            break;
                        case "5":
                            array[i] = 5;
                            break;
                        case "6":
                            array[i] = 6;
                            break;
                        case "7":
                            array[i] = 7;
                            break;
                        case "8":
                            array[i] = 8;
                            break;
                        case "9":
                            array[i] = 9;
                            break;
                        case "A":
                            array[i] = 10;
                            break;
                        case "B":
                            array[i] = 11;
                            break;
                        case "C":
                            array[i] = 12;
                            break;
                        case "D":
                            array[i] = 13;
                            break;
                        case "E":
                            array[i] = 14;
                            break;
                        case "F":
                            array[i] = 15;
                            break;
                    }
                }
                // Two hex digits per byte, e.g. "01B0" gives 0x01, 0xB0. The array is never
                // shorter than 29 bytes, and a trailing odd digit is ignored.
                byte[] array2 = new byte[Math.Max(29, array.Length / 2)];
                for (int j = 0; j < Math.Min(array.Length / 2, array2.Length); j++)
                {
                    array2[j] = (byte)(array[j * 2] * 16 + array[j * 2 + 1]);
                }
                this.VideoConfigBytes = array2;
            }
            // Readiness flags are cleared on every parse so results from an earlier reply do not
            // carry over.
            this.Availability.Reset();
            if (this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio || this.RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                regex = new Regex("m\\s?=\\s?audio");
                // Searched in the text after the video line, so an audio line is only found if it
                // comes after video.
                match = regex.Match(text);
                if (!string.IsNullOrEmpty(match.Value))
                {
                    // text is narrowed again here, so the metadata search below starts after the
                    // audio line when audio was present.
                    text = TextParser.GetFieldValue(text, match.Value, new char[]
                    {
                        ' '
                    }, new char[0]);
                    string text5 = TextParser.GetFieldValue(text, "RTP/AVP", new char[]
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
                        if (this.UseTrackIds)
                        {
                            this.AudioTrackId = ("track" + TextParser.GetFieldValue(text, "trac", new char[]
                            {
                                'k'
                            }, new char[]
                            {
                                '%',
                                '?'
                            }));
                        }
                        this.AudioControlUrl = TextParser.GetFieldValue(text, "control", new char[]
                        {
                            ':'
                        }, new char[]
                        {
                            '%'
                        });
                        this.AudioControlUrl = (this.AudioControlUrl.Contains("rtsp") ? this.AudioControlUrl : "");
                        // The codec name is matched in lower case; text7 is the encoding name
                        // between "rtpmap" and '/', e.g. "mpeg4-generic".
                        string text6 = text.ToLower();
                        string text7 = TextParser.GetFieldValue(text6, "rtpmap", new char[]
                        {
                            ' '
                        }, new char[]
                        {
                            '/'
                        });
                        // AudioConfigBytes layout: 4-byte little-endian length of the format name,
                        // its UTF-8 bytes, then for AAC and G.726 an extra UTF-8 parameter string
                        // with no length prefix.
                        MemoryStream memoryStream = new MemoryStream();
                        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                        string text8 = string.Empty;
                        if (text7.Contains("mpeg"))
                        {
                            text8 = global::Basic.Deprecated.EncodingFormats.AAC.ToString();
                            // For AAC, the text after "mode" and ';' up to end of line, i.e. the
                            // rest of the fmtp parameters.
                            string s = TextParser.GetFieldValue(text6, "mode", new char[]
                            {
                                ';'
                            }, new char[]
                            {
                                '%'
                            });
                            binaryWriter.Write(text8.Length);
                            binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(text8));
                            binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(s));
                        }
                        else
                        {
                            if (text7.Contains("726"))
                            {
                                text8 = global::Basic.Deprecated.EncodingFormats.G726.ToString();
                                // For G.726, the part after "726-" up to '/', e.g. "32" from
                                // "g726-32/8000".
                                string s2 = TextParser.GetFieldValue(text6, "726", new char[]
                                {
                                    '-'
                                }, new char[]
                                {
                                    '/'
                                });
                                binaryWriter.Write(text8.Length);
                                binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(text8));
                                binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(s2));
                            }
                            else
                            {
                                if (text7.Contains("amr"))
                                {
                                    text8 = global::Basic.Deprecated.EncodingFormats.GSMAMR.ToString();
                                    binaryWriter.Write(text8.Length);
                                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(text8));
                                }
                                else
                                {
                                    // Any encoding not recognised above is treated as PCM mu-law.
                                    text8 = global::Basic.Deprecated.EncodingFormats.G711U.ToString();
                                    binaryWriter.Write(text8.Length);
                                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(text8));
                                }
                            }
                        }
                        this.AudioConfigBytes = new byte[(int)memoryStream.Length];
                        memoryStream.Seek(0L, SeekOrigin.Begin);
                        // The whole stream is copied out before the writer and stream are closed.
                        memoryStream.Read(this.AudioConfigBytes, 0, (int)memoryStream.Length);
                        binaryWriter.Close();
                        memoryStream.Close();
                        // Note that AudioDecoderReady marks audio found, while AudioReady marks
                        // metadata found below.
                        this.Availability.AudioDecoderReady = true;
                    }
                    else
                    {
                        this.Availability.AudioDecoderReady = false;
                        ErrorLogger.LogError
                        ("В RTP-сообщении отсутствует информация для аудиодекодера. " + "Возможно, устройство не поддерживает звук.");
                    }
                }
                else
                {
                    this.Availability.AudioDecoderReady = false;
                    ErrorLogger.LogError
                    ("В RTP-сообщении отсутствует информация для аудиодекодера. " + "Возможно, устройство не поддерживает звук.");
                }
            }
            if (this.RequestedStreamType == RtspStreamType.MetadataOnly || this.RequestedStreamType == RtspStreamType.VideoAndMetadata || this.RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                regex = new Regex("m\\s?=\\s?audio");
                match = regex.Match(text);
                // If no audio line matched, match.Value is "", so which text this narrows to
                // depends on how TextParser.GetFieldValue treats an empty key.
                text = TextParser.GetFieldValue(text, match.Value, new char[]
                {
                    ' '
                }, new char[0]);
                // Skips to the next media line after the one already consumed, which is taken as
                // the metadata track.
                text = TextParser.GetFieldValue(text, "m=", new char[]
                {
                    ' '
                }, new char[0]);
                string text9 = TextParser.GetFieldValue(text, "RTP/AVP", new char[]
                {
                    ' '
                }, new char[]
                {
                    '%',
                    '?',
                    ' '
                });
                if (!string.IsNullOrEmpty(text9))
                {
                    this.MetadataPayloadType = int.Parse(text9);
                    if (this.UseTrackIds)
                    {
                        this.MetadataTrackId = ("track" + TextParser.GetFieldValue(text, "trac", new char[]
                        {
                            'k'
                        }, new char[]
                        {
                            '%',
                            '?'
                        }));
                    }
                    this.MetadataControlUrl = TextParser.GetFieldValue(text, "control", new char[]
                    {
                        ':'
                    }, new char[]
                    {
                        '%'
                    });
                    this.MetadataControlUrl = (this.MetadataControlUrl.Contains("rtsp") ? this.MetadataControlUrl : "");
                    // AudioReady is the flag that records metadata availability here.
                    this.Availability.AudioReady = true;
                }
                else
                {
                    this.Availability.AudioReady = false;
                    ErrorLogger.LogError
                    ("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
                }
            }
            // A video-only request forces both flags off whatever was parsed.
            if (this.RequestedStreamType == RtspStreamType.VideoOnly)
            {
                this.Availability.AudioDecoderReady = false;
                this.Availability.AudioReady = false;
            }
            // The flags map to StreamType: AudioReady means metadata and AudioDecoderReady means
            // audio, so both together give video, audio and metadata.
            if (this.Availability.AudioReady && this.Availability.AudioDecoderReady)
            {
                this.StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else
            {
                if (this.Availability.AudioReady && !this.Availability.AudioDecoderReady)
                {
                    this.StreamType = RtspStreamType.VideoAndMetadata;
                }
                else
                {
                    if (!this.Availability.AudioReady && this.Availability.AudioDecoderReady)
                    {
                        this.StreamType = RtspStreamType.VideoAndAudio;
                    }
                    else
                    {
                        if (!this.Availability.AudioReady && !this.Availability.AudioDecoderReady)
                        {
                            this.StreamType = RtspStreamType.VideoOnly;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the SETUP reply for the first track: session id and timeout, interleaved channels
        /// or client ports, and the client and server RTP and RTCP ports.
        /// </summary>
        public override bool ParseSessionHeader(string b, bool c)
        {
            string text = TextParser.GetFieldValue(b, "timeout", new char[]
            {
                '='
            }, new char[0]);
            if (string.IsNullOrEmpty(text))
            {
                // Falls back to 15 when the reply gives no "timeout=". A non-numeric value throws.
                this.SessionTimeout = 15;
            }
            else
            {
                this.SessionTimeout = int.Parse(text);
            }
            // Session id ends at ';' so the ";timeout=" suffix is excluded.
            this.SessionId = TextParser.GetFieldValue(b, "Session", new char[]
            {
                ':'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.IsNullOrEmpty(this.SessionId))
            {
                return false;
            }
            // Interleaved channels for TCP; when absent, the client_port pair is stored in the
            // same fields so UDP setups still fill them.
            this.InterleavedStart = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.IsNullOrEmpty(this.InterleavedStart))
            {
                this.InterleavedStart = TextParser.GetFieldValue(b, "client_port", new char[]
                {
                    '='
                }, new char[]
                {
                    '-'
                });
                if (string.IsNullOrEmpty(this.InterleavedStart))
                {
                    return false;
                }
            }
            // The end value is read from the first '-' after "interleaved", e.g. "interleaved=0-1"
            // gives "1".
            this.InterleavedEnd = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.IsNullOrEmpty(this.InterleavedEnd))
            {
                this.InterleavedEnd = TextParser.GetFieldValue(b, "client_port", new char[]
                {
                    '-'
                }, new char[]
                {
                    ';',
                    '\n',
                    '\r'
                });
                if (string.IsNullOrEmpty(this.InterleavedEnd))
                {
                    return false;
                }
            }
            // Ports are optional; fields keep their earlier values when absent.
            string text2 = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text2))
            {
                this.ClientRtpPort = int.Parse(text2);
            }
            text2 = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(text2))
            {
                this.ClientRtcpPort = int.Parse(text2);
            }
            text2 = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text2))
            {
                this.ServerRtpPort = int.Parse(text2);
            }
            text2 = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(text2))
            {
                this.ServerRtcpPort = int.Parse(text2);
            }
            return true;
        }
        /// <summary>
        /// Same as ParseSessionHeader but for the second SETUP reply; it writes the Video* and *Two
        /// fields and does not touch the session id or timeout.
        /// </summary>
        public override bool ParseTransportPorts(string b, bool c)
        {
            this.VideoInterleavedStart = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.IsNullOrEmpty(this.VideoInterleavedStart))
            {
                this.VideoInterleavedStart = TextParser.GetFieldValue(b, "client_port", new char[]
                {
                    '='
                }, new char[]
                {
                    '-'
                });
                if (string.IsNullOrEmpty(this.VideoInterleavedStart))
                {
                    return false;
                }
            }
            this.VideoInterleavedEnd = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.IsNullOrEmpty(this.VideoInterleavedEnd))
            {
                this.VideoInterleavedEnd = TextParser.GetFieldValue(b, "client_port", new char[]
                {
                    '-'
                }, new char[]
                {
                    ';',
                    '\n',
                    '\r'
                });
                if (string.IsNullOrEmpty(this.VideoInterleavedEnd))
                {
                    return false;
                }
            }
            string text = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text))
            {
                this.ClientRtpPortTwo = int.Parse(text);
            }
            text = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(text))
            {
                this.ClientRtcpPortTwo = int.Parse(text);
            }
            text = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text))
            {
                this.ServerRtpPortTwo = int.Parse(text);
            }
            text = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(text))
            {
                this.ServerRtcpPortTwo = int.Parse(text);
            }
            return true;
        }
        /// <summary>
        /// For the metadata SETUP reply only the channel or port pair is read, with the same
        /// fallback to client_port.
        /// </summary>
        public override bool ParseInterleavedOnly(string b, bool c)
        {
            this.MetadataInterleavedStart = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.IsNullOrEmpty(this.MetadataInterleavedStart))
            {
                this.MetadataInterleavedStart = TextParser.GetFieldValue(b, "client_port", new char[]
                {
                    '='
                }, new char[]
                {
                    '-'
                });
                if (string.IsNullOrEmpty(this.MetadataInterleavedStart))
                {
                    return false;
                }
            }
            this.MetadataInterleavedEnd = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.IsNullOrEmpty(this.MetadataInterleavedEnd))
            {
                this.MetadataInterleavedEnd = TextParser.GetFieldValue(b, "client_port", new char[]
                {
                    '-'
                }, new char[]
                {
                    ';',
                    '\n',
                    '\r'
                });
                if (string.IsNullOrEmpty(this.MetadataInterleavedEnd))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
