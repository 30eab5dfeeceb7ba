/*
 * Parses an RTSP DESCRIBE response holding SDP into the session fields that the RTSP sessions
 * read. ParseSdp first flattens line breaks to '%' and takes Content-Base. It then searches from
 * the video media line for the payload number, track name and control URL, and, when
 * HasAudioConfig is set, for a hex config attribute that it decodes into ConfigBytes. If audio was
 * requested, it searches from the audio media line, records the payload type and control URL, and
 * packs the audio format into AudioCodecConfig. It ends by setting NegotiatedStreamType.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using EncodingFormats = Basic.Deprecated.EncodingFormats;
using TextHelper = TextParser;

public class SdpDescriptionParser2 : RtspResponseParser3
{
    /// <summary>
    /// Holds the decoded config attribute, zero-padded to at least 29 bytes; it stays null until a
    /// config is parsed.
    /// </summary>
    public byte[] ConfigBytes;

    /// <summary>
    /// Returns false only when the video payload number or a required config attribute is missing.
    /// A missing audio payload just downgrades the session to video only. int.Parse throws if the
    /// RTP/AVP value is not numeric.
    /// </summary>
    public override bool ParseSdp(string Answer, bool GetMulticastIp)
    {
        var srcAnswer = (string)Answer.Clone(); // To seek in it
        // CR and LF both become '%', the end character the line lookups below rely on, so a CRLF
        // line ending turns into two '%'.
        srcAnswer = srcAnswer.Replace("\r", "%");
        srcAnswer = srcAnswer.Replace("\n", "%");

        // Получаем Content-Base
        var serverBase = TextHelper.GetFieldValue(srcAnswer, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
        // A Content-Base header replaces the ContentBase set by the session constructor; an absent
        // or blank header leaves it as it is.
        if (!string.IsNullOrEmpty(serverBase))
        {
            this.ContentBase = serverBase;
        }

        // Получаем payload и имя трека, информацию о видео
        var rx = new Regex("m\\s?=\\s?video");
        var v = rx.Match(srcAnswer);
        // srcAnswer is replaced by what GetFieldValue returns after the matched video media line,
        // and every later lookup searches that value.
        srcAnswer = TextHelper.GetFieldValue(srcAnswer, v.Value, new[] { ' ' }, new char[0]);
        this.VideoPayloadType = TextHelper.GetFieldValue(srcAnswer, "0", new[] { ' ' }, new[] { ' ' });

        var sproVPayloadType = TextHelper.GetFieldValue(srcAnswer, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(sproVPayloadType))
        {
            this.VideoPayloadNumber = int.Parse(sproVPayloadType);
        }
        else
        {
            // Nothing further is parsed without a video payload number.
            return false;
        }

        if (this.UseTrackNames)
        {
            this.VideoTrackUrl = "track" + TextHelper.GetFieldValue(srcAnswer, "trac", new[] { 'k' }, new[] { '%', '?' });
        }

        this.VideoControlUrl = TextHelper.GetFieldValue(srcAnswer, "control", new[] { ':' }, new[] { '%' });
        // Only a control value containing "rtsp" is kept; any other value becomes empty.
        this.VideoControlUrl = this.VideoControlUrl.Contains("rtsp") ? this.VideoControlUrl : "";

        if (this.HasAudioConfig)
        {
            // The config value ends at the first ';', '%', '.', ',', space or tab.
            var configStr = TextHelper.GetFieldValue(srcAnswer, "config", new[] { '=' }, new[] { ';', '%', '.', ',', ' ', '\t' });
            if (configStr == string.Empty)
            {
                return false;
            }
            configStr = configStr.ToUpper();

            // After upper-casing, each hex digit becomes its value from 0 to 15; any other
            // character leaves 0 in its slot.
            var parseArray = new Byte[configStr.Length];
            for (int i = 0; i < configStr.Length; i++)
            {
                switch (configStr.Substring(i, 1))
                {
                    case "0":
                        parseArray[i] = 0;
                        break;
                    case "1":
                        parseArray[i] = 1;
                        break;
                    case "2":
                        parseArray[i] = 2;
                        break;
                    case "3":
                        parseArray[i] = 3;
                        break;
                    case "4":
                        parseArray[i] = 4;
                        break;
                    case "5":
                        parseArray[i] = 5;
                        break;
                    case "6":
                        parseArray[i] = 6;
                        break;
                    case "7":
                        parseArray[i] = 7;
                        break;
                    case "8":
                        parseArray[i] = 8;
                        break;
                    case "9":
                        parseArray[i] = 9;
                        break;
                    case "A":
                        parseArray[i] = 10;
                        break;
                    case "B":
                        parseArray[i] = 11;
                        break;
                    case "C":
                        parseArray[i] = 12;
                        break;
                    case "D":
                        parseArray[i] = 13;
                        break;
                    case "E":
                        parseArray[i] = 14;
                        break;
                    case "F":
                        parseArray[i] = 15;
                        break;
                }
            }

            // Digit pairs are combined high nibble first. Example: "4d0a" becomes 4, 13, 0, 10,
            // then the bytes 77 and 10, followed by 27 zero bytes to reach 29. An odd trailing
            // digit is dropped.
            var decodedArray = new Byte[Math.Max(29, parseArray.Length / 2)];
            for (int i = 0; i < Math.Min(parseArray.Length / 2, decodedArray.Length); i++)
            {
                decodedArray[i] = (byte)(parseArray[i * 2] * 16 + parseArray[i * 2 + 1]);
            }

            ConfigBytes = decodedArray;
        }

        if (this.RequestedStreamType == RtspStreamType.AudioOnly ||
            this.RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            rx = new Regex("m\\s?=\\s?audio");
            v = rx.Match(srcAnswer);

            // The audio search starts from the text that was already narrowed at the video media
            // line.
            srcAnswer = TextHelper.GetFieldValue(srcAnswer, v.Value, new[] { ' ' }, new char[0]);

            var sproAPayloadType = TextHelper.GetFieldValue(srcAnswer, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(sproAPayloadType))
            {
                this.AudioPayloadType = int.Parse(sproAPayloadType);


                if (this.UseTrackNames)
                {
                    this.AudioTrackUrl = "track" + TextHelper.GetFieldValue(srcAnswer, "trac", new[] { 'k' }, new[] { '%', '?' });
                }

                this.AudioControlUrl = TextHelper.GetFieldValue(srcAnswer, "control", new[] { ':' }, new[] { '%' });
                this.AudioControlUrl = this.AudioControlUrl.Contains("rtsp") ? this.AudioControlUrl : "";

                // Lowercasing happens after the control URLs are read, so they keep their case
                // while the format checks below compare in lower case.
                srcAnswer = srcAnswer.ToLower();

                //Получаем формат
                var audioFormatName = TextHelper.GetFieldValue(srcAnswer, "rtpmap", new[] { ' ' }, new[] { '/' });

                var ms = new MemoryStream();

                var bw = new BinaryWriter(ms);

                // This local named Encoding hides System.Text.Encoding, which is why the UTF-8
                // writes spell out the full type name.
                var Encoding = string.Empty;

                // The first matching format wins. AudioCodecConfig holds the name's character
                // count as a 4-byte little-endian int, then the name's UTF-8 bytes, then the mode
                // text for MPEG or the sample-rate text for 726. Example: l16 gives 3, 0, 0, 0
                // followed by its three letters.
                if (audioFormatName.Contains("mpeg"))
                {
                    Encoding = EncodingFormats.MPEGAudio.ToString();
                    //ищем номер конфигурации
                    var mode = TextHelper.GetFieldValue(srcAnswer, "mode", new[] { ';' }, new[] { '%' });

                    bw.Write(Encoding.Length);
                    bw.Write(UTF8Encoding.UTF8.GetBytes(Encoding));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (audioFormatName.Contains("726"))
                {
                    Encoding = EncodingFormats.ADPCM.ToString();
                    var sampleRate = TextHelper.GetFieldValue(srcAnswer, "726", new[] { '-' }, new[] { '/' });
                    bw.Write(Encoding.Length);
                    bw.Write(UTF8Encoding.UTF8.GetBytes(Encoding));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(sampleRate));
                }
                else if (audioFormatName.Contains("amr"))
                {
                    Encoding = EncodingFormats.AMR.ToString();
                    bw.Write(Encoding.Length);
                    bw.Write(UTF8Encoding.UTF8.GetBytes(Encoding));
                }
                else if (audioFormatName.Contains("l16"))
                {
                    Encoding = "l16";
                    bw.Write(Encoding.Length);
                    bw.Write(UTF8Encoding.UTF8.GetBytes(Encoding));
                }
                else
                {
                    Encoding = EncodingFormats.Undefined.ToString();
                    bw.Write(Encoding.Length);
                    bw.Write(UTF8Encoding.UTF8.GetBytes(Encoding));
                }

                // The bytes are copied out before closing, because closing the BinaryWriter also
                // closes the MemoryStream.
                this.AudioCodecConfig = new byte[ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(this.AudioCodecConfig, 0, (int)ms.Length);

                bw.Close();
                ms.Close();


                // Set to VideoAndAudio once an audio payload type is found, whichever of the two
                // audio options was requested.
                this.NegotiatedStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // With no audio payload type, the session falls back to video only and logs an
                // error, and the method still returns true.
                this.NegotiatedStreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            this.NegotiatedStreamType = RtspStreamType.VideoOnly;
        }


        return true;
    }
}
