using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Basic.Device.Alarm;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Tantos.Models.TSiBeDeVnDn.Alarm
{
    /// <summary>
    /// The TSi-(Be,De,Vn,Dn) motion stream: subscribes to the camera's motion events (TantosEventSubscription, XML POSTs
    /// to /tdkcgi), polls them and logs out when it stops. A poll whose message list holds a message is motion, an empty
    /// list is none; an empty answer (the subscription made again) gives no verdict.
    /// </summary>
    internal class TantosBeDeVnDnAlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
    {
        private readonly TantosEventSubscription _subscription;

        public TantosBeDeVnDnAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            _subscription = new TantosEventSubscription(CgiCommandExecutor, conParams);
            MdHelper = new MessageListDetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            _subscription.Subscribe();
            return base.OpenStream(cancellationToken);
        }

        protected override void ClearSources()
        {
            _subscription.Logout();
            base.ClearSources();
        }

        protected override AlarmType GetAlarmDataType(string alarmData)
        {
            return AlarmType.MotionDetection;
        }

        protected override string RecieveData(CancellationToken cancellationToken)
        {
            return _subscription.GetEventMessage();
        }

        private class MessageListDetectionHelper : DetectionBaseHelper<string, IAlarmArea>
        {
            public MessageListDetectionHelper(ConnectionParameters conParams, Action<Rect[]> onMotion, Action onNoMotion)
                : base(conParams, onMotion, onNoMotion, false)
            {
            }

            protected override bool? _ProcessDetectionData(IAlarmArea area, string message)
            {
                if (String.IsNullOrEmpty(message))
                    return null;
                XElement list = XDocument.Parse(message).Descendants().FirstOrDefault(x => x.Name.LocalName == "messagelist");
                if (list == null)
                    return null;
                return list.Elements().Any(x => x.Name.LocalName != "error");
            }
        }
    }
}
