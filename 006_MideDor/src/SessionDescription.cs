/*
 * Parses RTSP responses into session state. The SDP in the describe reply gives payload types,
 * track ids, H.264 parameter sets and an audio format blob, and the Session and Transport headers
 * give the session id, timeout and channel numbers. ParseDescribe sets StreamType, SpropSps and
 * SpropPps, which RtspAudioVideoStream reads when receiving starts. ParseSessionHeaders and
 * ParseTransport read the same transport keys into separate field pairs, used for the video and
 * audio channels. A missing required field returns false, but int.Parse and Base64 decoding can
 * still throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RTSPMessageHelper = ResponseParser;
public class SessionDescription : RtspParserBase3

{

    /// <summary>
    /// The H.264 SPS from sprop-parameter-sets, with frame start bytes in front so it can go
    /// straight to the video callback. SpropPps holds the PPS in the same form.
    /// </summary>
    public byte[] SpropSps;

    public byte[] SpropPps;

    public SessionDescription()

    {

    }

    public override bool ParseDescribe(string b, bool c)

    {

        string sdp = (string)b.Clone();

        // Every CR and LF becomes '%', so the message is one line and '%' serves as a stop
        // character in the lookups below.
        sdp = sdp.Replace("\r", "%");

        sdp = sdp.Replace("\n", "%");

        string contentBase = RTSPMessageHelper.GetFieldValue(sdp, "Content-Base", new char[]

        {

            ':',

            ' '

        }, new char[]

        {

            '%'

        });

        // A Content-Base header replaces the URL built by the stream constructor, and without one
        // that URL stays.
        if (!string.IsNullOrEmpty(contentBase))

        {

            this.ContentBase = contentBase;

        }

        // sdp is narrowed to the text found after "video". The payload, track and sprop lookups
        // below search only that part, and the audio step narrows this same text again rather than
        // the whole message.
        sdp = RTSPMessageHelper.GetFieldValue(sdp, "video", new char[]

        {

            ' '

        }, new char[0]);

        // PayloadType is read from the original message b, not from the narrowed text.
        this.PayloadType = RTSPMessageHelper.GetFieldValue(b, "0", new char[]

        {

            ' '

        }, new char[]

        {

            ' '

        });

        string videoPayloadType;

        // Every call shown passes c as false, so the video payload type comes from RTP/AVP and a
        // missing value rejects the description. With c true, the rtpmap value goes to int.Parse,
        // which throws if it is not numeric.
        if (!c)

        {

            videoPayloadType = RTSPMessageHelper.GetFieldValue(sdp, "RTP/AVP", new char[]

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

                return false;

            }

        }

        else

        {

            this.VideoPayloadType = int.Parse(RTSPMessageHelper.GetFieldValue(sdp, "rtpmap", new char[]

            {

                ':'

            }, new char[]

            {

                ' ',

                'H'

            }));

        }

        // The 'k' acts as the separator after "trac", so "track" is put back in front of the value
        // read.
        this.VideoTrackId = "track" + RTSPMessageHelper.GetFieldValue(sdp, "trac", new char[]

            {

                'k'

            }, new char[]

        {

            '%',

            '?'

        });

        string spropParameterSets = RTSPMessageHelper.GetFieldValue(sdp, "sprop-parameter-sets", new char[]

            {

                '='

            }, new char[]

        {

            '%',

            '?',

            ' ',

            ';'

        });

        // Without a comma there are not two parameter sets, so the description is rejected; the
        // first item becomes SPS, the rest PPS.
        if (spropParameterSets == null || spropParameterSets.IndexOf(",") < 0)

        {

            return false;

        }

        // The split is at the first comma, so "A,B" gives SPS "A" and PPS "B". With a third set,
        // the PPS text keeps a comma and Convert.FromBase64String throws FormatException.
        string spsBase64 = spropParameterSets.Substring(0, spropParameterSets.IndexOf(","));

        string ppsBase64 = spropParameterSets.Substring(spropParameterSets.IndexOf(",") + 1, spropParameterSets.Length - spropParameterSets.IndexOf(",") - 1);

        byte[] frameStartBytes = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);

        // Each set is Base64-decoded and prefixed with the same H.264 frame start bytes
        // RtspAudioVideoStream gives its video descriptor.
        this.SpropSps = Enumerable.ToArray<byte>(ByteArrayJoiner.Concat2(frameStartBytes, Convert.FromBase64String(spsBase64)));

        this.SpropPps = Enumerable.ToArray<byte>(ByteArrayJoiner.Concat2(frameStartBytes, Convert.FromBase64String(ppsBase64)));

        // Audio fields are read only when audio was requested. A VideoOnly request ends as
        // VideoOnly.
        if (this.RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || this.RequestedStreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio)

        {

            sdp = RTSPMessageHelper.GetFieldValue(sdp, "audio", new char[]

                {

                    ' '

                }, new char[0]);

            string audioPayloadType = RTSPMessageHelper.GetFieldValue(sdp, "RTP/AVP", new char[]

                {

                    ' '

                }, new char[]

                {

                    '%',

                    '?',

                    ' '

                });

            // A found audio payload type makes StreamType VideoAndAudio, even for an AudioOnly
            // request.
            if (!string.IsNullOrEmpty(audioPayloadType))

            {

                this.AudioPayloadType = int.Parse(audioPayloadType);

                this.AudioTrackId = "track" + RTSPMessageHelper.GetFieldValue(sdp, "trac", new char[]

                {

                    'k'

                }, new char[]

                {

                    '%',

                    '?'

                });

                // The encoding text picks the branch by case-sensitive substring, tested in order:
                // "mpeg", then "726", then "AMR", else the fallback format.
                string audioEncoding = RTSPMessageHelper.GetFieldValue(sdp, "rtpmap", new char[]

                    {

                        ' '

                    }, new char[]

                    {

                        '/'

                    });

                // AudioConfigBlob layout: a 4-byte little-endian int from BinaryWriter holding
                // formatName.Length, then the name's UTF-8 bytes. In the mpeg and 726 branches an
                // extra UTF-8 string follows with no length prefix.
                MemoryStream memoryStream = new MemoryStream();

                BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

                string formatName = string.Empty;

                if (audioEncoding.Contains("mpeg"))

                {

                    formatName = ((Basic.Deprecated.EncodingFormats)4).ToString();

                    // The mode value is read after ';' up to the '%' line end and written as the
                    // extra string.
                    string aacMode = RTSPMessageHelper.GetFieldValue(sdp, "mode", new char[]

                        {

                            ';'

                        }, new char[]

                        {

                            '%'

                        });

                    binaryWriter.Write(formatName.Length);

                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));

                    binaryWriter.Write(Encoding.UTF8.GetBytes(aacMode));

                }

                else if (audioEncoding.Contains("726"))

                {

                    formatName = ((Basic.Deprecated.EncodingFormats)12).ToString();

                    // This is the text between "726-" and '/', e.g. "G726-32/8000" gives "32".
                    string g726Bitrate = RTSPMessageHelper.GetFieldValue(sdp, "726", new char[]

                        {

                            '-'

                        }, new char[]

                        {

                            '/'

                        });

                    binaryWriter.Write(formatName.Length);

                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));

                    binaryWriter.Write(Encoding.UTF8.GetBytes(g726Bitrate));

                }

                else if (audioEncoding.Contains("AMR"))

                {

                    formatName = ((Basic.Deprecated.EncodingFormats)14).ToString();

                    binaryWriter.Write(formatName.Length);

                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));

                }

                else

                {

                    formatName = ((Basic.Deprecated.EncodingFormats)10).ToString();

                    binaryWriter.Write(formatName.Length);

                    binaryWriter.Write(Encoding.UTF8.GetBytes(formatName));

                }

                // The whole stream is copied out by seeking back to 0 and reading its full length
                // into an array of that size.
                this.AudioConfigBlob = new byte[(int)memoryStream.Length];

                memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);

                memoryStream.Read(this.AudioConfigBlob, 0, (int)memoryStream.Length);

                binaryWriter.Close();

                memoryStream.Close();

                this.StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;

            }

            else

            {

                // Without an audio payload type, the description still succeeds as VideoOnly and
                // the missing audio is only logged.
                this.StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");

            }

        }

        else

        {

            this.StreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

        }

        return true;

    }

    public override bool ParseSessionHeaders(string b, bool c)

    {

        // If no timeout value is found, SessionTimeout defaults to 15, and a non-numeric value
        // makes int.Parse throw.
        string timeout = RTSPMessageHelper.GetFieldValue(b, "timeout", new char[]

            {

                '='

            }, new char[0]);

        if (string.IsNullOrEmpty(timeout))

        {

            this.SessionTimeout = 15;

        }

        else

        {

            this.SessionTimeout = int.Parse(timeout);

        }

        // The id ends at ';' or a line end, so "Session: ABC;timeout=60" gives the text before
        // ';'.
        this.SessionId = RTSPMessageHelper.GetFieldValue(b, "Session", new char[]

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

        // The video RTP channel is read between "interleaved=" and '-', so interleaved=0-1 gives
        // "0". When that is empty, client_port is tried instead.
        this.RtpChannelRange = RTSPMessageHelper.GetFieldValue(b, "interleaved", new char[]

            {

                '='

            }, new char[]

            {

                '-'

            });

        if (this.RtpChannelRange == string.Empty)

        {

            this.RtpChannelRange = RTSPMessageHelper.GetFieldValue(b, "client_port", new char[]

                {

                    '='

                }, new char[]

                {

                    '-'

                });

            if (this.RtpChannelRange == string.Empty)

            {

                return false;

            }

        }

        // The RTCP value is read after '-' up to ';' or a line end, so interleaved=0-1 gives "1",
        // with the same client_port fallback.
        this.RtcpChannelRange = RTSPMessageHelper.GetFieldValue(b, "interleaved", new char[]

            {

                '-'

            }, new char[]

            {

                ';',

                '\n',

                '\r'

            });

        if (this.RtcpChannelRange == string.Empty)

        {

            this.RtcpChannelRange = RTSPMessageHelper.GetFieldValue(b, "client_port", new char[]

                {

                    '-'

                }, new char[]

                {

                    ';',

                    '\n',

                    '\r'

                });

            if (this.RtcpChannelRange == string.Empty)

            {

                return false;

            }

        }

        return true;

    }

    /// <summary>
    /// Uses the same lookups as ParseSessionHeaders, but stores the results in TransportInterleaved
    /// and TransportRtcpInterleaved, which the streams use for audio. For example, interleaved=2-3
    /// gives "2" and "3", and null as well as empty counts as missing.
    /// </summary>
    public override bool ParseTransport(string b, bool c)

    {

        this.TransportInterleaved = RTSPMessageHelper.GetFieldValue(b, "interleaved", new char[]

            {

                '='

            }, new char[]

            {

                '-'

            });

        if (string.IsNullOrEmpty(this.TransportInterleaved))

        {

            this.TransportInterleaved = RTSPMessageHelper.GetFieldValue(b, "client_port", new char[]

                {

                    '='

                }, new char[]

                {

                    '-'

                });

            if (string.IsNullOrEmpty(this.TransportInterleaved))

            {

                return false;

            }

        }

        this.TransportRtcpInterleaved = RTSPMessageHelper.GetFieldValue(b, "interleaved", new char[]

            {

                '-'

            }, new char[]

            {

                ';',

                '\n',

                '\r'

            });

        if (string.IsNullOrEmpty(this.TransportRtcpInterleaved))

        {

            this.TransportRtcpInterleaved = RTSPMessageHelper.GetFieldValue(b, "client_port", new char[]

                {

                    '-'

                }, new char[]

                {

                    ';',

                    '\n',

                    '\r'

                });

            if (string.IsNullOrEmpty(this.TransportRtcpInterleaved))

            {

                return false;

            }

        }

        // True is returned only when both channel values were found.
        return true;

    }

}
