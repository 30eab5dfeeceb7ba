/*
 * Registers motion-detection areas for a camera reached over an HTTP CGI interface, and reads each
 * area's alarm state from incoming byte packets. Both area methods first ask the camera for its
 * video resolution, so every area they register stores the frame size. `_UpdateAreaSettings` reads
 * the existing motion configuration. `_SetDefaultArea` writes a single full-frame area and then
 * registers it. `_ProcessDetectionData` turns one packet into an alarm / no-alarm / no-answer
 * result for one area.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;

namespace CameraStreaming
{
    #region ActiMotionDetectionHelper

    /// <summary>
    /// Packets arrive as raw byte arrays, and areas are `IAlarmArea` instances.
    /// </summary>
    internal class ActiMotionDetectionHelper : DetectionBaseHelper<byte[], IAlarmArea>
    {
        #region Конструктор
        /// <summary>
        /// The constructor passes a fixed `true` as the last base argument; all other arguments are
        /// forwarded unchanged.
        /// </summary>
        public ActiMotionDetectionHelper(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Action<System.Windows.Rect[]> getCurrentDetectionState, System.Action startTimer)
      : base(conParams, getCurrentDetectionState, startTimer, true) { }
        #endregion

        protected override bool? _ProcessDetectionData(IAlarmArea area, byte[] framesPacket)
        {
            // The whole packet is decoded as UTF-8 and searched for "ACTi9". A packet without that
            // marker returns null, so it gives no result for the area. A packet with the marker
            // must be at least 13 bytes long, because byte 12 is read.
            if (Regex.IsMatch(Encoding.UTF8.GetString(framesPacket), "ACTi9"))
            {
                // Shift binds tighter than `&`, so this tests bit number `area.Index` of byte 12.
                // Example: byte 12 = 0x05 (binary 101) gives true for `Index` 0 and 2 and false
                // for `Index` 1.
                if ((framesPacket[12] >> area.Index & 0x1) != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return null;
        }

        protected override void _UpdateAreaSettings()
        {
            // If the resolution request fails, the resolution is (0,0), and areas are still added
            // with that size.
            var resolution = getCameraResolution();

            var url =
                $"/cgi-bin/encoder?USER={Uri.EscapeDataString(ConParams.Login ?? string.Empty)}&PWD={Uri.EscapeDataString(ConParams.Password ?? string.Empty)}&CHANNEL={ConParams.ChannelNum}&MOTION_CONFIG";
            var responseString = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConParams, url);

            // A failed request leaves the registered areas as they were.
            if (responseString == null)
                return;

            // Each `MOTION_CONFIG='...'` occurrence is one match. The repeated group keeps every
            // comma-separated number as a separate capture, in order. Example:
            // `MOTION_CONFIG='2,1,10,20,300,200'` gives captures 2,1,10,20,300,200.
            MatchCollection areas = Regex.Matches(responseString, "MOTION_CONFIG='((?<myNumber>\\d+),?)+'");
            foreach (Match area in areas)
            {
                CaptureCollection allArea = area.Groups["myNumber"].Captures;
                // The second number must be "1" for the area to be added. A match with fewer than
                // six numbers throws when a missing capture is indexed.
                if (allArea[1].Value != "1")
                    continue;

                // Capture order is area number, flag, left, top, width, height. Text that does not
                // parse becomes 0.
                int num = Basic.ConvertHelper.StringToInt(allArea[0].Value, 0);
                int left = Basic.ConvertHelper.StringToInt(allArea[2].Value, 0);
                int top = Basic.ConvertHelper.StringToInt(allArea[3].Value, 0);
                int width = Basic.ConvertHelper.StringToInt(allArea[4].Value, 0);
                int height = Basic.ConvertHelper.StringToInt(allArea[5].Value, 0);

                AddArea(new IAlarmArea(num, left, top, width, height, resolution.Item1, resolution.Item2, 50, false));
            }
        }

        private Tuple<int, int> getCameraResolution()
        {
            int width = 0;
            int height = 0;
            string url =
                $"/cgi-bin/encoder?USER={Uri.EscapeDataString(ConParams.Login ?? string.Empty)}&PWD={Uri.EscapeDataString(ConParams.Password ?? string.Empty)}&CHANNEL={ConParams.ChannelNum}&VIDEO_RESOLUTION";
            var result = HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConParams, url);
            if (result != null)
            {
                // The lookbehind needs the digits to follow an 'N' directly, and the first such
                // "WxH" wins. Example: "N1280x720" gives 1280 and 720. No match leaves both group
                // values empty, so both become 0.
                Match match = Regex.Match(result, "(?<=N)(?<X>\\d+)(x)(?<Y>\\d+)");
                width = Basic.ConvertHelper.StringToInt(match.Groups["X"].Value, 0);
                height = Basic.ConvertHelper.StringToInt(match.Groups["Y"].Value, 0);
            }
            return Tuple.Create(width, height);
        }

        protected override void _SetDefaultArea()
        {
            var resol = getCameraResolution();
            // The request sets area 1 as enabled, with corners 0,0 and width-1,height-1. Example:
            // 1920x1080 is sent as 0,0,1919,1079. The trailing 80,2,6 are sent as written.
            var url =
                $"/cgi-bin/encoder?USER={Uri.EscapeDataString(ConParams.Login ?? string.Empty)}&PWD={Uri.EscapeDataString(ConParams.Password ?? string.Empty)}&CHANNEL={ConParams.ChannelNum}&MOTION_CONFIG=1,1,0,0,{resol.Item1 - 1},{resol.Item2 - 1},80,2,6";
            // The area is registered only if the request returned a response. The local copy
            // stores the full width and height, not the minus-one corners.
            if (HttpRequestExecutor.ExecuteGetRequest(CgiCommandExecutor, ConParams, url) != null)
                AddArea(new IAlarmArea(1, 0, 0, resol.Item1, resol.Item2, resol.Item1, resol.Item2, 50, false));
        }
    }
    #endregion
}
