using System;
using System.Globalization;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.ConicsInfinityNs
{
    /// <summary>
    /// Time helper for Infinity NS series equipment
    /// </summary>
    /// <responsibility>
    /// Provide device time calculations and conversions for Infinity NS series cameras
    /// </responsibility>
    public class DeviceTimeHelper : IDisposable
    {
        // *** PRIVATE CONSTANTS ***************************************

        private const string DeviceTimeFormat = "yyyyMMddHHmmss";

        // *** PRIVATE DATA ********************************************

        private readonly DeviceDateTimeReader _dateTimeReader;
        private readonly Lazy<TimeSpan> _timeOffset;

        // *** PUBLIC INTERFACE ****************************************

        public DeviceTimeHelper (ConnectionParameters conParams)
            : this()
        {
            _dateTimeReader =
                new DeviceDateTimeReader (conParams, CgiCommandExecutorFactory.Create ());
        }

        public DeviceTimeHelper ()
        {
            _timeOffset =
                new Lazy<TimeSpan> (this.ComputeTimeOffset);
        }

        public void Dispose ()
        {
        }

        public String FormatDeviceTime (DateTime time)
        {
            // Convert local time to device time zone (UTC)
            var deviceTime = time.Add (_timeOffset.Value);

            // Convert device time to URI form
            var text = deviceTime.ToString (DeviceTimeFormat, CultureInfo.InvariantCulture);

            return text;
        }

        public DateTime ParseDeviceTime (String text)
        {
            // Convert URI time string to device date and time (UTC)
            var deviceTime = DateTime.ParseExact (text, DeviceTimeFormat, CultureInfo.InvariantCulture);

            // Convert device date and time to local date and time
            var time = deviceTime.Subtract (_timeOffset.Value);
            return time;
        }

        public virtual TimeSpan ComputeTimeOffset ()
        {
            // Get device date and time

            DateTime deviceDateTime;
            if (!_dateTimeReader.TryGetDeviceDateTime (out deviceDateTime))
            {
                Logger.LogError
                    ("Fail on get device date time, set zero offset");
                return TimeSpan.Zero;
            }

            // Get host date and time offset

            var offset = deviceDateTime - DateTime.UtcNow;
            return offset;
        }
    }
}
