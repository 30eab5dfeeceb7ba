/*
 * Parses an SDP description given as text to fill the stream settings. It reads Content-Base into
 * Location, then the video media line's payload type, control URL and optional track path, then
 * the audio and metadata sections depending on TransportType. CR and LF are turned into '%' so
 * every field lookup can end at '%' on one line. For audio it also encodes the detected codec into
 * KeyFrameHeader, and the Options flags collected along the way decide FallbackTransportType.
 * TryLogin returns false only when no video payload type is found, and int.Parse throws on a
 * non-numeric payload value.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

public class SdpDescriptionParser : SdpMediaParser5
{
    public override bool TryLogin(string message, bool isMetadatTrackEnabled)
    {
        // This is a working copy, because the audio section is later searched again from the start
        // of the original message.
        string validMessage = (string)message.Clone();

        // склеим сообщение в одну строку
        validMessage = validMessage.Replace("\r", "%");
        validMessage = validMessage.Replace("\n", "%");

        string payloadAudio;


        // Получаем Content-Base

        string base_url = StringsManipulationKit.GetFieldValue(validMessage, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();

        if (!string.IsNullOrEmpty(base_url))
            Location = base_url;

        // The pattern allows optional whitespace around '=' so that both m=video and m = video
        // match, and the text is then cut to start at this media line.
        Regex tmpRegex = new Regex(@"m\s?=\s?video");
        Match tmpMatch = tmpRegex.Match(validMessage);

        validMessage = StringsManipulationKit.GetFieldValue(validMessage, tmpMatch.Value, new char[] { ' ' }, new char[] { });

        ServerName = StringsManipulationKit.GetFieldValue(validMessage, "0", new char[] { ' ' }, new char[] { ' ' });

        // найдем, какой формат имеет видеопоток

        string vPayload = StringsManipulationKit.GetFieldValue(validMessage, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        // The value checked here is the token after RTP/AVP, cut at '%', '?' or a space, so an
        // m-line ending in RTP/AVP 96 gives 96.
        if (!String.IsNullOrEmpty(vPayload))
        {
            PayloadTypeVideo = int.Parse(vPayload);
        }
        else
            return false;


        // The track name is rebuilt by putting track in front of what follows trac and its k, so
        // a=control:trackID=1 would give trackID=1. When nothing follows, Path is exactly track
        // and the videoID= form is tried instead.
        if (axis304)
        {
            Path = "track" + StringsManipulationKit.GetFieldValue(validMessage, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            if (Path == "track")
            {
                Path = "videoID=" + StringsManipulationKit.GetFieldValue(validMessage, "videoID", new char[] { '=' }, new char[] { '%', '?' });
            }
        }


        UserAgent = StringsManipulationKit.GetFieldValue(validMessage, "control", new char[] { ':' }, new char[] { '%' });
        // Only a control value containing rtsp is kept, so a relative value such as trackID=1
        // becomes an empty string.
        UserAgent = UserAgent.Contains("rtsp") ? UserAgent : "";

        // Reaching this point means a video payload type was parsed, so HasVideo is set right
        // after clearing the flags.
        Options.Reset();
        Options.HasVideo = true;
        if (TransportType == NetworkStreamType.AudioOnly || TransportType == NetworkStreamType.VideoAndAudio || TransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // The message is rebuilt from the original because validMessage now starts at the
            // video line, and the audio line may come before it.
            validMessage = (string)message.Clone();
            validMessage = validMessage.Replace("\r", "%");
            validMessage = validMessage.Replace("\n", "%");

            tmpRegex = new Regex(@"m\s?=\s?audio");
            tmpMatch = tmpRegex.Match(validMessage);

            if (!string.IsNullOrEmpty(tmpMatch.Value))
            {
                validMessage = StringsManipulationKit.GetFieldValue(validMessage, tmpMatch.Value, new char[] { ' ' }, new char[] { });

                payloadAudio = StringsManipulationKit.GetFieldValue(validMessage, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

                if (!string.IsNullOrEmpty(payloadAudio))
                {
                    PayloadTypeAudio = int.Parse(payloadAudio);
                    if (axis304)
                    {
                        Query = ("track" + StringsManipulationKit.GetFieldValue(validMessage, "trac", new char[] { 'k' }, new char[] { '%', '?' }));
                        if (Query == "track")
                        {
                            Query = "audioID=" + StringsManipulationKit.GetFieldValue(validMessage, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
                    }

                    Referer = StringsManipulationKit.GetFieldValue(validMessage, "control", new char[] { ':' }, new char[] { '%' });
                    Referer = Referer.Contains("rtsp") ? Referer : "";

                    // определяем кодек
                    string lowerMessage = validMessage.ToLower();
                    // The codec name is the lower-cased rtpmap text between a space and the first
                    // '/', so a=rtpmap:97 MPEG4-GENERIC/16000 yields mpeg4-generic and selects
                    // AAC.
                    String type = StringsManipulationKit.GetFieldValue(lowerMessage, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);
                    string str = String.Empty;

                    // The substring checks run in this order and the first hit wins.
                    if (type.Contains("mpeg"))
                    {
                        str = EncodingFormats.AAC.ToString();
                        string arg = StringsManipulationKit.GetFieldValue(lowerMessage, "mode", new char[] { ';' }, new char[] { '%' });

                        // BinaryWriter writes the name's character count as a 4-byte little-endian
                        // int, then the UTF-8 name. The AAC mode text follows with no length
                        // prefix, so a reader has to take everything after the name as the
                        // argument.
                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                        bw.Write(Encoding.UTF8.GetBytes(arg));
                    }
                    else if (type.Contains("726"))
                    {
                        str = EncodingFormats.G726.ToString();
                        // For a rtpmap such as g726-32/8000, the text between '-' and '/' would be
                        // 32, and it is written after the name in the same way as the AAC mode.
                        string rate = StringsManipulationKit.GetFieldValue(lowerMessage, "726", new char[] { '-' }, new char[] { '/' });

                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                        bw.Write(Encoding.UTF8.GetBytes(rate));
                    }
                    else if (type.Contains("amr"))
                    {
                        str = EncodingFormats.AMR.ToString();

                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                    }
                    else if (type.Contains("g7231"))
                    {
                        str = EncodingFormats.G7231.ToString();

                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                    }
                    else if (type.Contains("pcma"))
                    {
                        str = EncodingFormats.Alaw.ToString();

                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                    }
                    else if (type.Contains("pcmu"))
                    {
                        str = EncodingFormats.Ualaw.ToString();

                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                    }
                    else
                    {
                        // Unrecognised codecs are still written as Unknown and still set HasAudio
                        // below.
                        Logger.Log("Macroscop не поддерживает тип кодека " + type);
                        str = EncodingFormats.Unknown.ToString();

                        bw.Write(str.Length);
                        bw.Write(Encoding.UTF8.GetBytes(str));
                    }
                    // The header bytes are copied out of the stream before the writer and the
                    // stream are closed.
                    KeyFrameHeader = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(KeyFrameHeader, 0, (int)ms.Length);

                    bw.Close();
                    ms.Close();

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
                // A missing audio media line and a missing audio payload type both clear HasAudio
                // and log the same error.
                Options.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        if (TransportType == NetworkStreamType.MetadataOnly || TransportType == NetworkStreamType.VideoAndMetadata || TransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // validMessage still holds whatever the earlier steps left, which is the video
            // section, the whole message or the audio section. It is cut at the audio media line
            // and then at the following m=, so the RTP/AVP value read next comes from the media
            // section after that.
            tmpRegex = new Regex(@"m\s?=\s?audio");
            tmpMatch = tmpRegex.Match(validMessage);
            validMessage = StringsManipulationKit.GetFieldValue(validMessage, tmpMatch.Value, new char[] { ' ' }, new char[] { });

            validMessage = StringsManipulationKit.GetFieldValue(validMessage, "m=", new char[] { ' ' }, new char[] { });

            string mPayload = StringsManipulationKit.GetFieldValue(validMessage, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (string.IsNullOrEmpty(mPayload))
            {
                Options.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
            else
            {
                PayloadTypeMetadata = int.Parse(mPayload);
                if (axis304)
                {
                    Token = ("track" + StringsManipulationKit.GetFieldValue(validMessage, "trac", new char[] { 'k' }, new char[] { '%', '?' }));
                }

                CustomHeader = StringsManipulationKit.GetFieldValue(validMessage, "control", new char[] { ':' }, new char[] { '%' });
                // Metadata follows the same control rule as video and audio, keeping only a value
                // that contains rtsp.
                CustomHeader = CustomHeader.Contains("rtsp") ? CustomHeader : "";
                Options.HasMetadata = true;
            }
        }
        // Clearing both optional flags here makes the mapping below produce VideoOnly.
        if (TransportType == NetworkStreamType.VideoOnly)
        {
            Options.HasAudio = false;
            Options.HasMetadata = false;
        }
        // FallbackTransportType mirrors the flag combination, so video and audio found without
        // metadata gives VideoAndAudio. Combinations not listed, such as no flags set, leave it
        // unchanged.
        if (Options.HasVideo && Options.HasAudio && Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Options.HasVideo && Options.HasAudio && !Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoAndAudio;
        }
        else if (Options.HasVideo && !Options.HasAudio && Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoAndMetadata;
        }
        else if (Options.HasVideo && !Options.HasAudio && !Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoOnly;
        }
        else if (!Options.HasVideo && !Options.HasAudio && Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.MetadataOnly;
        }
        else if (!Options.HasVideo && Options.HasAudio && !Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.AudioOnly;
        }
        return true;
    }
}
