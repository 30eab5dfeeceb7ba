/*
 * Pulls RTSP session details out of DESCRIBE and SETUP response text and stores them in properties
 * of the base handler. ParseDescribeResponse reads the content base and the video payload type and
 * track. When audio was requested it also reads the audio payload, track and a packed codec
 * descriptor, then sets StreamType. ParseSetupTimeoutAndSession reads the timeout, the session id
 * and the video channel and port ranges, and ParseTransportPorts reads the same transport fields
 * for audio. Every lookup is a TextParser.ExtractBetweenChars call with a key, opening characters
 * and closing characters, and each method returns false when a required value is missing.
 */
using MideDor.DevCon.Sellaro.Basic.RTP.Core;
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using Basic.Deprecated;

namespace CameraStreaming
{
    public class RtspSessionParser2 : RtspResponseHandlerBase
    {
        public RtspSessionParser2()
        {
        }

        public override bool ParseDescribeResponse(string msg, bool flag)
        {
            string text = (string)msg.Clone();
            // CR and LF both become '%', so any line end, including a CRLF pair that turns into
            // '%%', can serve as one closing character in the lookups below.
            text = text.Replace("\r", "%");
            text = text.Replace("\n", "%");
            string empty;
            string text2;

            // Content-Base is read before text is replaced by the extract taken at the video key,
            // because only that extract is searched afterwards; an empty result keeps any earlier
            // ContentBase.
            string path = TextParser.ExtractBetweenChars(text, "Content-Base", new char[]
            {
                ':',
                ' '
            }, new char[]
            {
                '%'
            });

            if (!string.IsNullOrEmpty(path))
            {
                this.ContentBase = path;
            }

            text = TextParser.ExtractBetweenChars(text, "video", new char[]
            {
                ' '
            }, new char[0]);
            
            VideoProtocol = TextParser.ExtractBetweenChars(text, "0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });

            empty = TextParser.ExtractBetweenChars(text, "RTP/AVP", new char[]
            {
                ' '
            }, new char[]
            {
                '%',
                '?',
                ' '
            });

            // A missing video payload type returns false before the track or any audio is read; a
            // non-numeric one makes int.Parse throw FormatException instead.
            if (!string.IsNullOrEmpty(empty))
            {
                VideoPayloadType = int.Parse(empty);
            }
            else
            {
                return false;
            }
            // The prefix is always added, so an absent track id leaves VideoTrack as just "track".
            this.VideoTrack = "track" + TextParser.ExtractBetweenChars(text, "trac", new char[]
            {
                'k'
            }, new char[]
            {
                '%',
                '?'
            });
            // Audio is examined only when the requested type includes it; the search continues
            // inside the video extract, narrowed again at the audio key.
            if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
            {
                text = TextParser.ExtractBetweenChars(text, "audio", new char[]
                {
                    ' '
                }, new char[0]);
                text2 = TextParser.ExtractBetweenChars(text, "RTP/AVP", new char[]
                {
                    ' '
                }, new char[]
                {
                    '%',
                    '?',
                    ' '
                });
                if (!string.IsNullOrEmpty(text2))
                {
                    this.AudioPayloadType = int.Parse(text2);
                    // The audio track keeps its original case because it is read before the text
                    // is lowered.
                    this.AudioTrack = "track" + TextParser.ExtractBetweenChars(text, "trac", new char[]
                    {
                        'k'
                    }, new char[]
                    {
                        '%',
                        '?'
                    });
                    text = text.ToLower();
                    // The rtpmap name picks the format by substring, checked in this order: "mpeg"
                    // gives AAC, "726" gives G.726, "amr" gives AMR, and any other name falls back
                    // to G.711.
                    string value = TextParser.ExtractBetweenChars(text, "rtpmap", new char[]
                    {
                        ' '
                    }, new char[]
                    {
                        '/'
                    });
                    MemoryStream memoryStream = new MemoryStream();
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    string value2 = string.Empty;
                    if (value.Contains("mpeg"))
                    {
                        value2 = EncodingFormats.AAC.ToString();
                        string value3 = TextParser.ExtractBetweenChars(text, "mode", new char[]
                        {
                            ';'
                        }, new char[]
                        {
                            '%'
                        });
                        // AudioCodecInfo holds a four-byte little-endian count of the name's
                        // characters, then the UTF-8 format name. For AAC and G.726 only, extra
                        // text follows with no length of its own, so a reader must take everything
                        // after the name as that text. Example: name "AAC" with extra text "xyz"
                        // gives 4 + 3 + 3 = 10 bytes.
                        binaryWriter.Write(value2.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(value2));
                        binaryWriter.Write(Encoding.UTF8.GetBytes(value3));
                    }
                    else if (value.Contains("726"))
                    {
                        value2 = EncodingFormats.G_726.ToString();
                        string value3 = TextParser.ExtractBetweenChars(text, "726", new char[]
                        {
                            '-'
                        }, new char[]
                        {
                            '/'
                        });
                        binaryWriter.Write(value2.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(value2));
                        binaryWriter.Write(Encoding.UTF8.GetBytes(value3));
                    }
                    else if (value.Contains("amr"))
                    {
                        value2 = EncodingFormats.AMR.ToString();
                        binaryWriter.Write(value2.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(value2));
                    }
                    else
                    {
                        value2 = EncodingFormats.G_711.ToString();
                        binaryWriter.Write(value2.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(value2));
                    }
                    this.AudioCodecInfo = new byte[(int)memoryStream.Length];
                    // The writer leaves the position at the end of the stream, so it is rewound
                    // first; without the seek Read would copy nothing and AudioCodecInfo would
                    // stay all zero bytes.
                    memoryStream.Seek(0L, SeekOrigin.Begin);
                    memoryStream.Read(this.AudioCodecInfo, 0, (int)memoryStream.Length);
                    binaryWriter.Close();
                    memoryStream.Close();
                    // Audio counts as present only when its payload type was found; even for an
                    // AudioOnly request this method sets VideoAndAudio or VideoOnly, never audio
                    // only.
                    this.StreamType = RtspStreamType.VideoAndAudio;
                }
                else
                {
                    this.StreamType = RtspStreamType.VideoOnly;
                    StreamHelpers.Logger.Debug("The RTP message does not have information for the audio set.Perhaps the device does not support the sound.");
                }
            }
            else
            {
                this.StreamType = RtspStreamType.VideoOnly;
            }
            return true;
        }

        public override bool ParseSetupTimeoutAndSession(string msg, bool flag)
        {
            // timeout is looked up with no closing characters; 15 is used when the response has
            // none, and a value int.Parse cannot read throws FormatException.
            string text = TextParser.ExtractBetweenChars(msg, "timeout", new char[]
            {
                '='
            }, new char[0]);
            if (string.IsNullOrEmpty(text))
            {
                this.SessionTimeout = 15;
            }
            else
            {
                this.SessionTimeout = int.Parse(text);
            }
            // The session id is required; without it the method returns false before any channel
            // or port is read.
            this.SessionId = TextParser.ExtractBetweenChars(msg, "Session", new char[]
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
            // Channel bounds are kept as text, with interleaved preferred and client_port as the
            // fallback; a bound missing from both returns false. Example: interleaved=0-1 gives
            // "0" and "1".
            this.VideoChannelStart = TextParser.ExtractBetweenChars(msg, "interleaved", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.IsNullOrEmpty(this.VideoChannelStart))
            {
                this.VideoChannelStart = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
                {
                    '='
                }, new char[]
                {
                    '-'
                });
                if (string.IsNullOrEmpty(this.VideoChannelStart))
                {
                    return false;
                }
            }
            this.VideoChannelEnd = TextParser.ExtractBetweenChars(msg, "interleaved", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.IsNullOrEmpty(this.VideoChannelEnd))
            {
                this.VideoChannelEnd = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
                {
                    '-'
                }, new char[]
                {
                    ';',
                    '\n',
                    '\r'
                });
                if (string.IsNullOrEmpty(this.VideoChannelEnd))
                {
                    return false;
                }
            }
            // Port bounds are optional: each is parsed only when present, and an absent one leaves
            // its property at the previous value.
            string text2 = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text2))
            {
                this.VideoClientPortStart = int.Parse(text2);
            }
            text2 = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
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
                this.VideoClientPortEnd = int.Parse(text2);
            }
            text2 = TextParser.ExtractBetweenChars(msg, "server_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text2))
            {
                this.VideoServerPortStart = int.Parse(text2);
            }
            text2 = TextParser.ExtractBetweenChars(msg, "server_port", new char[]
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
                this.VideoServerPortEnd = int.Parse(text2);
            }
            return true;
        }
        /// <summary>
        /// Fills the audio channel and port properties by the same interleaved-then-client_port
        /// rule as the video setup, but reads no timeout or session, so a missing channel bound is
        /// its only false result.
        /// </summary>
        public override bool ParseTransportPorts(string msg, bool flag)
        {
            this.AudioChannelStart = TextParser.ExtractBetweenChars(msg, "interleaved", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.IsNullOrEmpty(this.AudioChannelStart))
            {
                this.AudioChannelStart = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
                {
                    '='
                }, new char[]
                {
                    '-'
                });
                if (string.IsNullOrEmpty(this.AudioChannelStart))
                {
                    return false;
                }
            }
            this.AudioChannelEnd = TextParser.ExtractBetweenChars(msg, "interleaved", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.IsNullOrEmpty(this.AudioChannelEnd))
            {
                this.AudioChannelEnd = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
                {
                    '-'
                }, new char[]
                {
                    ';',
                    '\n',
                    '\r'
                });
                if (string.IsNullOrEmpty(this.AudioChannelEnd))
                {
                    return false;
                }
            }
            // When interleaved is absent, the client_port range fills both the channel text and
            // these parsed ports, so the same numbers appear twice.
            string text = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text))
            {
                this.AudioClientPortStart = int.Parse(text);
            }
            text = TextParser.ExtractBetweenChars(msg, "client_port", new char[]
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
                this.AudioClientPortEnd = int.Parse(text);
            }
            text = TextParser.ExtractBetweenChars(msg, "server_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (!string.IsNullOrEmpty(text))
            {
                this.AudioServerPortStart = int.Parse(text);
            }
            // Server port bounds that were already set stay unchanged when the response omits
            // server_port.
            text = TextParser.ExtractBetweenChars(msg, "server_port", new char[]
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
                this.AudioServerPortEnd = int.Parse(text);
            }
            return true;
        }
    }
}
