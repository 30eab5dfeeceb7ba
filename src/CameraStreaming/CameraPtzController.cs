/*
 * Drives a camera's pan, tilt, zoom and presets with HTTP CGI requests built from the stored
 * connection parameters. Pan/tilt moves, home, preset recall and click-to-centre seeks become GET
 * requests, sent through SendCommand or an identical inline sequence. Zoom uses POST bodies
 * through HttpRequestExecutor, and every request goes through the one shared CgiWebClient.
 * Starting a zoom sets isZooming, and Stop reads that flag to decide whether to send a zoom-stop,
 * so Stop only ever halts zoom.
 */
using System;
using System.Drawing;
using System.Net;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoProi20DA1RP.PTZ;
using MideDor.DevCon.SyleBex.Models.Sylebex_CoProi20DA1RP;

namespace CameraStreaming
{
    internal class CameraPtzController : StreamHelpers.PtzControllerBase
    {
        private readonly ConnectionParameters cameraParameters;
        /// <summary>
        /// Holds the last direction chosen by ContinuousMove; its enum value, cast to int, becomes
        /// the move code in the URL.
        /// </summary>
        private PtzCommands currentCommand;
        private readonly PresetReader presetReader;

        /// <summary>
        /// Set by each zoom start and cleared by Stop, so a zoom-stop is sent only after a zoom was
        /// started.
        /// </summary>
        private bool isZooming;
        private readonly CgiWebClient httpSession = new CgiWebClient(false);

        public CameraPtzController(ConnectionParameters connectionParameters)
            : base(connectionParameters)
        {
            cameraParameters = connectionParameters;

            presetReader = new PresetReader(cameraParameters);
        }

        public override void InitializeCapabilities()
        {
            base.Capabilities.MoveToSupports = true;
            // Both direction sets are written as raw integer casts, not named flags.
            base.Capabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
            base.Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection)0;
            base.Capabilities.HomePositionSupports = true;
            base.Capabilities.ContiniousZoomSupports = true;
            base.Capabilities.ZoomSupports = true;
        }

        public override string[] GetPresets()
        {
            return presetReader.ReadPresets();
        }

        public override void GoHome()
        {
            SendCommand($"/cgi-bin/camctrl.cgi?move=3");
        }

        public override void GoToPreset(int presetIndex)
        {
            // Callers pass a zero-based index and the point parameter is one-based: index 0
            // requests point=1, index 4 requests point=5. The request is then built exactly as in
            // SendCommand.
            string url = $"/cgi-bin/preset.cgi?point={presetIndex + 1}";

            var connectionInfo = new StreamHelpers.RequestSettings(cameraParameters, url);
            connectionInfo.SetAuthenticationType(WebRequestAuthenticationType.Basic);
            WebRequest webRequest = StreamHelpers.WebRequestFactory.CreateGetRequest(connectionInfo);
            httpSession.DownloadString(webRequest, null, null, null);
        }

        public override void ContinuousMove(int panSpeed, int tiltSpeed)
        {
            // With both speeds zero no command is sent;
            // speed magnitude is ignored, only the sign is used.
            if (panSpeed > 0 && tiltSpeed > 0)
            {
               currentCommand = PtzCommands.UpRight;
            }
            else if (panSpeed > 0 && tiltSpeed < 0)
            {
               currentCommand = PtzCommands.DownRight;
            }
            else if (panSpeed < 0 && tiltSpeed > 0)
            {
               currentCommand = PtzCommands.UpLeft;
            }
            else if (panSpeed < 0 && tiltSpeed < 0)
            {
               currentCommand = PtzCommands.DownLeft;
            }
            else if (panSpeed > 0 && tiltSpeed == 0)
            {
               currentCommand = PtzCommands.Right;
            }
            else if (panSpeed < 0 && tiltSpeed == 0)
            {
               currentCommand = PtzCommands.Left;
            }
            else if (panSpeed == 0 && tiltSpeed > 0)
            {
               currentCommand = PtzCommands.Up;
            }

            else if (panSpeed == 0 && tiltSpeed < 0)
            {
               currentCommand = PtzCommands.Down;
            }
            else
            {
               return;
            }

            var url = $"/cgi-bin/camctrl.cgi?move={(int)currentCommand}";
            SendCommand(url);
        }

