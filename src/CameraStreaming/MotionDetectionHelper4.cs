/*
 * Detection helper that treats each message as XML and reports motion when any "eventType" element
 * equals "VMD", ignoring case. The alarm area argument is not read, and the constructor passes the
 * callbacks and false to the base.
 */
using Gardalor.RealTimeFrameProviding;
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Basic.Device.Alarm.Detection;
using StreamHelpers;

namespace CameraStreaming
{
    public class MotionDetectionHelper4 : DetectionBaseHelper<string, IAlarmArea>
    {
        public MotionDetectionHelper4(ConnectionParameters connectionParameters, Action<Rect[]> onMotion, Action onMotionReset) : base(connectionParameters, onMotion, onMotionReset, false) { }

        protected override bool? _ProcessDetectionData(IAlarmArea data, string message)
        {
            return ParseMotionEvent(message);
        }

        internal static bool? ParseMotionEvent(string message)
        {
            // Malformed text throws from Parse rather than reaching the null-root check.
            XDocument document = XDocument.Parse(message);
            if (document.Root == null)
            {
                Logger.LogError("Failed to parse Motion Detection", "{B828A609-4746-4A81-8F5A-978037644841}");
                return null;
            }
            // Returns true on the first match and false when there is none; null comes only from
            // the root check.
            return XmlHelper.FindElements(document, "eventType").Any((type) => type.Value.Equals("VMD", StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
