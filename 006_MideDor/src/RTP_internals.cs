/*
 * Connects an RTSP session's responses to a parser state object, then builds RTP channels from
 * what that state found and starts receiving. RtpOverTcpSession3 copies its settings into
 * RtspMethods. Each Handle*Response override runs the base handler first and then the matching
 * Parse* call on RtspMethods. Start reads DetectedStreamType, so the describe step must have run
 * before it. SdpTrackParser2 reads an SDP answer and fills payload types, track ids, control URLs,
 * H.264 parameter sets, an audio config blob and stream flags, then derives DetectedStreamType
 * from those flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Basic;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
public class RtpOverTcpSession3:RtpOverTcpSession {
    public RtpOverTcpSession3(string login,string password,NetworkStreamType streamType,string host,int port,string path,bool useTcp,bool useDigest,bool keepAlive,bool sendOptions,bool includeTrackId,bool hasConfig,bool reconnect):base(login,password,streamType,host,port,path,useTcp,useDigest,keepAlive,sendOptions,includeTrackId,hasConfig,reconnect) {
        RtspMethods=new RtspSessionState();
        RtspMethods.IsAuthorized=false;
        RtspMethods.Login=login;
        RtspMethods.Password=password;
        RtspMethods.UseDigest=useDigest;
        RtspMethods.SendOptions=sendOptions;
        RtspMethods.HasConfig=hasConfig;
        RtspMethods.RequestedStreamType=streamType;
        RtspMethods.KeepAlive=keepAlive;
        RtspMethods.StreamFlags=default(RtspAuthentication);
        RtspMethods.IncludeTrackId=includeTrackId;
        RtspMethods.ContentBase=string.Format("rtsp://{0}:{1}{2}",host,port,Path);
    }
    /// <summary>
    /// Returns exactly what the base handler returns; nothing extra is parsed for OPTIONS.
    /// </summary>
    protected override bool HandleOptionsResponse(string response) {
        if(!base.HandleOptionsResponse(response))
            return false;
        return true;
    }
    /// <summary>
    /// A false result from the base handler stops here, so RtspMethods is only updated for
    /// responses the base accepted. False is passed as the second argument of the parse call.
    /// </summary>
    protected override bool HandleDescribeResponse(string response) {
        if(!base.HandleDescribeResponse(response))
            return false;
        return RtspMethods.ParseDescribeResponse(response,false);
    }
    /// <summary>
    /// Same pattern as describe: base check first, then ParseSetupResponse with false.
    /// </summary>
    protected override bool HandleSetupResponse(string response) {
        if(!base.HandleSetupResponse(response))
            return false;
        return RtspMethods.ParseSetupResponse(response,false);
    }
    protected override bool HandlePlayResponse(string response) {
        if(!base.HandlePlayResponse(response))
            return false;
        return RtspMethods.ParsePlayResponse(response,false);
    }
    protected override bool HandleTeardownResponse(string response) {
        if(!base.HandleTeardownResponse(response))
            return false;
        return RtspMethods.ParseTeardownResponse(response,false);
    }
    /// <summary>
    /// Builds up to three channels from DetectedStreamType. Each channel pairs an RTP and an RTCP
    /// channel number with a payload type and a callback, and every channel also gets onPacket.
    /// MetadataOnly matches none of the three conditions, so it builds no channel and ends in the
    /// exception.
    /// </summary>
    public override void Start(Action<byte[],bool> onVideoData,Action<byte[],bool> onAudioData,Action<byte[],bool> onMetadata,Action<byte[]> onPacket) {
        List<RtpChannel3> channels=new List<RtpChannel3>();
        if(RtspMethods.DetectedStreamType==NetworkStreamType.VideoAndAudio||RtspMethods.DetectedStreamType==NetworkStreamType.VideoOnly||RtspMethods.DetectedStreamType==NetworkStreamType.VideoaAndAudioAndMetadata||RtspMethods.DetectedStreamType==NetworkStreamType.VideoAndMetadata) {
            // Convert.ToByte throws OverflowException for channel numbers outside 0 to 255.
            RtpChannel3 videoChannel=new RtpChannel3(Convert.ToByte(RtspMethods.VideoRtpChannel),Convert.ToByte(RtspMethods.VideoRtcpChannel),RtspMethods.VideoPayloadType,null,false,onVideoData,onPacket);
            channels.Add(videoChannel);
        }
        if(RtspMethods.DetectedStreamType==NetworkStreamType.VideoAndAudio||RtspMethods.DetectedStreamType==NetworkStreamType.AudioOnly||RtspMethods.DetectedStreamType==NetworkStreamType.VideoaAndAudioAndMetadata) {
            RtpChannel3 audioChannel=new RtpChannel3(Convert.ToByte(RtspMethods.AudioRtpChannel),Convert.ToByte(RtspMethods.AudioRtcpChannel),RtspMethods.AudioPayloadType,null,false,onAudioData,onPacket);
            channels.Add(audioChannel);
        }
        if(RtspMethods.DetectedStreamType==NetworkStreamType.VideoaAndAudioAndMetadata||RtspMethods.DetectedStreamType==NetworkStreamType.VideoAndMetadata) {
            RtpChannel3 metadataChannel=new RtpChannel3(Convert.ToByte(RtspMethods.MetadataRtpChannel),Convert.ToByte(RtspMethods.MetadataRtcpChannel),RtspMethods.MetadataPayloadType,null,false,onMetadata,onPacket);
            channels.Add(metadataChannel);
        }
        if(channels.Count>0) {
            // The same connection stream is passed as both stream arguments, and one receiver
            // serves all channels.
            RtpReceiver3 receiver=new RtpReceiver3(RtspConnection2.GetStream(),RtspConnection2.GetStream(),channels,RtspMethods);
            receiver.Start();
        } else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
public class SdpTrackParser2:RtspResponseParser3 {
    public SdpTrackParser2() {
    }
    /// <summary>
    /// Fills stream fields section by section for each media kind that RequestedStreamType asks
    /// for, then picks DetectedStreamType from the flags. It returns false only when the video
    /// RTP/AVP payload is missing, and only when useRtpmap is false; a missing audio or metadata
    /// payload only logs a warning.
    /// </summary>
    public override bool ParseDescribeResponse(string response,bool useRtpmap) {
        string sdp=(string)response.Clone();
        // CR and LF both become '%', so that character can serve as the end delimiter in the
        // lookups below; a "\r\n" line ending turns into "%%".
        sdp=sdp.Replace("\r","%");
        sdp=sdp.Replace("\n","%");
        string videoPayload;
        string audioPayload;
        string metadataPayload;
        // When the answer has no Content-Base value, the ContentBase set in the constructor is
        // kept.
        string contentBase=ConfigParser.ExtractValue(sdp,"Content-Base",new char[]{':',' '},new char[]{'%'}).Trim();
        if(!string.IsNullOrEmpty(contentBase))
            ContentBase=contentBase;
        Regex regex=null;
        Match match=null;
        if(RequestedStreamType==NetworkStreamType.VideoOnly||RequestedStreamType==NetworkStreamType.VideoAndAudio||RequestedStreamType==NetworkStreamType.VideoAndMetadata||RequestedStreamType==NetworkStreamType.VideoaAndAudioAndMetadata) {
            regex=new Regex("m\\s?=\\s?video");
            match=regex.Match(sdp);
            // From here on, sdp holds what ConfigParser.ExtractValue returns for the matched
            // "m=video" text. Later video keys are searched in that result, not in the whole
            // answer.
            sdp=ConfigParser.ExtractValue(sdp,match.Value,new char[]{' '},new char[0]);
            PayloadTypeText=ConfigParser.ExtractValue(response,"0",new char[]{' '},new char[]{' '});
            // With useRtpmap false, the payload number comes after "RTP/AVP" on the media line;
            // otherwise it comes from the rtpmap attribute. int.Parse throws if the extracted text
            // is not a number.
            if(!useRtpmap) {
                videoPayload=ConfigParser.ExtractValue(sdp,"RTP/AVP",new char[]{' '},new char[]{'%','?',' '});
                if(!string.IsNullOrEmpty(videoPayload))
                    VideoPayloadType=int.Parse(videoPayload);
                else
                    return false;
            } else
                VideoPayloadType=int.Parse(ConfigParser.ExtractValue(sdp,"rtpmap",new char[]{':'},new char[]{' ','H'}));
            if(IncludeTrackId) {
                // If the extraction returns "ID=1", the id becomes "trackID=1". An empty
                // extraction leaves just "track", which switches to the "videoID=" form.
                VideoTrackId="track"+ConfigParser.ExtractValue(sdp,"trac",new char[]{'k'},new char[]{'%','?'});
                if(VideoTrackId=="track")
                    VideoTrackId="videoID="+ConfigParser.ExtractValue(sdp,"videoID",new char[]{'='},new char[]{'%','?'});
            }
            VideoControlUrl=ConfigParser.ExtractValue(sdp,"control",new char[]{':'},new char[]{'%'});
            // Control values that do not contain "rtsp" are replaced with an empty string, so only
            // absolute URLs are kept.
            VideoControlUrl=VideoControlUrl.Contains("rtsp")?VideoControlUrl:"";
            string spropSets="";
            string sps="";
            string pps="";
            spropSets=ConfigParser.ExtractValue(sdp,"sprop-parameter-sets",new char[]{'='},new char[]{'%','?',' ',';'});
            byte[] startCode;
            if(HasConfig) {
                // The comma-separated list gives SPS first and PPS second, so "A,B" gives sps "A"
                // and pps "B". Parts after the second are ignored, and a single part leaves pps
                // empty. With HasConfig false, both stay empty.
                string[] parts=spropSets.Split(new char[]{','});
                if(parts.Length<2)
                    sps=parts[0];
                else {
                    sps=parts[0];
                    pps=parts[1];
                }
            }
            // The same H.264 start code goes in front of both decoded parameter sets, so each
            // array can be fed to a decoder as a complete NAL unit.
            startCode=FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264a);
            SpropSpsBytes=ByteArrayHelper.Combine(startCode,Base64Decoder.Decode(sps)).ToArray();
            SpropPpsBytes=ByteArrayHelper.Combine(startCode,Base64Decoder.Decode(pps)).ToArray();
            // Flags are reset only in the video section. Audio-only or metadata-only requests keep
            // whatever flags were set before.
            StreamFlags.Reset();
            StreamFlags.HasVideo=true;
        }
        if(RequestedStreamType==NetworkStreamType.AudioOnly||RequestedStreamType==NetworkStreamType.VideoAndAudio||RequestedStreamType==NetworkStreamType.VideoaAndAudioAndMetadata) {
            // sdp is rebuilt from the full response because the video section narrowed it to the
            // video part.
            sdp=(string)response.Clone();
            sdp=sdp.Replace("\r","%");
            sdp=sdp.Replace("\n","%");
            regex=new Regex("m\\s?=\\s?audio");
            match=regex.Match(sdp);
            // An empty match means the answer has no audio media line; HasAudio is then cleared
            // and a warning is logged.
            if(!string.IsNullOrEmpty(match.Value)) {
                sdp=ConfigParser.ExtractValue(sdp,match.Value,new char[]{' '},new char[0]);
                audioPayload=ConfigParser.ExtractValue(sdp,"RTP/AVP",new char[]{' '},new char[]{'%','?',' '});
                if(!string.IsNullOrEmpty(audioPayload)) {
                    AudioPayloadType=int.Parse(audioPayload);
                    if(IncludeTrackId) {
                        AudioTrackId="track"+ConfigParser.ExtractValue(sdp,"trac",new char[]{'k'},new char[]{'%','?'});
                        if(AudioTrackId=="track")
                            AudioTrackId="audioID="+ConfigParser.ExtractValue(sdp,"audioID",new char[]{'='},new char[]{'%','?'});
                    }
                    AudioControlUrl=ConfigParser.ExtractValue(sdp,"control",new char[]{':'},new char[]{'%'});
                    AudioControlUrl=AudioControlUrl.Contains("rtsp")?AudioControlUrl:"";
                    // The codec name is read from a lowercased copy, so the checks below compare
                    // against lowercase text. The first matching branch wins, in the order mpeg,
                    // 726, amr, pcma, pcmu.
                    string lowerSdp=sdp.ToLower();
                    string codecName=ConfigParser.ExtractValue(lowerSdp,"rtpmap",new char[]{' '},new char[]{'/'});
                    MemoryStream stream=new MemoryStream();
                    BinaryWriter writer=new BinaryWriter(stream);
                    string formatName=string.Empty;
                    if(codecName.Contains("mpeg")) {
                        formatName=Basic.Deprecated.EncodingFormats.MPEG4_GEN.ToString();
                        string mode=ConfigParser.ExtractValue(lowerSdp,"mode",new char[]{';'},new char[]{'%'});
                        // Layout: a 4-byte length from BinaryWriter.Write(int), the format name
                        // bytes, then for MPEG4 the mode text and for G.726 the bitrate text, with
                        // no length of their own. For PCMA this gives 04 00 00 00 followed by
                        // "PCMA", 8 bytes in all. The length counts chars, which equals the byte
                        // count for ASCII names.
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }else if(codecName.Contains("726")) {
                        formatName=Basic.Deprecated.EncodingFormats.G726_16.ToString();
                        string bitrate=ConfigParser.ExtractValue(lowerSdp,"726",new char[]{'-'},new char[]{'/'});
                        writer.Write(formatName.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(formatName));
                        writer.Write((System.Text.Encoding.UTF8.GetBytes(bitrate)));
                    }else if(codecName.Contains("amr")) {
                        formatName=Basic.Deprecated.EncodingFormats.FFMPEG_CUSTOM.ToString();
                        writer.Write(formatName.Length);
                        writer.Write((System.Text.Encoding.UTF8.GetBytes(formatName)));
                    }else if(codecName.Contains("pcma")) {
                        formatName=Basic.Deprecated.EncodingFormats.PCMA.ToString();
                        writer.Write(formatName.Length);
                        writer.Write((System.Text.Encoding.UTF8.GetBytes(formatName)));
                    }else if(codecName.Contains("pcmu")) {
                        formatName=Basic.Deprecated.EncodingFormats.PCMU.ToString();
                        writer.Write(formatName.Length);
                        writer.Write((System.Text.Encoding.UTF8.GetBytes(formatName)));
                    }else {
                        // Unknown codecs are logged and still get the DEFAULT format name, so
                        // AudioConfigBytes is always filled once an audio payload exists.
                        Logger.Error("LtvGorizont не поддерживает тип кодека "+codecName);
                        formatName=Basic.Deprecated.EncodingFormats.DEFAULT.ToString();
                        writer.Write(formatName.Length);
                        writer.Write((System.Text.Encoding.UTF8.GetBytes(formatName)));
                    }
                    // The whole stream is copied out before the writer and stream are closed.
                    AudioConfigBytes=new byte[(int)stream.Length];
                    stream.Seek(0,System.IO.SeekOrigin.Begin);
                    stream.Read(AudioConfigBytes,0,(int)stream.Length);
                    writer.Close();
                    stream.Close();
                    StreamFlags.HasAudio=true;
                }else {
                    StreamFlags.HasAudio=false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }else {
                StreamFlags.HasAudio=false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        if(RequestedStreamType==NetworkStreamType.MetadataOnly||RequestedStreamType==NetworkStreamType.VideoAndMetadata||RequestedStreamType==NetworkStreamType.VideoaAndAudioAndMetadata) {
            regex=new Regex("m\\s?=\\s?audio");
            match=regex.Match(sdp);
            // This section starts from whatever sdp holds after the previous sections. It narrows
            // after the audio match and then after the next "m=" before looking for RTP/AVP.
            sdp=ConfigParser.ExtractValue(sdp,match.Value,new char[]{' '},new char[0]);
            sdp=ConfigParser.ExtractValue(sdp,"m=",new char[]{' '},new char[0]);
            metadataPayload=ConfigParser.ExtractValue(sdp,"RTP/AVP",new char[]{' '},new char[]{'%','?',' '});
            if(!string.IsNullOrEmpty(metadataPayload)) {
                MetadataPayloadType=int.Parse(metadataPayload);
                if(IncludeTrackId)
                    MetadataTrackId="track"+ConfigParser.ExtractValue(sdp,"trac",new char[]{'k'},new char[]{'%','?'});
                MetadataControlUrl=ConfigParser.ExtractValue(sdp,"control",new char[]{':'},new char[]{'%'});
                MetadataControlUrl=MetadataControlUrl.Contains("rtsp")?MetadataControlUrl:"";
                StreamFlags.HasMetadata=true;
            }else {
                StreamFlags.HasMetadata=false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        // A VideoOnly request clears audio and metadata flags, even ones kept from an earlier
        // parse.
        if(RequestedStreamType==NetworkStreamType.VideoOnly) {
            StreamFlags.HasAudio=false;
            StreamFlags.HasMetadata=false;
        }
        // Maps the flag combination to DetectedStreamType. Video plus metadata gives
        // VideoAndMetadata. Combinations not listed, such as no flags or audio with metadata and
        // no video, leave DetectedStreamType unchanged.
        if(StreamFlags.HasVideo&&StreamFlags.HasAudio&&StreamFlags.HasMetadata)
            DetectedStreamType=NetworkStreamType.VideoaAndAudioAndMetadata;
        else if(StreamFlags.HasVideo&&StreamFlags.HasAudio&&!StreamFlags.HasMetadata)
            DetectedStreamType=NetworkStreamType.VideoAndAudio;
        else if(StreamFlags.HasVideo&&!StreamFlags.HasAudio&&StreamFlags.HasMetadata)
            DetectedStreamType=NetworkStreamType.VideoAndMetadata;
        else if(StreamFlags.HasVideo&&!StreamFlags.HasAudio&&!StreamFlags.HasMetadata)
            DetectedStreamType=NetworkStreamType.VideoOnly;
        else if(!StreamFlags.HasVideo&&!StreamFlags.HasAudio&&StreamFlags.HasMetadata)
            DetectedStreamType=NetworkStreamType.MetadataOnly;
        else if(!StreamFlags.HasVideo&&StreamFlags.HasAudio&&!StreamFlags.HasMetadata)
            DetectedStreamType=NetworkStreamType.AudioOnly;
        return true;
    }
}
