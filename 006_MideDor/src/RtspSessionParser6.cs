/*
 * Parses RTSP replies for one session into members of the RtspSessionParser base. ParseDescribe
 * reads a DESCRIBE reply's SDP for video, audio and metadata, in that order. It collects payload
 * types, track ids, control URLs, H.264 header bytes and an audio codec descriptor, then works out
 * which tracks are really present. The three setup parsers read the interleaved channel pair, or
 * else the client port pair, from a SETUP reply's transport text. Only the audio setup also reads
 * the session id and timeout. Every lookup goes through TextParser.GetFieldValue, and an empty
 * result is treated as a missing field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public class RtspSessionParser6 : RtspSessionParser
{
    /// <summary>
    /// H.264 start code bytes followed by the decoded first sprop-parameter-sets entry; filled only
    /// in ParseDescribe's video branch.
    /// </summary>
    public byte[] VideoHeaderBytes = null;
    /// <summary>
    /// Same start code followed by the decoded second sprop-parameter-sets entry of the video
    /// section; it is set in the video branch, not the audio branch.
    /// </summary>
    public byte[] AudioHeaderBytes = null;
    public RtspSessionParser6()
    {
    }

    /// <summary>
    /// Returns false only when the video m= line gives no payload number. A missing or unsupported
    /// audio or metadata section still returns true after logging and clearing the matching Tracks
    /// flag. useRtpMap picks whether the video payload type comes from the m= line or from the
    /// rtpmap attribute.
    /// </summary>
    public override bool ParseDescribe(string response, bool useRtpMap)
    {
        // Carriage returns and line feeds become '%' so later lookups can end a value at a line
        // break with a single '%' delimiter; "\r\n" turns into "%%".
        string sdp = (string)response.Clone();
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string videoPayload;
        string audioPayload;
        string metadataPayload;
        string contentBase = TextParser.GetFieldValue(sdp, "Content-Base", new char[]
        {
            ':',
            ' '
        }, new char[]
        {
            '%'
        }).Trim();
        // An absent Content-Base leaves any ContentBase already held untouched.
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }
        Regex regex = null;
        Match match = null;
        if (this.StreamType == RtspStreamType.VideoOnly || this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.VideoAndMetadata || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // The pattern allows optional whitespace around '=', matching both "m=video" and "m =
            // video".
            regex = new Regex("m\\s?=\\s?video");
            match = regex.Match(sdp);
            // From here on sdp is only the text after the video media line, so the audio and
            // metadata searches run inside this narrowed string.
            sdp = TextParser.GetFieldValue(sdp, match.Value, new char[]
            {
                ' '
            }, new char[0]);
            this.VideoPayloadLabel = TextParser.GetFieldValue(response, "0", new char[]
            {
                ' '
            }, new char[]
            {
                ' '
            });
            // Without rtpmap the payload is the number after "RTP/AVP" on the m= line, e.g.
            // "m=video 0 RTP/AVP 96" gives 96.
            if (!useRtpMap)
            {
                videoPayload = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[]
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
                // Unlike the m= path there is no empty check here, so int.Parse throws a
                // FormatException if rtpmap is missing or not numeric.
                this.VideoPayloadType = int.Parse(TextParser.GetFieldValue(sdp, "rtpmap", new char[]
                {
                    ':'
                }, new char[]
                {
                    ' ',
                    'H'
                }));
            }
            if (this.UseTrackIds)
            {
                // Prefixing "track" means a missing "track" field leaves exactly "track", which is
                // how the fallback below detects it.
                this.VideoTrackId = "track" + TextParser.GetFieldValue(sdp, "trac", new char[]
                {
                    'k'
                }, new char[]
                {
                    '%',
                    '?'
                });
                if (this.VideoTrackId == "track")
                {
                    this.VideoTrackId = "videoID=" + TextParser.GetFieldValue(sdp, "videoID", new char[]
                    {
                        '='
                    }, new char[]
                    {
                        '%',
                        '?'
                    });
                }
            }
            this.VideoControl = TextParser.GetFieldValue(sdp, "control", new char[]
            {
                ':'
            }, new char[]
            {
                '%'
            });
            // Only a control value containing "rtsp", i.e. a full URL, is kept; a relative one
            // such as "trackID=1" becomes empty.
            this.VideoControl = (this.VideoControl.Contains("rtsp") ? this.VideoControl : "");
            string parameterSets = "";
            string firstSet = "";
            string secondSet = "";
            parameterSets = TextParser.GetFieldValue(sdp, "sprop-parameter-sets", new char[]
            {
                '='
            }, new char[]
            {
                '%',
                '?',
                ' ',
                ';'
            });
            // With UseConfig off, both parameter sets stay empty strings and the header bytes
            // carry only the decode of an empty string after the start code.
            if (this.UseConfig)
            {
                string[] sets = parameterSets.Split(new char[]
                {
                    ','
                });
                // Split always returns at least one element, so sets[0] exists even when
                // sprop-parameter-sets is empty; a third or later entry is ignored.
                if (sets.Length < 2)
                {
                    firstSet = sets[0];
                }
                else
                {
                    firstSet = sets[0];
                    secondSet = sets[1];
                }
            }
            byte[] frameStartBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.StdH264);
            this.VideoHeaderBytes = ByteArrayJoiner.Concat2(frameStartBytes, Base64Helper.Decode(firstSet)).ToArray<byte>();
            this.AudioHeaderBytes = ByteArrayJoiner.Concat2(frameStartBytes, Base64Helper.Decode(secondSet)).ToArray<byte>();
            // Tracks are reset here, before the audio and metadata branches set their flags, so
            // this must stay ahead of them.
            this.Tracks.Reset();
            this.Tracks.HasVideo = true;
        }
        if (this.StreamType == RtspStreamType.AudioOnly || this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(sdp);
            // An unmatched Regex gives an empty Match.Value, which routes to the no-audio branch
            // instead of narrowing sdp.
            if (!string.IsNullOrEmpty(match.Value))
            {
                sdp = TextParser.GetFieldValue(sdp, match.Value, new char[]
                {
                    ' '
                }, new char[0]);
                audioPayload = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[]
                {
                    ' '
                }, new char[]
                {
                    '%',
                    '?',
                    ' '
                });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    this.AudioPayloadType = int.Parse(audioPayload);
                    if (this.UseTrackIds)
                    {
                        this.AudioTrackId = "track" + TextParser.GetFieldValue(sdp, "trac", new char[]
                        {
                            'k'
                        }, new char[]
                        {
                            '%',
                            '?'
                        });
                        if (this.AudioTrackId == "track")
                        {
                            this.AudioTrackId = "audioID=" + TextParser.GetFieldValue(sdp, "audioID", new char[]
                            {
                                '='
                            }, new char[]
                            {
                                '%',
                                '?'
                            });
                        }
                    }
                    this.AudioControl = TextParser.GetFieldValue(sdp, "control", new char[]
                    {
                        ':'
                    }, new char[]
                    {
                        '%'
                    });
                    this.AudioControl = (this.AudioControl.Contains("rtsp") ? this.AudioControl : "");
                    // Lowercasing lets the codec checks below match "PCMA", "pcma" and so on
                    // alike; sdp itself keeps its case.
                    string lowerSdp = sdp.ToLower();
                    // The codec name is read between the space after rtpmap's payload number and
                    // the '/' before the clock rate, e.g. "a=rtpmap:8 PCMA/8000" gives "pcma".
                    string codec = TextParser.GetFieldValue(lowerSdp, "rtpmap", new char[]
                    {
                        ' '
                    }, new char[]
                    {
                        '/'
                    });
                    // The extra data layout is a 4-byte little-endian character count of the
                    // format name, then its UTF-8 bytes. For MPEG and G.726 the mode or bitrate
                    // bytes follow with no length prefix.
                    MemoryStream memoryStream = new MemoryStream();
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    string formatName = string.Empty;
                    // Checks run in this order and the first substring hit wins, so
                    // "mpeg4-generic" is taken as MPEG before any later test is tried.
                    if (codec.Contains("mpeg"))
                    {
                        formatName = EncodingFormats.Mpeg4Generic.ToString();
                        string mode = TextParser.GetFieldValue(lowerSdp, "mode", new char[]
                        {
                            ';'
                        }, new char[]
                        {
                            '%'
                        });
                        binaryWriter.Write(formatName.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                        binaryWriter.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (codec.Contains("726"))
                    {
                        formatName = EncodingFormats.G726_64.ToString();
                        // For "g726-32/8000" the bitrate is read between the '-' after "726" and
                        // the '/', giving "32".
                        string bitrate = TextParser.GetFieldValue(lowerSdp, "726", new char[]
                        {
                            '-'
                        }, new char[]
                        {
                            '/'
                        });
                        binaryWriter.Write(formatName.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                        binaryWriter.Write(Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (codec.Contains("amr"))
                    {
                        formatName = EncodingFormats.AMRWB.ToString();
                        binaryWriter.Write(formatName.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else if (codec.Contains("pcma"))
                    {
                        formatName = EncodingFormats.G711ALaw.ToString();
                        binaryWriter.Write(formatName.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else if (codec.Contains("pcmu"))
                    {
                        formatName = EncodingFormats.G711ULaw.ToString();
                        binaryWriter.Write(formatName.Length);
                        binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else
                    {
                        // This early return skips the resolution of ResolvedStreamType at the end,
                        // so it keeps whatever value it held before.
                        Logger.LogError("Macroscop не поддерживает тип кодека " + codec);
                        this.Tracks.HasAudio = false;
                        return true;
                    }
                    // The stream is rewound and copied into AudioExtraData; for a format name of 8
                    // characters and no parameter this is 4 length bytes plus 8 name bytes, 12 in
                    // all.
                    this.AudioExtraData = new byte[(int)memoryStream.Length];
                    memoryStream.Seek(0L, SeekOrigin.Begin);
                    memoryStream.Read(this.AudioExtraData, 0, (int)memoryStream.Length);
                    binaryWriter.Close();
                    memoryStream.Close();
                    this.Tracks.HasAudio = true;
                }
                else
                {
                    this.Tracks.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                this.Tracks.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        // sdp is narrowed twice more: past the next m=audio match and then past the following
        // "m=", so metadata fields are read from the media section that comes after those.
        if (this.StreamType == RtspStreamType.MetadataOnly || this.StreamType == RtspStreamType.VideoAndMetadata || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(sdp);
            sdp = TextParser.GetFieldValue(sdp, match.Value, new char[]
            {
                ' '
            }, new char[0]);
            sdp = TextParser.GetFieldValue(sdp, "m=", new char[]
            {
                ' '
            }, new char[0]);
            metadataPayload = TextParser.GetFieldValue(sdp, "RTP/AVP", new char[]
            {
                ' '
            }, new char[]
            {
                '%',
                '?',
                ' '
            });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                // int.Parse throws if the text after "RTP/AVP" is not a whole number, for example
                // a dynamic list with extra characters the end delimiters do not stop.
                this.MetadataPayloadType = int.Parse(metadataPayload);
                if (this.UseTrackIds)
                {
                    this.MetadataTrackId = "track" + TextParser.GetFieldValue(sdp, "trac", new char[]
                    {
                        'k'
                    }, new char[]
                    {
                        '%',
                        '?'
                    });
                }
                this.MetadataControl = TextParser.GetFieldValue(sdp, "control", new char[]
                {
                    ':'
                }, new char[]
                {
                    '%'
                });
                this.MetadataControl = (this.MetadataControl.Contains("rtsp") ? this.MetadataControl : "");
                this.Tracks.HasMetadata = true;
            }
            else
            {
                this.Tracks.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        // For a video-only request, audio and metadata are forced off so the resolution below
        // picks VideoOnly.
        if (this.StreamType == RtspStreamType.VideoOnly)
        {
            this.Tracks.HasAudio = false;
            this.Tracks.HasMetadata = false;
        }
        // Each present combination maps to one stream type. No tracks at all, or audio with
        // metadata but no video, match no branch and leave ResolvedStreamType unchanged.
        if (this.Tracks.HasVideo && this.Tracks.HasAudio && this.Tracks.HasMetadata)
        {
            this.ResolvedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (this.Tracks.HasVideo && this.Tracks.HasAudio && !this.Tracks.HasMetadata)
        {
            this.ResolvedStreamType = RtspStreamType.VideoAndAudio;
        }
        else if (this.Tracks.HasVideo && !this.Tracks.HasAudio && this.Tracks.HasMetadata)
        {
            this.ResolvedStreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (this.Tracks.HasVideo && !this.Tracks.HasAudio && !this.Tracks.HasMetadata)
        {
            this.ResolvedStreamType = RtspStreamType.VideoOnly;
        }
        else if (!this.Tracks.HasVideo && !this.Tracks.HasAudio && this.Tracks.HasMetadata)
        {
            this.ResolvedStreamType = RtspStreamType.MetadataOnly;
        }
        else if (!this.Tracks.HasVideo && this.Tracks.HasAudio && !this.Tracks.HasMetadata)
        {
            this.ResolvedStreamType = RtspStreamType.AudioOnly;
        }
        return true;
    }

    /// <summary>
    /// Besides the channel pair, this reads the session timeout and session id; the video and
    /// metadata setup parsers read neither.
    /// </summary>
    public override bool ParseAudioSetup(string response, bool flag)
    {
        string timeout = TextParser.GetFieldValue(response, "timeout", new char[]
        {
            '='
        }, new char[0]);
        // With no "timeout" field the session timeout defaults to 15 seconds; a present but
        // non-numeric value makes int.Parse throw.
        if (string.IsNullOrEmpty(timeout))
        {
            this.TimeoutSeconds = 15;
        }
        else
        {
            this.TimeoutSeconds = int.Parse(timeout);
        }
        // The session id runs from the ':' after "Session" up to ';' or a line break, so a
        // trailing ";timeout=60" is not part of it.
        this.SessionId = TextParser.GetFieldValue(response, "Session", new char[]
        {
            ':'
        }, new char[]
        {
            ';',
            '\n',
            '\r'
        });
        // A reply without a session id fails before any channel or port is read.
        if (string.IsNullOrEmpty(this.SessionId))
        {
            return false;
        }
        // For "interleaved=2-3" the start is read between '=' and '-', giving "2"; for a UDP reply
        // the client_port pair is used instead, e.g. "client_port=5000-5001" gives "5000".
        this.AudioInterleavedStart = TextParser.GetFieldValue(response, "interleaved", new char[]
        {
            '='
        }, new char[]
        {
            '-'
        });
        if (this.AudioInterleavedStart == string.Empty)
        {
            this.AudioInterleavedStart = TextParser.GetFieldValue(response, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (this.AudioInterleavedStart == string.Empty)
            {
                return false;
            }
        }
        // The end is read between '-' and ';' or a line break, so "interleaved=2-3;" gives "3".
        // Start and end each fall back to client_port on their own.
        this.AudioInterleavedEnd = TextParser.GetFieldValue(response, "interleaved", new char[]
        {
            '-'
        }, new char[]
        {
            ';',
            '\n',
            '\r'
        });
        if (this.AudioInterleavedEnd == string.Empty)
        {
            this.AudioInterleavedEnd = TextParser.GetFieldValue(response, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (this.AudioInterleavedEnd == string.Empty)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same start and end extraction as the audio setup, with the extra null checks, but no session
    /// or timeout handling; false means neither interleaved nor client_port gave both values.
    /// </summary>
    public override bool ParseVideoSetup(string response, bool flag)
    {
        this.VideoInterleavedStart = TextParser.GetFieldValue(response, "interleaved", new char[]
        {
            '='
        }, new char[]
        {
            '-'
        });
        if (this.VideoInterleavedStart == null || string.Equals(this.VideoInterleavedStart, string.Empty))
        {
            this.VideoInterleavedStart = TextParser.GetFieldValue(response, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.Equals(this.VideoInterleavedStart, string.Empty) || this.VideoInterleavedStart == null)
            {
                return false;
            }
        }
        this.VideoInterleavedEnd = TextParser.GetFieldValue(response, "interleaved", new char[]
        {
            '-'
        }, new char[]
        {
            ';',
            '\n',
            '\r'
        });
        if (string.Equals(this.VideoInterleavedEnd, string.Empty) || this.VideoInterleavedEnd == null)
        {
            this.VideoInterleavedEnd = TextParser.GetFieldValue(response, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.Equals(this.VideoInterleavedEnd, string.Empty) || this.VideoInterleavedEnd == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Fills the metadata channel or port pair the same way as the video setup, returning false
    /// when either end cannot be found under both names.
    /// </summary>
    public override bool ParseMetadataSetup(string response, bool flag)
    {
        this.MetadataInterleavedStart = TextParser.GetFieldValue(response, "interleaved", new char[]
        {
            '='
        }, new char[]
        {
            '-'
        });
        if (string.Equals(this.MetadataInterleavedStart, string.Empty) || this.MetadataInterleavedStart == null)
        {
            this.MetadataInterleavedStart = TextParser.GetFieldValue(response, "client_port", new char[]
            {
                '='
            }, new char[]
            {
                '-'
            });
            if (string.Equals(this.MetadataInterleavedStart, string.Empty) || this.MetadataInterleavedStart == null)
            {
                return false;
            }
        }
        this.MetadataInterleavedEnd = TextParser.GetFieldValue(response, "interleaved", new char[]
        {
            '-'
        }, new char[]
        {
            ';',
            '\n',
            '\r'
        });
        if (string.Equals(this.MetadataInterleavedEnd, string.Empty) || this.MetadataInterleavedEnd == null)
        {
            this.MetadataInterleavedEnd = TextParser.GetFieldValue(response, "client_port", new char[]
            {
                '-'
            }, new char[]
            {
                ';',
                '\n',
                '\r'
            });
            if (string.Equals(this.MetadataInterleavedEnd, string.Empty) || this.MetadataInterleavedEnd == null)
            {
                return false;
            }
        }
        return true;
    }
}
