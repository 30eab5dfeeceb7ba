/*
 * Specialises the B-series input alarm stream so that every alarm it classifies is reported as
 * motion detection.
 */
using System.Collections.Concurrent;

using Basic.Device.Alarm;
using Basic.Utils.Boolean;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Beward.Models.B_Series.IO;
// AlarmData: the data the B-series alarm stream (its base, CameraStreaming.InputAlarmSubStream) reads, the answer text.
using AlarmData = System.String;
using Beward_BSeries_AlarmSubStream = CameraStreaming.InputAlarmSubStream;


namespace MideDor.DevCon.Beward.Models.B_Series.Detection
{
    internal class Beward_BSeries_MotionDetectionSubStream : Beward_BSeries_AlarmSubStream
    {
        #region Constructor

        /// <summary>
        /// Both parameter sets are passed unchanged to the base alarm stream.
        /// </summary>
        public Beward_BSeries_MotionDetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The alarm text is never inspected, so any answer, including an empty one, maps to
        /// MotionDetection.
        /// </summary>
        protected override AlarmType GetAlarmDataType(AlarmData alarmData)
        {
            return AlarmType.MotionDetection;
        }

        #endregion
    }
}
