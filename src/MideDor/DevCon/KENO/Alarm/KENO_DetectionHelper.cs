/*
 * Turns alarm samples into motion results: any non-null data marks motion active, records the tick
 * and returns true. Null data returns false once motion is active and IntervalTimer.TryExpire
 * reports that 5000 ms have passed since the recorded tick; otherwise it returns null.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;

namespace MideDor.DevCon.KENO.Alarm
{
    using DetectionArea = global::IAlarmArea;
    class Keno_DetectionHelper : DetectionBaseHelper<byte[], DetectionArea>
    {
        private const int MotionActiveTimeout = 5000;

        private bool _isMotion;

        private int? _motionTimeTick;

        /// <summary>
        /// Allows null samples, which is what Keno_AlarmSubStream.RecieveData returns when no data
        /// is waiting.
        /// </summary>
        protected override bool IsNullableDataAllowed { get { return true; } }

        public Keno_DetectionHelper(ConnectionParameters conParams, Action<System.Windows.Rect[]> proccessMDresults, Action processNoDetection)
            : base(conParams, proccessMDresults, processNoDetection, false)
        {
            this._isMotion = false;
        }


        protected override bool? _ProcessDetectionData(DetectionArea area, byte[] rawDetectionData)
        {
            if(rawDetectionData != null)
            {
                _isMotion = true;
                _motionTimeTick = Environment.TickCount;
                return true;
            }

            // если данных о движении нет, и есть данные о предыдущем наличии движения, и пришёл сторож означающий отсутствие сигнала
            if (_isMotion && IntervalTimer.TryExpire(ref _motionTimeTick, MotionActiveTimeout, false))
            {
                _isMotion = false;
                return false;
            }

            return null; 
        }
    }
}
