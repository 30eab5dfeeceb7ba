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
  public static FrameEncodingFormats GetFrameEncoding(this MediaFrame f)
  {
    if (f.ContentType.Contains("video, h264, I-frame"))
      return FrameEncodingFormats.MendecorH264;
    if (f.ContentType.Contains("video, h264, P-frame"))
      return FrameEncodingFormats.MendecorH264p;
    if (f.ContentType.Contains("video, h264, B-frame"))
      return FrameEncodingFormats.MendecorH264B;
    if (f.ContentType.Contains("video, hevc, I-frame"))
      return FrameEncodingFormats.MendecorH265;
    if (f.ContentType.Contains("video, hevc, P-frame"))
      return FrameEncodingFormats.MendecorH265p;
    if (f.ContentType.Contains("video, hevc, B-frame"))
      return FrameEncodingFormats.MendecorH265B;
    if (f.ContentType.Contains("video, mpeg4, I-frame"))
      return FrameEncodingFormats.MendecorMpeg4;
    if (f.ContentType.Contains("video, mpeg4, P-frame"))
      return FrameEncodingFormats.MendecorMpeg4p;
    if (f.ContentType.Contains("video, mxpeg, I-frame"))
      return FrameEncodingFormats.MendecorMxpeg;
    if (f.ContentType.Contains("video, mxpeg, P-frame"))
      return FrameEncodingFormats.MendecorMxpegp;
    if (f.ContentType.Contains("audio, PCMU") || f.ContentType.Contains("audio, G711U"))
      return FrameEncodingFormats.MendecorPCMU;
    if (f.ContentType.Contains("audio, PCM"))
      return FrameEncodingFormats.MendecorPCM;
    if (f.ContentType.Contains("audio, G711A"))
      return FrameEncodingFormats.MendecorPCMA;
    if (f.ContentType.Contains("audio, IMA"))
      return FrameEncodingFormats.MendecorIMA;
    return FrameEncodingFormats.Unknown;
  }
}
