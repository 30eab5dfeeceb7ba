using System;



using Gardalor.IpDevices.Storage.SD;

namespace Basic.Deprecated
{
  /// <summary>
  /// The Obsolete flag is false, so using this enum produces only a warning. Keep the numeric
  /// values unchanged for the plugins that still use it.
  /// </summary>
  [System.ObsoleteAttribute("Оставлено для совместимости со старыми плагинами", false)]
  public enum EncodingFormats
  {
    Undefined = 0,
    // The codec names H264SdpParser (006 MideDorRtpMessages.cs) writes (ToString) into its audio config
    MPEG4_AAC = 26,
    AMR = 27,
    MJPEG = 1,
    MPEG4_I = 2,
    MPEG4_P = 3,
    AAC = 4,
    BMP = 5,
    H264_I = 6,
    H264_P = 7,
    PCM = 8,
    G711A = 9,
    G711U = 10,
    G7221 = 11,
    G726 = 12,
    G729A = 13,
    GSMAMR = 14,
    IMA = 15,
    MSADPCM = 16,
    RTPAAC = 17,
    MPEGAudio = 18,
    // The codec names RtspSessionParser writes (ToString) into its audio config
    MP3 = 19,
    AMR_WEBM = 20,
    G711 = 21,
    // The codec names RtspSession3 (006 Gen.cs) writes (ToString) into its audio config
    MPEGLevel3 = 22,
    AudioG726 = 23,
    AudioWAMR = 24,
    ADPCM = 25,
    // 006's Axis streams (RtspH264Provider, RtspMjpegProvider) set it as their encoding
    Windows1251 = 28,
    // 006's RtspResponseParser11 (Livestream.LocalDevCon.cs) names its video and audio encodings by these
    MPEG = 29,
    ALAW = 30,
    // 006's CameraRtspSessionState names its G.726 and AMR audio configs by these
    G_726 = 31,
    AMRReal = 32,
    // 006's SdpTrackParser3 and SIPView.RTSP.SDP*.cs write these names (ToString) into their audio config
    vsdMPEG4 = 33,
    adsADPCM = 34,
    adsAMR = 35,
    adsPCM = 36,
    // 006's SIPView.RTSP.SDP*.cs name an mpeg4-generic audio track by this
    MPEG4GenericAudio = 37,
    // 006's RtspSessionParser2 names an AAC track carried in ADTS frames by this
    AACADTS = 38,
    // 006's RtspSdpParser2 writes these names (ToString) into its audio config: MPEG-4 audio, G.726, AMR, and A-law
    // for any other track
    Mpeg4ES = 39,
    Adpcm4Dvi = 40,
    AmrNb = 41,
    Pcma = 42,
    // 006's RtspResponseParser9 writes these names (ToString) into its audio config: G.726 (its rate after it), AMR and A-law
    G726_24 = 43,
    AMRNB = 44,
    ALaw = 45,
    // 006's RtspLiveStreamProvider (the LTV NVR Pro's live stream) sets it as its stream's encoding: plain RTP
    Rtp = 46,
    // 006's RtspSdpParser4 (RtspSession.cs's RtspParserBase4) writes these names (ToString) into its audio config:
    // MPEG-4 audio, AMR-NB, and G.711 for any other track
    MPEG4Audio = 47,
    AMRNBaudio = 48,
    G711u = 49,
    // 006's RtspSessionParser3 writes these names (ToString) into its audio config: MPEG-4 audio, ADPCM, and A-law for
    // any other track
    MPEG4_AUDIO = 50,
    ADPCMA = 51,
    G711alaw = 52,
    // 006's RtspResponseHandler (LTV) writes these names (ToString) into its audio config: MPEG-4 audio, G.726, AMR, A-law, mu-law
    LtvMpeg4Audio = 53, LtvG726Audio = 54, LtvAmrAudio = 55, LtvG711ALawAudio = 56, LtvG711MuLawAudio = 57,
    // 006's RtspSessionParser4 names a G.723.1 audio track by this
    G7231 = 58,
    // 006's SdpParser2 writes these names (ToString) into its audio config: MPEG-4 audio, G.726 and, for any other
    // track, Speex (AMR under the existing name)
    MPEG4var = 59, G726_16 = 60, Speex = 61,
    // 006's SdpMediaDescription (the MeritLilin SDP parser) writes these names (ToString) into its audio config:
    // MPEG-4 generic audio and, for any rtpmap not mpeg/726/AMR, mu-law
    mpeg4_generic = 62, G711_U = 63
  }
}
