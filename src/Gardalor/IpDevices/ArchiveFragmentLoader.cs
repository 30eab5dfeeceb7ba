/*
 * Lists recorded archive spans for a UTC time range by asking the device one day at a time.
 * GetArchiveFragments converts both ends of the range into the device's time zone and walks every
 * local calendar date they cover. For each date, LoadDayFragments posts one whole-day search
 * request. ParseFragments turns each recorddesc element into a fragment by adding its begin and
 * end, given as seconds after local midnight, to that midnight converted to UTC. Each requested
 * day's fragments are returned in full, without trimming to the range.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

// ReSharper disable once CheckNamespace
namespace Gardalor.IpDevices
{
    internal class ArchiveFragmentLoader
    {
        private readonly CgiWebClient _cgiCommandExecutor;
        private readonly ConnectionParameters _conParams;
        private readonly TimeZoneInfo _deviceTimeZone;

        private readonly RateLimitedLogger _errorLogger =
            new RateLimitedLogger(10000, false);

        public ArchiveFragmentLoader(ConnectionParameters conParams, CgiWebClient cgiCommandExecutor, TimeZoneInfo deviceTimeZone)
        {
            _cgiCommandExecutor = cgiCommandExecutor;
            _conParams = conParams;
            _deviceTimeZone = deviceTimeZone;
        }

        /// <summary>
        /// Example: with a UTC+1 zone, 22:00–23:30 UTC becomes 23:00 to 00:30 local, so two dates
        /// are queried and the result holds both days' fragments in date order. If the start is
        /// later than the end, the loop never runs and the list is empty.
        /// </summary>
        public List<ArchiveFragment> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
        {
            List<ArchiveFragment> result = new List<ArchiveFragment>();

            DateTime startLocal = TimeZoneInfo.ConvertTimeFromUtc(startUtc, _deviceTimeZone);
            DateTime endLocal = TimeZoneInfo.ConvertTimeFromUtc(endUtc, _deviceTimeZone);

            for (DateTime day = startLocal.Date; day <= endLocal.Date; day = day.AddDays(1))
            {
                List<ArchiveFragment> dayFragments = LoadDayFragments(day);
                result.AddRange(dayFragments);
            }

            return result;
        }

        private List<ArchiveFragment> LoadDayFragments(DateTime day)
        {
            RequestSettings requestInfo = new RequestSettings(_conParams, "/action/stream?subject=recsearch");
            requestInfo.AuthenticationType = WebRequestAuthenticationType.Basic;

            // Begin 0 and end 86400 cover the whole day in seconds, and the date is the
            // device-local day formatted as yyyyMMdd.
            string loadFragmentMessage = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><request><recsearch><mode>1</mode><chn>1</chn><date>{0:yyyyMMdd}</date><begin>0</begin><end>86400</end><type>3</type><stream>3<stream/></recsearch></request>", day);
            WebRequestData httpRequestData = new WebRequestData(loadFragmentMessage);
            httpRequestData.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";

            string result = HttpRequestExecutor.ExecutePostRequestBody(_cgiCommandExecutor, requestInfo, httpRequestData);

            // An empty reply only affects this day: it is logged through the rate-limited logger,
            // and returning an empty list lets the other days carry on.
            if (string.IsNullOrEmpty(result))
            {
                _errorLogger.
                    ThrottledError("Failed to request archive fragments from Omny Base device.",
                        "The device has returned empty response.", false);
                return new List<ArchiveFragment>();
            }

            // The device reports times as seconds from its own local midnight, so that midnight is
            // converted to UTC once and used as the base for every fragment of the day.
            DateTime deviceUtcDateTime = TimeZoneInfo.ConvertTimeToUtc(day, _deviceTimeZone);
            List<ArchiveFragment> fragments = ParseFragments(result, deviceUtcDateTime);
            return fragments;
        }

        private static List<ArchiveFragment> ParseFragments(string response, DateTime dayStartUtc)
        {
            XDocument doc = XDocument.Parse(response);

            IEnumerable<XElement> fragments = doc.Descendants("recorddesc");

            List<ArchiveFragment> result = new List<ArchiveFragment>();
            foreach (XElement fragment in fragments)
            {
                DateTime startTime = ParseTime(fragment, "begin", dayStartUtc);
                DateTime endTime = ParseTime(fragment, "end", dayStartUtc);
                ArchiveFragment archiveFragment = new ArchiveFragment(startTime, endTime);
                result.Add(archiveFragment);
            }
            return result;
        }

        /// <summary>
        /// Example: with a UTC+2 zone the base is 22:00 UTC of the previous date, so a begin of
        /// 3600 gives 23:00 UTC. int.Parse throws on non-numeric text, which aborts the whole
        /// GetArchiveFragments call.
        /// </summary>
        private static DateTime ParseTime(XElement fragment, string elementName, DateTime dayStartUtc)
        {
            XElement beginNode = XmlExtensions.ElementByPath(fragment, elementName);
            int beginSec = int.Parse(beginNode.Value);
            return dayStartUtc.AddSeconds(beginSec);
        }
    }
}
