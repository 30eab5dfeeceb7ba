/*
 * Maps a media frame's content-type text to a frame encoding format by substring search. The
 * header text parsed from the stream therefore decides which codec and frame kind the rest of the
 * pipeline sees. Checks run top to bottom and the first match wins, and text that matches none of
 * them yields Unknown.
 */
using Gardalor;
using Gardalor.ClientServer.Common.ReceivingQueueClient;
using Gardalor.ClientServer.Common.ReceivingQueueClient.BitrateRegulator;
using Gardalor.ClientServer.Common.ReceivingQueueClient.DynamicSyncIntervalNSync;
using Gardalor.ClientServer.Common.ReceivingQueueClient.Frames;
using Gardalor.ClientServer.Common.ReceivingQueueClient.Skipper;
using Gardalor.ClientServer.Frames;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.Config.ConfigEntities;
using CommonTools;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Gardalor.ClientServer;

static class FrameEncodingExtensions
{
  public static FrameEncodingFormats GetFrameEncoding(this Gardalor.ClientServer.RawProcessors.MediaFrame f)
  {
    // Contains is ordinal and case-sensitive here, so "Video, H264, I-frame" would not match and
    // would end as Unknown.
    if (f.ContentType.Contains("video, h264, I-frame"))
      return FrameEncodingFormats.H264_I_FRAME;
    if (f.ContentType.Contains("video, h264, P-frame"))
      return FrameEncodingFormats.H264_P_FRAME;
    if (f.ContentType.Contains("video, h264, B-frame"))
      return FrameEncodingFormats.H264_B_FRAME;
    if (f.ContentType.Contains("video, hevc, I-frame"))
      return FrameEncodingFormats.HEVC_I_FRAME;
    if (f.ContentType.Contains("video, hevc, P-frame"))
      return FrameEncodingFormats.HEVC_P_FRAME;
    if (f.ContentType.Contains("video, hevc, B-frame"))
      return FrameEncodingFormats.HEVC_B_FRAME;
    if (f.ContentType.Contains("video, mpeg4, I-frame"))
      return FrameEncodingFormats.MPEG4_I_FRAME;
    if (f.ContentType.Contains("video, mpeg4, P-frame"))
      return FrameEncodingFormats.MPEG4_P_FRAME;
    if (f.ContentType.Contains("video, mxpeg, I-frame"))
      return FrameEncodingFormats.MX_PEG_I_FRAME;
    if (f.ContentType.Contains("video, mxpeg, P-frame"))
      return FrameEncodingFormats.MX_PEG_P_FRAME;
    // PCMU must be tested before the plain PCM check below, because "audio, PCMU" also contains
    // "audio, PCM" and would otherwise be reported as PCM.
    if (f.ContentType.Contains("audio, PCMU") || f.ContentType.Contains("audio, G711U"))
      return FrameEncodingFormats.G711_U;
    if (f.ContentType.Contains("audio, PCM"))
      return FrameEncodingFormats.PCM;
    if (f.ContentType.Contains("audio, G711A"))
      return FrameEncodingFormats.G711_A;
    if (f.ContentType.Contains("audio, IMA"))
      return FrameEncodingFormats.IMA;
    return FrameEncodingFormats.Unknown;
  }
}
