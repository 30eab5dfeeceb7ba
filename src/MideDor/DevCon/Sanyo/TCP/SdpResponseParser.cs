/*
 * Parses the text of RTSP replies into the fields of RtspResponseParserBase. ParseSdpMedia reads
 * an SDP body, cutting the text past the video, audio and metadata media lines in turn so that
 * each set of lookups sees only its own section. It sets StreamType from what it found.
 * ParseSessionHeader, ParseTransportPorts and ParseInterleavedOnly read Transport and Session
 * header text into three separate sets of channel and port fields. Every lookup goes through
 * TextParser.GetFieldValue with a key, the characters that may follow it and the characters that
 * end the value.
 */
using MideDor.DevCon.Sanyo.Basic.RTP.Core;
using System;
using System.IO;
using System.Text.RegularExpressions;
namespace MideDor.DevCon.Sanyo.TCP
{
    public class SdpResponseParser : RtspResponseParserBase
    {
        /// <summary>
        /// Filled only when IncludeConfig is true; each byte is built from two hex digits of the
        /// SDP config value, and the array is at least 29 bytes long.
        /// </summary>
        public byte[] VideoConfigBytes;
        public SdpResponseParser()
        {

        }
        /// <summary>
        /// Returns false when the video section has no payload number, or when IncludeConfig is set
        /// and there is no config value. Missing audio or metadata only clears a flag and logs an
        /// error. int.Parse throws a FormatException on any non-numeric payload text.
        /// </summary>
        public override bool ParseSdpMedia(string b, bool c)
        {
            string sdp = (string)b.Clone();
            // Each CR and LF becomes '%', so "%" can serve as the end-of-line delimiter in the
            // lookups below; a CRLF line ending turns into "%%".
            sdp = sdp.Replace("\r", "%").Replace("\n", "%");
            string contentBase = TextParser.GetFieldValue(sdp, "Content-Base", new char[]
            {
                ':',
                ' '
            }, new char[]
            {
                '%'
            }).Trim();
            // A new Content-Base replaces the old one only when the reply carries one, so a value
            // from an earlier reply survives a reply without the header.
            if (!string.IsNullOrEmpty(contentBase))
            {
                this.ContentBase = contentBase;
            }
            // The pattern allows one optional whitespace character on each side of '=', so both
            // "m=video" and "m = video" match.
            Regex regex = new Regex("m\\s?=\\s?video");
            Match match = regex.Match(sdp);
            // From here on sdp holds only what follows the video media line, so later lookups
            // cannot pick up values from the session part above it.
            sdp = TextParser.GetFieldValue(sdp, match.Value, new char[]
            {
                ' '
            }, new char[0]);
            // The channel is found by searching for the character "0" in the narrowed text, so the
            // first "0" after the video media line decides which token is taken.
            this.VideoChannel = TextParser.GetFieldValue(sdp, "0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // The payload number runs from after "RTP/AVP " to the next line end, '?' or space;
            // "RTP/AVP 96%" gives 96, and only the first number is kept when several are listed.
            string videoPayloadType = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[]
            {
                ' '
            }, new char[]
            {
                '%',
                '?',
                ' '
            });
            if (!string.IsNullOrEmpty(videoPayloadType))
            {
                this.VideoPayloadType = int.Parse(videoPayloadType);
            }
            else
            {
                // Without a video payload number the parse stops here, before any track, config,
                // audio or metadata field is touched.
                return false;
            }
            if (this.UseTrackIds)
            {
                // The search key stops one letter short, and 'k' is expected next;
                // "a=control:trackID=1%" gives "ID=1", and the prefix turns it back into
                // "trackID=1".
                this.VideoTrackId = ("track" + TextParser.GetFieldValue(sdp, "trac", new char[]
                {
                    'k'
                }, new char[]
                {
                    '%',
                    '?'
                }));
            }
            this.VideoControlUrl = TextParser.GetFieldValue(sdp, "control", new char[]
            {
                ':'
            }, new char[]
            {
                '%'
            });
            this.VideoControlUrl = (this.VideoControlUrl.Contains("rtsp") ? this.VideoControlUrl : "");
            if (this.IncludeConfig)
            {
                // The hex value ends at the first ';', line end, '.', ',', space or tab, so
                // "config=01B0;" gives "01B0".
                string configHex = TextParser.GetFieldValue(sdp, "config", new char[]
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
                if (configHex == string.Empty)
                {
                    return false;
                }
                // Upper-casing lets lower-case digits such as "b0" hit the cases below. Any other
                // character matches no case and leaves its slot at 0, because new byte arrays
                // start zeroed.
                configHex = configHex.ToUpper();
                byte[] hexDigits = new byte[configHex.Length];
                for (int i = 0; i < configHex.Length; i++)
                {
                    switch (configHex.Substring(i, 1))
                    {
                        case "0":
                            hexDigits[i] = 0;
                            break;
                        case "1":
                            hexDigits[i] = 1;
                            break;
                        case "2":
                            hexDigits[i] = 2;
                            break;
                        case "3":
                            hexDigits[i] = 3;
                            break;
                        case "4":
                            hexDigits[i] = 4;
                            break;
                        case "5":
                            hexDigits[i] = 5;
                            break;
                        case "6":
                            hexDigits[i] = 6;
                            break;
                        case "7":
                            hexDigits[i] = 7;
                            break;
                        case "8":
                            hexDigits[i] = 8;
                            break;
                        case "9":
                            hexDigits[i] = 9;
                            break;
                        case "A":
                            hexDigits[i] = 10;
                            break;
                        case "B":
                            hexDigits[i] = 11;
                            break;
                        case "C":
                            hexDigits[i] = 12;
                            break;
                        case "D":
                            hexDigits[i] = 13;
                            break;
                        case "E":
                            hexDigits[i] = 14;
                            break;
                        case "F":
                            hexDigits[i] = 15;
                            break;
                    }
                }
                // Two hex digits per byte, e.g. "01B0" gives 0x01, 0xB0. configBytes is never shorter
                // than 29 bytes, and a trailing odd digit is ignored.
                byte[] configBytes = new byte[Math.Max(29, hexDigits.Length / 2)];
                // The loop runs hexDigits.Length / 2 times, because configBytes is never shorter
                // than that. A 10-digit config fills 5 bytes and leaves the remaining 24 bytes
                // zero.
                for (int j = 0; j < Math.Min(hexDigits.Length / 2, configBytes.Length); j++)
                {
                    configBytes[j] = (byte)(hexDigits[j * 2] * 16 + hexDigits[j * 2 + 1]);
                }
                this.VideoConfigBytes = configBytes;
            }
            // From here, AudioDecoderReady records whether the audio section was found and
            // AudioReady whether the metadata section was found; the StreamType choice below reads
            // only these two flags.
            this.Availability.Reset();
            // The audio section is searched only when the requested type includes audio; otherwise
            // AudioDecoderReady keeps the value Reset gave it.
            if (this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio || this.RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                regex = new Regex("m\\s?=\\s?audio");
                match = regex.Match(sdp);
                if (!string.IsNullOrEmpty(match.Value))
                {
                    // sdp is narrowed again here, so the metadata search below starts after the
                    // audio line when audio was present.
                    sdp = TextParser.GetFieldValue(sdp, match.Value, new char[]
                    {
                        ' '
                    }, new char[0]);
                    // The same payload rule as for video applies, but read from the text after the
                    // audio media line.
                    string audioPayloadType = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[]
                    {
                        ' '
                    }, new char[]
                    {
                        '%',
                        '?',
                        ' '
                    });
                    if (!string.IsNullOrEmpty(audioPayloadType))
                    {
                        this.AudioPayloadType = int.Parse(audioPayloadType);
                        if (this.UseTrackIds)
                        {
                            this.AudioTrackId = ("track" + TextParser.GetFieldValue(sdp, "trac", new char[]
                            {
                                'k'
                            }, new char[]
                            {
                                '%',
                                '?'
                            }));
                        }
                        this.AudioControlUrl = TextParser.GetFieldValue(sdp, "control", new char[]
                        {
                            ':'
                        }, new char[]
                        {
                            '%'
                        });
                        this.AudioControlUrl = (this.AudioControlUrl.Contains("rtsp") ? this.AudioControlUrl : "");
                        // The codec name is matched in lower case; audioEncoding is the encoding name
                        // between "rtpmap" and '/', e.g. "mpeg4-generic".
                        string lowerSdp = sdp.ToLower();
                        string audioEncoding = TextParser.GetFieldValue(lowerSdp, "rtpmap", new char[]
                        {
                            ' '
                        }, new char[]
                        {
                            '/'
                        });
                        // AudioConfigBytes is built as the format name's length from
                        // BinaryWriter.Write(int), which is four bytes little-endian, then the
                        // name in UTF-8. For AAC and G726 a parameter string follows with no
                        // length prefix, so a reader takes every remaining byte as the parameters.
                        MemoryStream memoryStream = new MemoryStream();
                        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                        string formatName = string.Empty;
                        // The checks run in order "mpeg", "726", "amr". Any other encoding,
                        // including an empty one, is labelled G711U.
                        if (audioEncoding.Contains("mpeg"))
                        {
                            formatName = global::Basic.Deprecated.EncodingFormats.AAC.ToString();
                            // The AAC parameters are the text found after "mode" up to the end of
                            // that line, written out lower-cased because they come from lowerSdp.
                            string aacParameters = TextParser.GetFieldValue(lowerSdp, "mode", new char[]
                            {
                                ';'
                            }, new char[]
                            {
                                '%'
                            });
                            binaryWriter.Write(formatName.Length);
                            binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                            binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(aacParameters));
                        }
                        else
                        {
                            if (audioEncoding.Contains("726"))
                            {
                                formatName = global::Basic.Deprecated.EncodingFormats.G726.ToString();
                                // The bitrate is the text between "726-" and '/', so
                                // "g726-32/8000" gives "32".
                                string g726Bitrate = TextParser.GetFieldValue(lowerSdp, "726", new char[]
                                {
                                    '-'
                                }, new char[]
                                {
                                    '/'
                                });
                                binaryWriter.Write(formatName.Length);
                                binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                                binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(g726Bitrate));
                            }
                            else
                            {
                                if (audioEncoding.Contains("amr"))
                                {
                                    formatName = global::Basic.Deprecated.EncodingFormats.GSMAMR.ToString();
                                    binaryWriter.Write(formatName.Length);
                                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                                }
                                else
                                {
                                    formatName = global::Basic.Deprecated.EncodingFormats.G711U.ToString();
                                    binaryWriter.Write(formatName.Length);
                                    binaryWriter.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                                }
                            }
                        }
                        // The stream is rewound before it is read, because after writing its
                        // position sits at the end and a read from there would copy nothing.
                        this.AudioConfigBytes = new byte[(int)memoryStream.Length];
                        memoryStream.Seek(0L, SeekOrigin.Begin);
                        memoryStream.Read(this.AudioConfigBytes, 0, (int)memoryStream.Length);
                        binaryWriter.Close();
                        memoryStream.Close();
                        // AudioDecoderReady is set to true only when the audio section had a
                        // payload number.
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
                    // Reached when no audio media line matched, so the narrowing above was skipped
                    // and sdp still starts after the video line.
                    this.Availability.AudioDecoderReady = false;
                    ErrorLogger.LogError
                    ("В RTP-сообщении отсутствует информация для аудиодекодера. " + "Возможно, устройство не поддерживает звук.");
                }
            }
            // The metadata section is searched only when the requested type includes metadata.
            if (this.RequestedStreamType == RtspStreamType.MetadataOnly || this.RequestedStreamType == RtspStreamType.VideoAndMetadata || this.RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                regex = new Regex("m\\s?=\\s?audio");
                match = regex.Match(sdp);
                // sdp is cut after the next audio media line that matches in the current text, and
                // then past the following "m=", so the lookups below read from the next media line
                // onward.
                sdp = TextParser.GetFieldValue(sdp, match.Value, new char[]
                {
                    ' '
                }, new char[0]);
                sdp = TextParser.GetFieldValue(sdp, "m=", new char[]
                {
                    ' '
                }, new char[0]);
                // The same payload, track and control rules as for video and audio apply to this
                // section.
                string metadataPayloadType = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[]
                {
                    ' '
                }, new char[]
                {
                    '%',
                    '?',
                    ' '
                });
                if (!string.IsNullOrEmpty(metadataPayloadType))
                {
                    this.MetadataPayloadType = int.Parse(metadataPayloadType);
                    if (this.UseTrackIds)
                    {
                        this.MetadataTrackId = ("track" + TextParser.GetFieldValue(sdp, "trac", new char[]
                        {
                            'k'
                        }, new char[]
                        {
                            '%',
                            '?'
                        }));
                    }
                    this.MetadataControlUrl = TextParser.GetFieldValue(sdp, "control", new char[]
                    {
                        ':'
                    }, new char[]
                    {
                        '%'
                    });
                    this.MetadataControlUrl = (this.MetadataControlUrl.Contains("rtsp") ? this.MetadataControlUrl : "");
                    // A metadata payload number sets AudioReady, which the StreamType choice below
                    // reads as "metadata present".
                    this.Availability.AudioReady = true;
                }
                else
                {
                    this.Availability.AudioReady = false;
                    ErrorLogger.LogError
                    ("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
                }
            }
            // A video-only request clears both flags whatever the sections contained, so
            // StreamType below becomes VideoOnly.
            if (this.RequestedStreamType == RtspStreamType.VideoOnly)
            {
                this.Availability.AudioDecoderReady = false;
                this.Availability.AudioReady = false;
            }
            // The four branches cover every pair of flag values, so StreamType is always set and
            // always includes video. For example, audio found with no metadata gives
            // VideoAndAudio, even when AudioOnly was requested.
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
        /// Reads the Session and Transport header text into the first stream's session id, timeout,
        /// channel pair and port pairs. Returns false when there is no session id, or when neither
        /// interleaved nor client_port gives both numbers.
        /// </summary>
        public override bool ParseSessionHeader(string b, bool c)
        {
            string timeout = TextParser.GetFieldValue(b, "timeout", new char[]
            {
                '='
            }, new char[0]);
            // A missing timeout gives 15. A present one is read with no end character and parsed
            // with int.Parse, which throws on any non-numeric text.
            if (string.IsNullOrEmpty(timeout))
            {
                this.SessionTimeout = 15;
            }
            else
            {
                this.SessionTimeout = int.Parse(timeout);
            }
            // The id runs from after "Session:" up to ';' or a line break, so the timeout
            // parameter that follows it is not included.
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
            this.InterleavedStart = TextParser.GetFieldValue(b, "interleaved", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            // Without an interleaved pair, client_port numbers are stored in these fields instead;
            // for "client_port=5000-5001" InterleavedStart becomes "5000" and InterleavedEnd
            // "5001".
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
            // The end value is the text after '-' up to ';' or a line break, so "interleaved=0-1;"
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
            string port = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            // Each port is written only when found, so a header without server_port leaves
            // ServerRtpPort and ServerRtcpPort as they were. "server_port=6970-6971" gives 6970
            // and 6971.
            if (!string.IsNullOrEmpty(port))
            {
                this.ClientRtpPort = int.Parse(port);
            }
            port = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ClientRtcpPort = int.Parse(port);
            }
            port = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ServerRtpPort = int.Parse(port);
            }
            port = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ServerRtcpPort = int.Parse(port);
            }
            return true;
        }
        /// <summary>
        /// Mirrors ParseSessionHeader for a second stream, writing the Video interleaved pair and
        /// the ...Two port fields. It reads no session id or timeout, and it fails only when
        /// neither interleaved nor client_port gives both numbers.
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
            // These client and server port lookups follow the same rules as in ParseSessionHeader;
            // a port that is not found leaves its ...Two field unchanged.
            string port = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ClientRtpPortTwo = int.Parse(port);
            }
            port = TextParser.GetFieldValue(b, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ClientRtcpPortTwo = int.Parse(port);
            }
            port = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ServerRtpPortTwo = int.Parse(port);
            }
            port = TextParser.GetFieldValue(b, "server_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (!string.IsNullOrEmpty(port))
            {
                this.ServerRtcpPortTwo = int.Parse(port);
            }
            return true;
        }
        /// <summary>
        /// Reads only the metadata channel pair, with the same fallback to client_port numbers as
        /// the other two methods, and writes no port fields.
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
            // As elsewhere, the end number is the text after '-' up to ';' or a line break, so
            // "interleaved=4-5" gives "5".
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