        /// <summary>
        /// Wraps the relative CGI path with the stored connection parameters, forces Basic
        /// authentication and issues a GET; the downloaded response text is discarded.
        /// </summary>
        private void SendCommand(string url)
        {
            var connectionInfo = new StreamHelpers.RequestSettings(cameraParameters, url);
            connectionInfo.SetAuthenticationType(WebRequestAuthenticationType.Basic);
            WebRequest webRequest = StreamHelpers.WebRequestFactory.CreateGetRequest(connectionInfo);
            httpSession.DownloadString(webRequest, null, null, null);
        }

        public override void SeekToPoint(Point point, Size containerSize)
        {
            // Only five exact container sizes give a non-zero seek value, from 1 for 1280x1024
            // down to 5 for 176x144; any other size, including a scaled one, sends seek=0.
            int zoomPos = 0;
            if (containerSize.Width == 1280 && containerSize.Height == 1024)
            {
                zoomPos = 1;
            }
            else if (containerSize.Width == 1280 && containerSize.Height == 800)
            {
                zoomPos = 2;
            }
            else if (containerSize.Width == 640 && containerSize.Height == 480)
            {
                zoomPos = 3;
            }
            else if (containerSize.Width == 320 && containerSize.Height == 240)
            {
                zoomPos = 4;
            }
            else if (containerSize.Width == 176 && containerSize.Height == 144)
            {
                zoomPos = 5;
            }

            int containerSizeHalfWidth = containerSize.Width / 2;
            int containerSizeHalfHeight = containerSize.Height / 2;

            // Offsets are absolute pixel distances from the centre in container coordinates, and
            // the halves are rounded down, e.g. width 641 gives 320.
            int xOffset = Math.Abs(containerSizeHalfWidth - point.X);
            int yOffset = Math.Abs(containerSizeHalfHeight - point.Y);

            string direction = string.Empty;
            string upDown = string.Empty;
            // A point exactly at the centre falls in the first branch; a point on a centre line
            // is treated as right or down of it, where its offset on that axis is zero.
            if (point.X >= containerSizeHalfWidth && point.Y >= containerSizeHalfHeight)
            {
                direction = "right";
                upDown = "down";
            }
            else if (point.X < containerSizeHalfWidth && point.Y >= containerSizeHalfHeight)
            {
                direction = "left";
                upDown = "down";
            }
            else if (point.X >= containerSizeHalfWidth && point.Y < containerSizeHalfHeight)
            {
                direction = "right";
                upDown = "up";
            }
            else if (point.X < containerSizeHalfWidth && point.Y < containerSizeHalfHeight)
            {
                direction = "left";
                upDown = "up";
            }



            // Example: a 640x480 container and point (400,100) give halves 320 and 240, offsets 80
            // and 140, and the right/up branch, so the URL is seek=3&seek_up=140&seek_right=80.
            // The four branches cover every case, so the empty defaults never reach this line.
            string url = $"/cgi-bin/camctrl.cgi?seek={zoomPos}&seek_{upDown}={yOffset}&seek_{direction}={xOffset}";
            SendCommand(url);
        }

        /// <summary>
        /// The speed argument is ignored here and in ZoomOut.
        /// </summary>
        protected override void ZoomIn(int speed)
        {
            SendZoomCommand("In");
        }

        protected override void ZoomOut(int speed)
        {
            SendZoomCommand("Out");
        }


        private void SendZoomCommand(string zoomDirection)
        {
            // The body is two CRLF-separated lines, an action line and a Zoom(...) call whose
            // value is ZoomIn or ZoomOut; StopZoom uses the same layout with ZoomStop.
            var zoomCommand = $"Action=write_string\r\nZoom(value=Zoom{zoomDirection})";
            HttpRequestExecutor.ExecutePostRequest(httpSession, cameraParameters, "/cgi-bin/CameraControl.cgi", zoomCommand);

            // Set only after the POST returns, so a request that throws leaves the flag unchanged
            // and Stop sends no stop for it.
            isZooming = true;
        }

       

        public override void Stop()
        {
            if (isZooming)
            {
                // Cleared before the stop request, so if that request throws a later Stop does not
                // retry it.
                isZooming = false;
                StopZoom();
            }
        }

        private void StopZoom()
        {
            var zoomCommand = $"Action=write_string\r\nZoom(value=Zoom{"Stop"})";
            HttpRequestExecutor.ExecutePostRequest(httpSession, cameraParameters, "/cgi-bin/CameraControl.cgi", zoomCommand);
        }
    }
}
