using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.ConicsInfinityNs
{
    /// <summary>
    /// Provides current date and time for Infinity NS series equipment
    /// </summary>
    /// <responsibility>
    /// Decouple the details of date and time acquisition from other time-related logic
    /// </responsibility>
    internal class DeviceDateTimeReader
    {
        // *** PRIVATE CONSTANTS ***************************************

        private const string DatePartPattern =
            @"(?<datePartName>\w*)=(?<datePartValue>\d*)";

        // *** PRIVATE DATA ********************************************

        private readonly CgiWebClient _cgiCommandExecutor;
        private readonly ConnectionParameters _conParams;

        // *** PUBLIC INTERFACE ****************************************

        public DeviceDateTimeReader
            (
                ConnectionParameters conParams,
                CgiWebClient cgiCommandExecutor
            )
        {
            this._conParams = conParams;
            this._cgiCommandExecutor = cgiCommandExecutor;
        }

        /// <summary>
        /// Текущая дата и время в UTC
        /// </summary>
        public bool TryGetDeviceDateTime (out DateTime deviceDateTime)
        {
            // Note: URI part names are case sensitive
            var uri =
                $"/cgi-bin/param.cgi?userName={Uri.EscapeDataString (this._conParams.Login ?? string.Empty)}" +
                $"&password={Uri.EscapeDataString (this._conParams.Password ?? string.Empty)}" +
                "&action=get" +
                "&type=dateTime";
            var response =
                HttpRequestHelper.ExecuteGetRequest
                    (this._cgiCommandExecutor, this._conParams, uri);

            var parsed = TryParseDeviceDateTime (response, out deviceDateTime);
            return parsed;
        }

        // *** PRIVATE SERVICES ****************************************

        private static bool TryParseDeviceDateTime (String response, out DateTime deviceDateTime)
        {
            // Default value
            deviceDateTime = default (DateTime);

            try
            {
                // Parse all date and time parts
                var dateParts = ParseDateParts (response);

                int year = dateParts["year"];
                int month = dateParts["month"];
                int day = dateParts["day"];
                int hour = dateParts["hour"];
                int minute = dateParts["minute"];
                int second = dateParts["second"];

                // Don't know device timezone (like "Local Time" or "UTC") - assume device date and time are UTC time
                deviceDateTime = new DateTime (year, month, day, hour, minute, second, DateTimeKind.Utc);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError2
                    (ex, "Error on parse device date time");
                return false;
            }
        }

        private static Dictionary<String, Int32> ParseDateParts (String response)
        {
            // Example:
            //    HTTP/1.0 200 OK
            //    Connection: close
            //    Content-Type: text/plain
            //    Content-Length: 33
            //
            //    year=2015
            //    month=7
            //    day=17
            //    hour=10
            //    minute=49
            //    second=0

            var dateParts = new Dictionary<String, Int32> ();
            var matches = Regex.Matches (response, DatePartPattern);
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    // Retrieve and parse date part
                    var partName = match.Groups ["datePartName"].Value;
                    int partValue = Int32.Parse (match.Groups ["datePartValue"].Value);
                    dateParts.Add (partName, partValue);
                }
            }

            return dateParts;
        }
    }
}
