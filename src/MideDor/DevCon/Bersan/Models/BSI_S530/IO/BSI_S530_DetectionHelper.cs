using System;
using System.Text.RegularExpressions;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Bersan.Models.BSI_S530.IO {
  /// <summary>
  /// Motion of the BSI_S530 camera: BersanRtspStreamProvider hands it the ONVIF event of the topic
  /// VideoSource/MotionAlarm; its State value "true" (any case) is motion, as BSI_S530_IOHelper reads an input's state.
  /// </summary>
  internal class BSI_S530_DetectionHelper : DetectionBaseHelper<string, IAlarmArea> {
    public BSI_S530_DetectionHelper(ConnectionParameters conParams, Action<Rect[]> processDetectionResults, Action processNoDetection, bool isUsingAreasUpdating)
      : base(conParams, processDetectionResults, processNoDetection, isUsingAreasUpdating) {
    }

    protected override bool? _ProcessDetectionData(IAlarmArea area, string rawDetectionData) {
      string state = Regex.Match(rawDetectionData, @"(?<=State\x22\s*Value=\x22)(.*?)(?=\x22)").ToString();
      return string.Compare(state, "true", StringComparison.InvariantCultureIgnoreCase) == 0;
    }
  }
}
