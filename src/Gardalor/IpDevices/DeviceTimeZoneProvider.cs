/*
 * Finds the device's UTC offset and presents it as a TimeZoneInfo. The first GetTimeZone call runs
 * RequestTimeZone through the Lazy field. That method GETs the system-time resource,
 * TryParseUtcOffset reads the offset from the tz element, and a fixed-offset custom zone is built.
 * If the reply is empty or does not match, the machine's local zone is used instead. Lazy caches
 * whichever result comes first, including the fallback, so later calls on the same instance do not
 * ask the device again.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

namespace Gardalor.IpDevices
{
    internal class DeviceTimeZoneProvider
    {
        /// <summary>
        /// Matches a three- or four-letter name, an optional plus sign, a signed one- or two-digit
        /// hour and optional two-digit minutes, in any letter case, for example
        /// &lt;tz&gt;GMT+3&lt;/tz&gt; or &lt;tz&gt;UTC-5:30&lt;/tz&gt;.
        /// </summary>
        private static readonly Regex TimeZoneRegex = new Regex("<tz>[a-zA-Z]{3,4}\\+?(?<hoursOffset>-?\\d{1,2})(:(?<minutesOffset>\\d{2}))?</tz>", RegexOptions.IgnoreCase);
        private readonly ConnectionParameters _conParams;
        private readonly Lazy<TimeZoneInfo> _timeZone;

        private readonly CgiWebClient _cgiCommandExecutor;

        private readonly RateLimitedLogger _errorLogger =
            new RateLimitedLogger(10000, false);


        public DeviceTimeZoneProvider(ConnectionParameters conParams, CgiWebClient cgiCommandExecutor)
        {
            _cgiCommandExecutor = cgiCommandExecutor;
            _conParams = conParams;
            _timeZone = new Lazy<TimeZoneInfo>(RequestTimeZone);
        }

        public TimeZoneInfo GetTimeZone()
        {
            return _timeZone.Value;
        }

        private TimeZoneInfo RequestTimeZone()
        {
            string requestUrlPart = "/action/get?subject=systime";

            string result = ExecuteGetRequest(requestUrlPart);

            TimeSpan offset;
            if (!TryParseUtcOffset(result, out offset))
            {
                _errorLogger.
                    ThrottledError("Omny Base time zone request error.",
                        "Couldn't to get device time zone. The local time zone will be used.", false);
                return TimeZoneInfo.Local;
            }

            // The zone has only a base offset and no adjustment rules, so it never shifts for
            // daylight saving.
            TimeZoneInfo timeZone = TimeZoneInfo.CreateCustomTimeZone("6A42559D-9E8A-495D-B4D2-1F112A3F1CE4", offset,
                "Omny Base time zone", string.Empty);
            return timeZone;
        }

        private string ExecuteGetRequest(string requestUrlPart)
        {
            RequestSettings requestInfo = new RequestSettings(_conParams, requestUrlPart);
            requestInfo.AuthenticationType = WebRequestAuthenticationType.Basic;
            WebRequest request = WebRequestFactory.CreateGetRequest(requestInfo);
            string result = _cgiCommandExecutor.
                DownloadString(request, null, null, null);
            return result;
        }

        /// <summary>
        /// The written offset is negated: GMT+3 yields -03:00 and GMT+5:30 yields -05:30. GMT-5:30
        /// yields +05:30, because the minutes take the sign of the final hour whenever the hour
        /// text starts with a minus sign.
        /// </summary>
        internal static bool TryParseUtcOffset(string response, out TimeSpan offset)
        {
            offset = TimeSpan.Zero;

            if (string.IsNullOrEmpty(response))
            {
                return false;
            }

            Match match = TimeZoneRegex.Match(response);
            if (!match.Success)
            {
                return false;
            }

            Group hoursOffsetGroup = match.Groups["hoursOffset"];
            Group minutesOffsetGroup = match.Groups["minutesOffset"];

            int hoursOffset = int.Parse(hoursOffsetGroup.Value);
            hoursOffset = -1 * hoursOffset;

            int minutesOffset = 0;
            if (minutesOffsetGroup.Success)
            {
                minutesOffset = int.Parse(minutesOffsetGroup.Value);
                if (!hoursOffsetGroup.Value.StartsWith("-"))
                {
                    minutesOffset = -minutesOffset;
                }
            }

            offset = new TimeSpan(hoursOffset, minutesOffset, 0);
            return true;
        }
    }
}
