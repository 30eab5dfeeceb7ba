using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

/// <summary>
/// Parses the DESCRIBE reply and fills payload types, control addresses, H.264 parameter sets and
/// the audio configuration, then picks FallbackTransportType from the tracks found.
/// </summary>
public class SdpDescriptionParser3 : RtspResponseParser8
{
    public SdpDescriptionParser3()
    {
        
    }
    public override bool TryLogin(string response, bool useRtpmap)
    {
 
        // A working copy is cut down step by step; response itself stays intact so later sections
        // can restart from it.
        string sdp = (string)response.Clone();

        // CR and LF both become '%' so every SDP line ends in a single character the field reader
        // can stop at; "\r\n" becomes "%%".
        sdp = sdp.Replace("\r", "%"); 
        sdp = sdp.Replace("\n", "%");


        string contentBase = SdpFieldReader.GetFieldValue(sdp,
            "Content-Base",
            new char[] { ':', ' ' },
            new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            Location = contentBase;
        }


        Regex mediaRegex = null;
        Match mediaMatch = null;

        if (TransportType == NetworkStreamType.VideoOnly || 
            TransportType == NetworkStreamType.VideoAndAudio ||
            TransportType == NetworkStreamType.VideoAndMetadata ||
            TransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // Tolerates one optional space around '=', as in "m=video" or "m = video"; the rest of
            // the copy from that point becomes the search area.
            mediaRegex = new Regex(@"m\s?=\s?video");
            mediaMatch = mediaRegex.Match(sdp);
            sdp = SdpFieldReader.GetFieldValue(sdp,
                mediaMatch.Value,
                new char[] { ' ' },
                new char[] { });

            ServerName = SdpFieldReader.GetFieldValue(response,
                "0",
                new char[] { ' ' },
                new char[] { ' ' });


            if (!useRtpmap)
            {
                string videoPayload = SdpFieldReader.GetFieldValue(sdp,
               "RTP/AVP",
               new char[] { ' ' },
               new char[] { '%', '?', ' ' });

                if (!string.IsNullOrEmpty(videoPayload))
                {
                    // Throws FormatException on a non-numeric value; only an empty value returns
                    // false.
                    PayloadTypeVideo = int.Parse(videoPayload);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                string rtpmapValue = SdpFieldReader.GetFieldValue(sdp,
                    "rtpmap",
                    new char[] { ':' },
                    new char[] { ' ','H' });

                // Here an empty or non-numeric rtpmap value throws instead of returning false.
                PayloadTypeVideo = int.Parse(rtpmapValue);
            }

            if (UseTrackIds)
            {
                Path = "track" + SdpFieldReader.GetFieldValue(sdp,
                "trac",
                new char[] { 'k' },
                new char[] { '%', '?' });
                // Nothing followed "track", so the camera names its control with videoID instead.
                if (Path == "track")
                {
                    Path = "videoID=" + SdpFieldReader.GetFieldValue(sdp,
                        "videoID",
                        new char[] { '=' },
                        new char[] { '%', '?' });
                }
            }

            UserAgent = SdpFieldReader.GetFieldValue(sdp,
               "control",
               new char[] { ':' },
               new char[] { '%' });

            // Only absolute rtsp control URLs are kept; relative ones are dropped.
            UserAgent = UserAgent.Contains("rtsp") ? UserAgent : "";

            
            
                //H264 info

            string parameterSets = "";
            string sps = "";
            string pps = "";

            parameterSets = SdpFieldReader.GetFieldValue(sdp,
                    "sprop-parameter-sets",
                    new char[] { '=' },
                    new char[] { '%', '?', ' ', ';' });

            // SPS and PPS are split only when AutoReconnect is set; otherwise both stay empty and
            // the config bytes hold just the start code.
            if (AutoReconnect)
            {
                string[] parameterSetParts = parameterSets.Split(',');
                // A single set fills only SPS; entries past the second are ignored.
                if (parameterSetParts.Length < 2)
                {
                    sps = parameterSetParts[0];
                }
                else
                {
                    sps = parameterSetParts[0];
                    pps = parameterSetParts[1];
                }
            }

            byte[] frameStart = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);
            // SPS with the H.264 start code prepended, e.g. start code + decoded "Z0IA..." bytes.
            VideoConfigBytes = Enumerable.ToArray<byte>(ByteArrayJoiner.Concat2(
                frameStart, Base64Converter.Decode(sps)));

            // The PPS is stored in AudioConfigBytes, not in a video field.
            AudioConfigBytes = Enumerable.ToArray<byte>(ByteArrayJoiner.Concat2(
                frameStart, Base64Converter.Decode(pps)));


            // Reset clears every flag, so the video section has to run before audio and metadata
            // set theirs.
            Options.Reset();
            Options.HasVideo = true;

            
        }

        if (TransportType == NetworkStreamType.AudioOnly ||
            TransportType == NetworkStreamType.VideoAndAudio ||
            TransportType == NetworkStreamType.VideoaAndAudioAndMetadata )
        {

            // Restarts from the full reply because sdp was cut to the video section above.
            sdp = (string)response.Clone();
            sdp = sdp.Replace("\r", "%");
            sdp = sdp.Replace("\n", "%");


            mediaRegex = new Regex(@"m\s?=\s?audio");
            mediaMatch = mediaRegex.Match(sdp);

            // An empty match means no audio line, so audio is marked absent rather than parsed.
            if (!string.IsNullOrEmpty(mediaMatch.Value))
            {
                sdp = SdpFieldReader.GetFieldValue(sdp,
              mediaMatch.Value,
              new char[] { ' ' },
              new char[] { });

                string audioPayload = SdpFieldReader.GetFieldValue(sdp,
                "RTP/AVP",
                new char[] { ' ' },
                new char[] { '%', '?', ' ' });
                
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    PayloadTypeAudio = Int32.Parse(audioPayload);

                    if (UseTrackIds)
                    {
                        Query = "track" + SdpFieldReader.GetFieldValue(sdp,
                        "trac",
                        new char[] { 'k' },
                        new char[] { '%', '?' });
                        if(Query == "track")
                        {
                            Query = "audioID=" + SdpFieldReader.GetFieldValue(sdp,
                            "audioID",
                            new char[] { '=' },
                            new char[] { '%', '?' });
                        }
                    }

                    Referer = SdpFieldReader.GetFieldValue(sdp,
                   "control",
                   new char[] { ':' },
                   new char[] { '%' });

                    Referer = Referer.Contains("rtsp") ? Referer : "";

                    string lowerSdp = sdp.ToLower();

                    // Lower-cased so codec tests are case-insensitive; the name lies between the
                    // space after rtpmap and the '/', e.g. "pcmu" from "rtpmap:0 PCMU/8000".
                    string codecName = SdpFieldReader.GetFieldValue(lowerSdp,
                        "rtpmap",
                        new char[] { ' ' },
                        new char[] { '/' });

                    System.IO.MemoryStream configStream = new System.IO.MemoryStream();
                    System.IO.BinaryWriter configWriter = new System.IO.BinaryWriter(configStream);

                    string formatName = string.Empty;

                    if (codecName.Contains("mpeg"))
                    {
                        formatName = EncodingFormats.AAC_LD.ToString();

                        string mode = SdpFieldReader.GetFieldValue(lowerSdp,
                        "mode",
                        new char[] { ';' },
                        new char[] { '%' });

                        // Layout is a 4-byte int character count, the UTF-8 name, then an optional
                        // codec parameter without a length prefix; e.g. "AMR_NB" gives 4 + 6 = 10
                        // bytes.
                        configWriter.Write(formatName.Length);
                        configWriter.Write(Encoding.UTF8.GetBytes(formatName));
                        configWriter.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (codecName.Contains("726"))
                    {
                        formatName = EncodingFormats.G726_32.ToString();

                        // Bitrate text after "726-", e.g. "32" from "g726-32/8000".
                        string bitrate = SdpFieldReader.GetFieldValue(lowerSdp,
                        "726",
                        new char[] { '-' },
                        new char[] { '/' });

                        configWriter.Write(formatName.Length);
                        configWriter.Write(Encoding.UTF8.GetBytes(formatName));
                        configWriter.Write(Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (codecName.Contains("amr"))
                    {
                        formatName = EncodingFormats.AMR_NB.ToString();

                        configWriter.Write(formatName.Length);
                        configWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else if (codecName.Contains("pcma"))
                    {
                        formatName = EncodingFormats.G711_Alaw.ToString();

                        configWriter.Write(formatName.Length);
                        configWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else if (codecName.Contains("pcmu"))
                    {
                        formatName = EncodingFormats.G711_Ulaw.ToString();

                        configWriter.Write(formatName.Length);
                        configWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }
                    else
                    {
                        Logger.Log("Macroscop не поддерживает тип кодека " + codecName);
                        formatName = EncodingFormats.Unknown.ToString(); //0

                        configWriter.Write(formatName.Length);
                        configWriter.Write(Encoding.UTF8.GetBytes(formatName));
                    }

                    // Copied out before the writer is closed, since closing the writer also closes
                    // the stream.
                    KeyFrameHeader = new byte[configStream.Length];
                    configStream.Seek(0, SeekOrigin.Begin);
                    configStream.Read(KeyFrameHeader, 0, (int)configStream.Length);
                    configWriter.Close();
                    configStream.Close();

                    Options.HasAudio = true;
                }
                else
                {
                    Options.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Options.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
            
        }

        if (TransportType == NetworkStreamType.MetadataOnly ||
            TransportType == NetworkStreamType.VideoAndMetadata ||
            TransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // The metadata section is found after the audio line, so metadata is assumed to come
            // after audio; the extra "m=" cut then moves to the next media line.
            mediaRegex = new Regex(@"m\s?=\s?audio");
            mediaMatch = mediaRegex.Match(sdp);
            sdp = SdpFieldReader.GetFieldValue(sdp,
                mediaMatch.Value,
                new char[] { ' ' },
                new char[] { });
            sdp = SdpFieldReader.GetFieldValue(sdp,
                "m=",
                new char[] { ' ' },
                new char[] {  });

            string metadataPayload = SdpFieldReader.GetFieldValue(sdp,
                "RTP/AVP",
                new char[] { ' ' },
                new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                PayloadTypeMetadata = Int32.Parse(metadataPayload);

                if (UseTrackIds)
                {
                    Token = "track" + SdpFieldReader.GetFieldValue(sdp,
                    "trac",
                    new char[] { 'k' },
                    new char[] { '%', '?' });
                }
                CustomHeader = SdpFieldReader.GetFieldValue(sdp,
               "control",
               new char[] { ':' },
               new char[] { '%' });

                CustomHeader = CustomHeader.Contains("rtsp") ? CustomHeader : "";
                Options.IsPending = true;
            }
            else
            {
                Options.IsPending = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        // VideoOnly clears audio and metadata flags even if earlier sections had set them.
        if (TransportType == NetworkStreamType.VideoOnly )
        {
            Options.HasAudio = false;
            Options.IsPending = false;
        }

        // Flags map to the matching stream type; with no track found FallbackTransportType keeps
        // its previous value.
        if (Options.HasVideo && Options.HasAudio && Options.IsPending)
        {
            FallbackTransportType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Options.HasVideo && Options.HasAudio && !Options.IsPending)
        {
            FallbackTransportType = NetworkStreamType.VideoAndAudio;
        }
        else if (Options.HasVideo && !Options.HasAudio && Options.IsPending)
        {
            FallbackTransportType = NetworkStreamType.VideoAndMetadata;
        }
        else if (Options.HasVideo && !Options.HasAudio && !Options.IsPending)
        {
            FallbackTransportType = NetworkStreamType.VideoOnly;
        }
        else if (!Options.HasVideo && !Options.HasAudio && Options.IsPending)
        {
            FallbackTransportType = NetworkStreamType.MetadataOnly;
        }
        else if (!Options.HasVideo && Options.HasAudio && !Options.IsPending)
        {
            FallbackTransportType = NetworkStreamType.AudioOnly;
        }

        // Always true once video parsing succeeds; missing audio or metadata is only logged.
        return true;
    }
}
