using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.ACTi.Models.ActiAxExIxQx.Detection
{
    /// <summary>
    /// The A/E/I/Q series' motion stream over HTTP: no file tells its events' form, so it polls the camera's encoder
    /// CGI (the one ActiMotionDetectionHelper reads the areas from, "MOTION_CONFIG") once a second for
    /// "MOTION_STATUS" and reports each change: a value other than 0 is motion.
    /// </summary>
    internal class ACTi_HTTP_DetectionSubStream : CameraStreamBase
    {
        private static readonly Regex MotionStateRegex = new Regex(@"MOTION_STATUS\s*=\s*'?(?<state>\d+)", RegexOptions.IgnoreCase);

        private readonly CgiWebClient _cgiClient = new CgiWebClient();

        private bool? _isMotion;

        public ACTi_HTTP_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            _isMotion = null;
            return true;
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var query = String.Format("/cgi-bin/encoder?USER={0}&PWD={1}&MOTION_STATUS", Uri.EscapeDataString(conParams.Login ?? String.Empty), Uri.EscapeDataString(conParams.Password ?? String.Empty));
                var match = MotionStateRegex.Match(HttpRequestExecutor.ExecuteGetRequest(_cgiClient, conParams, query) ?? String.Empty);
                if (!match.Success)
                    throw new ConnectionException("The camera's reply holds no motion state");

                bool isMotion = match.Groups["state"].Value.Trim('0').Length > 0;
                if (isMotion != _isMotion)
                {
                    if (isMotion)
                        OnMotionDetected(new Rect[0]);
                    else
                        OnNoMotionDetected();
                    _isMotion = isMotion;
                }

                token.WaitHandle.WaitOne(1000);
            }
        }

        protected override void ClearSources()
        {
        }
    }
}
