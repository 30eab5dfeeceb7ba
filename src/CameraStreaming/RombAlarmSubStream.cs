/*
 * Alarm sub-stream that polls /fresh.xml over HTTP and classes every reply as a dry-contact alarm.
 * PlaybackLoop creates the frame channel and seeds the tick before running the base loop. Each
 * RecieveData call pushes an empty frame carrying the alarm trigger once the 1000 interval has
 * passed, then performs the GET.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils.TimeSpans;
using Newtonsoft.Json.Linq;
using Basic.Device.Alarm;

namespace CameraStreaming
{
  public class RombAlarmSubStream : AlarmSubStreamBase<String, IAlarmArea>
  {
    private StreamHelpers.FrameChannel frameChannel;

    private readonly StreamHelpers.AlarmTrigger alarmTrigger;

    private int? lastFrameTick;

    public RombAlarmSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
    {
      alarmTrigger = new StreamHelpers.AlarmTrigger();

      IOHelper = new ActiveAlarmHelper(OnDigitalInputChanged);
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
      // Must run before base.PlaybackLoop, because RecieveData pushes into frameChannel and would
      // fail while it is null.
      frameChannel = new StreamHelpers.FrameChannel(ReferenceDataBuilder);

      frameChannel.FrameReceived += OnFrameReceived;

      lastFrameTick = Environment.TickCount;

      base.PlaybackLoop(token);
    }

    protected override AlarmType GetAlarmDataType(string data)
    {
      return AlarmType.DryContactSensor;
    }

    protected override string RecieveData(CancellationToken token)
    {
      if (StreamHelpers.IntervalTimer.HasElapsed(ref lastFrameTick, 1000, false))
      {
        frameChannel.PushFrame(StreamHelpers.MjpegDecoder.EmptyFrame, true, alarmTrigger);
      }
      return HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, DeviceSettings, "/fresh.xml");
    }
  }
}
