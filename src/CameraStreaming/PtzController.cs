using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
namespace CameraStreaming
{
    /// <summary>
    /// Class provides direct control over the PTZ camera channel via cgi.
    /// </summary>
    public class PtzController : PtzControllerBase
    {
        private int? controlDX = null;
        private int? controlDY = null;
        /// <summary>
        /// Captures the value after "label=" or ".Pos=" as a preset name; the value may be empty
        /// because of the * quantifier.
        /// </summary>
        private readonly Regex patternPresetList = new Regex(@"(label|\.Pos)\s*=\s*(?<preset>[\w\d]*)", RegexOptions.IgnoreCase);
        private readonly ConnectionParameters connectionParameters;
        public PtzController(ConnectionParameters parameters)
          : base(parameters)
        {
            // Tells the base controller that MoveToHome can be offered for this camera.
            Capabilities.HomePositionSupports = true;//Check this camera support return to home position
            this.connectionParameters = parameters;
        }
        /// <summary>
        /// Request a list of camera presets.
        /// </summary>
        /// <returns>Preset List</returns>
        public override string[] GetPresetsNames()
        {
            // Query camera preset list.
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, "/cgi-bin/operator/param?action=list&group=PTZ.PresetPos"));
            var responseLines = CgiExecutor.ExecuteLines(request, null, null, null);
            var result = new List<string>();
            // Filtering preset names among the lines of the received response.
            foreach (var item in responseLines)
            {
                var match = patternPresetList.Match(item);
                if (match.Success)
                {
                    result.Add(match.Groups["preset"].Value);
                }
            }
            // Caches the names so SetPresetPosition can map a preset number to a name; the number is an
            // index into this array.
            PresetNames = result.ToArray();
            return PresetNames;
        }
        /// <summary>
        /// Set the device to a preset.
        /// </summary>
        /// <param name="num">Preset number.</param>
        public override void SetPresetPosition(int num)
        {
            // Only numbers past the end of the cached list are ignored; a negative number still
            // reaches the indexer and throws.
            if (num >= PresetNames.Length)
            {
                return;
            }
            // The camera is addressed by preset name, not by number, so GetPresetsNames must have
            // run first.
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, string.Format("/cgi-bin/operator/ptzset?gotoserverpresetname={0}", PresetNames[num])));
            CgiExecutor.ExecuteLines(request, null, null, null);
        }
        /// <summary>
        /// Camera request to go to home position
        /// </summary>
        public override void MoveToHome()
        {
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, "/cgi-bin/operator/ptzset?move=home"));
            CgiExecutor.ExecuteLines(request, null, null, null);
        }
        /// <summary>
        /// Send the command "Stop" to the device.
        /// </summary>
        public override void Stop()
        {
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, "/cgi-bin/operator/ptzset?move=stop"));
            CgiExecutor.ExecuteLines(request, null, null, null);
            // Clearing the last direction makes the next MoveContinuous send a command even when
            // its direction matches the one before the stop.
            controlDX = null;
            controlDY = null;
        }
        /// <summary>
        /// Send the command "Movement" to the device.
        /// </summary>
        /// <param name="dx">Motion along the X axis</param>
        /// <param name="dy">Motion along the Y axis</param>
        protected override void MoveContinuous(int dx, int dy)
        {
            var sdx = Math.Sign(dx);
            var sdy = Math.Sign(dy);
            // Only the sign of each axis picks the direction, so a change of speed alone sends
            // nothing; the request goes out only when the direction changes.
            if (sdx == controlDX && sdy == controlDY) return;
            controlDX = sdx;
            controlDY = sdy;
            // The branches below cover every pair of signs, so direct always ends up set; dx = dy
            // = 0 falls into the first branch and leaves it null.
            string direct = null;
            if (dy == 0)
            {
                if (dx > 0)
                    direct = "right";
                else if (dx < 0)
                    direct = "left";
            }
            else
            if (dx == 0)
            {
                if (dy > 0)
                    direct = "up";
                else if (dy < 0)
                    direct = "down";
            }
            else
            if (dy > 0 && dx < 0)
            {
                direct = "upleft";
            }
            else
            if (dy < 0 && dx < 0)
            {
                direct = "downleft";
            }
            else
            if (dy > 0 && dx > 0)
            {
                direct = "upright";
            }
            else
            {
                direct = "downright";
            }
            // "move=repeat" is sent along with the direction on every call.
            var request = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, string.Format(@"/cgi-bin/operator/ptzset?move={0}&move=repeat", direct)));
            CgiExecutor.ExecuteLines(request, null, null, null);
        }
    }
}
