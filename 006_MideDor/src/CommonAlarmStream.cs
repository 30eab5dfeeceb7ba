/*
 * Keeps the camera's event-status monitor request open and processes each received chunk. A chunk
 * is decoded as UTF-8 and passed through CommonAlarmProcessor, and every resulting raw event is
 * sent as a built-in analytics event. Detector state lives in the single processor, so transitions
 * are tracked across chunks for the life of the stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using AlarmSubstreamBase = HttpStreamProviderBase;

internal class CommonAlarmStream : AlarmSubstreamBase
{
  private readonly CommonAlarmProcessor _alarmProcessor;

  public CommonAlarmStream(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    _alarmProcessor = new CommonAlarmProcessor(conParams);
  } // ctor

  protected override string GetMediaPath()
  {
    return "/stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=monitor"; // По этому запросу приходит уведомление об изменении состояния аналитик
  }

  protected override void ProcessChunk(ByteDataChunk accessor, string contentType,
                                         Dictionary<string, string> headers)
  {
    try
    {
      // Only this chunk's slice of the buffer is decoded, from BeginOffset for Length bytes.
      var bodyText = Encoding.UTF8.GetString(accessor.Buffer, accessor.BeginOffset, accessor.Length);
      var rawEvents = _alarmProcessor.ProcessCommonAlarm(bodyText);

      foreach (var rawEvent in rawEvents)
      {
        SendCameraBuiltInAnalystEvent(rawEvent);
      }
    }
    catch (Exception ex)
    {
      // A failing chunk is logged and dropped so the stream continues. Events sent earlier in the
      // same chunk are not withdrawn.
      Logger.Error(ex, "Failed to process alarm data");
      return;
    }
  }
}
