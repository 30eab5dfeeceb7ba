/*
 * Raises a built-in person detection event only when the human_alarm_status value that pPikBoyv2wk
 * reads from incoming data changes from off to on; repeated states and on-to-off changes raise
 * nothing.
 */
using Basic.Device.Analysts.ObjectDetection.Events;

namespace CameraStreaming     {
    class HumanAlarmHandler :  AlarmStatusHandlerBase
    {
        private bool _LastAlarmOn;

        public override void  okF5hUU9xPp()
        {
            // Resetting to false means the first on state seen after okF5hUU9xPp runs raises an
            // event.
            _LastAlarmOn = false;
        }

        public override void BBAAfLrU3EU(string data)
        {
            var newAlarmState = pPikBoyv2wk(data, "human_alarm_status");

            if (newAlarmState == _LastAlarmOn)
            {
                return;
            }

            _LastAlarmOn = newAlarmState;
            
            if (!newAlarmState)
                return;
            
            var logEvent = new CameraBuiltInPersonDetectionEvent();
            h5qkBWjS3iV(logEvent);
        }
    }
}
