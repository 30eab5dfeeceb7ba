using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;

namespace MideDor.DevCon.ConicsInfinityNs
{
    /// <summary>
    /// Provides archive storage timeline lines for Infinity NS series equipment
    /// </summary>
    /// <responsibility>
    /// Decouple the details of Infinity NS series archive storage from the MideDor video archive playback system
    /// </responsibility>
    internal class ArchiveFragmentQuery2
    {
        // *** PRIVATE DATA ********************************************

        private readonly ConnectionParameters _conParams;
        private readonly CgiWebClient _cgiCommandExecutor;
        private readonly DeviceTimeHelper _deviceTimeHelper;

        // *** PUBLIC INTERFACE ****************************************

        public ArchiveFragmentQuery2
            (
                ConnectionParameters conParams,
                DeviceTimeHelper deviceTimeHelper,
                CgiWebClient cgiCommandExecutor
            )
        {
            this._conParams = conParams;
            this._deviceTimeHelper = deviceTimeHelper;
            this._cgiCommandExecutor = cgiCommandExecutor;
        }

        /// <summary>
        /// Получение фрагментов архивной записи за указанный период
        /// </summary>
        public List<ArchiveFragment> GetArchiveFragments (DateTime beginTime, DateTime endTime)
        {
            var response = this.RequestArchiveRecords (beginTime, endTime);
            var fragments = this.ParseArchiveFragments (response);
            return fragments;
        }

        private string RequestArchiveRecords (DateTime beginTime, DateTime endTime)
        {
            var deviceBeginTime = this._deviceTimeHelper.FormatDeviceTime (beginTime);
            var deviceEndTime = this._deviceTimeHelper.FormatDeviceTime (endTime);

            // Note: URI part names are case sensitive
            var uri =
                $"/cgi-bin/record.cgi?userName={Uri.EscapeDataString (this._conParams.Login ?? string.Empty)}" +
                $"&password={Uri.EscapeDataString (this._conParams.Password ?? string.Empty)}" +
                "&action=query" +
                $"&cameraID={this._conParams.ChannelNum}" +
                $"&startTime={deviceBeginTime}" +
                $"&endTime={deviceEndTime}";

            var response = HttpRequestHelper.ExecuteGetRequest
                (this._cgiCommandExecutor, this._conParams, uri);
            return response;
        }

        private List<ArchiveFragment> ParseArchiveFragments (String response)
        {
            // Example:
            //    HTTP/1.0 200 OK
            //    Connection: close
            //    Server: DVR-Webs
            //    Cache-Control: no-cache, no-store, must-revalidate
            //    Pragma: no-cache
            //    Expires: 0
            //    Set-Cookie: user=admin
            //    Set-Cookie: userType=admin
            //    Set-Cookie: language=1
            //    CGI_from=record.cgi
            //    Content-Type: application/x-plain; charset=gb2312
            //    startTime=20150412145900
            //    endTime=20150412150100
            //
            //    startTime=20150412150200
            //    endTime=20150412150400
            //
            //    startTime=20150412150600
            //    endTime=20150412151000
            //
            //    startTime=20150412151100
            //    endTime=20150412151305
            //
            //    startTime=20150412151400
            //    endTime=20150412151430
            //
            //    startTime=20150412151600
            //    endTime=20150412151606

            var fragments = new List<ArchiveFragment> ();
            var regex =
                new Regex (@"startTime=(?<startTime>\d*)" + "\r\n" + @"endTime=(?<endTime>\d*)");
            var matches = regex.Matches (response);
            foreach (Match match in matches)
            {
                // Format of string with date and time ~ yyyyMMddHHmmss
                if (match.Success)
                {
                    // Retrieve begin and end fragment time
                    var startText = match.Groups ["startTime"].Value;
                    var startTime = this._deviceTimeHelper.ParseDeviceTime (startText);
                    var endText = match.Groups ["endTime"].Value;
                    var endTime = this._deviceTimeHelper.ParseDeviceTime (endText);

                    // Add fragment desription to output collection
                    var fragment = new ArchiveFragment (startTime, endTime);
                    fragments.Add (fragment);
                }
            }

            return fragments;
        }
    }
}
