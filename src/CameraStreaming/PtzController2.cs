/*
 * Drives a PTZ camera with XML requests built on an ISAPI-style base controller. Absolute position
 * is read and written through one PTZInfo resource on channel 1, converting between degrees and
 * device units. Relative moves read the current position, add the deltas and write the result
 * back. Screen-point moves send a position3D body that uses the mapped point as both start and
 * end. Continuous moves fill base-class format strings with scaled speeds.
 */
namespace CameraStreaming
{
    using Gardalor.IpDevices.PTZ;
    using StreamHelpers;
    using System.Drawing;
    using System.Threading;

    internal class PtzController2 : IsapiPtzControllerBase
    {
        public PtzController2(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }

        public PtzController2(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, CgiWebClient encryptionScheme) : base(connectionParameters, encryptionScheme)
        {
        }

        public override void ConfigureCapabilities()
        {
            base.ConfigureCapabilities();
            // Adds absolute get and set, relative and move-to support on top of whatever the base
            // class configured.
            this.PtzCapabilities.GetAbsolutePositionSupports = this.PtzCapabilities.SetAbsolutePositionSupports = this.PtzCapabilities.SetRelativePositionSupports = true;
            this.PtzCapabilities.MoveToSupports = true;
        }

        protected override int GetMaxY()
        {
            // The vertical extent of the mapped coordinate space; MoveToScreenPoint flips Y
            // against this value.
            return 10000;
        }

        public override AbsoluteCameraPosition GetAbsolutePosition()
        {
            var ptzInfo = PtzInfo.Parse(this.GetRequest("/CGI/PTZCtrl/channels/1/PTZInfo"));
            if (ptzInfo == null)
            {
                // A response that does not parse reads as position 0, 0, 0 instead of an error.
                return new AbsoluteCameraPosition(0, 0, 0);
            }

            // Pan and zoom are held in hundredths, so a device pan of 27000 gives 270 degrees;
            // tilt goes through CoordinateMapper with the -90..90 degree range and the 1000..19000
            // device range.
            var panDegrees = ptzInfo.Pan / 100;
            var tiltDegrees = (int)CoordinateMapper.ScaleFromDevice(ptzInfo.Tilt, -90, 90, 1000, 19000);
            var zoomFactor = ptzInfo.Zoom / 100;

            return new AbsoluteCameraPosition(panDegrees, tiltDegrees, zoomFactor);
        }

        public override void SetAbsolutePosition(int pan, int tilt, int zoom)
        {
            // Adding 360 before the remainder wraps pans of -360 and above into 0..359: -30 gives
            // 330, and 400 gives 40.
            var panNormalized = (pan + 360) % 360;
            var tiltNormalized = tilt.Clamp(-90, 90);
            var zoomNormalized = zoom.Clamp(0, 100);

            // This reverses the read conversion: zoom 5 is sent as 500, and tilt is mapped back
            // into device units.
            var ptzInfo = new PtzInfo
            {
                Pan = panNormalized * 100,
                Tilt = (int)CoordinateMapper.ScaleToDevice(tiltNormalized, -90, 90, 1000, 19000),
                Zoom = zoomNormalized * 100
            };

            this.PutRequest("/CGI/PTZCtrl/channels/1/PTZInfo", ptzInfo.ToXml());
        }

        public override void MoveRelative(int panDelta, int tiltDelta, double zoomDelta)
        {

            // Takes two round trips: the position is read, offset and written back, so the result
            // passes through the wrap and Clamp in SetAbsolutePosition; for example, pan 350 plus
            // 20 becomes 10.
            var absolute = this.GetAbsolutePosition();
            var newPan = absolute.PanAbsolutePositionInDegrees + panDelta;
            var newTilt = absolute.TiltAbsolutePositionInDegrees + tiltDelta;
            // The cast truncates the zoom delta toward zero, so 1.7 adds 1 and 0.5 adds nothing.
            var newZoom = absolute.ZoomAbsoluteFactor + (int)zoomDelta;

            this.SetAbsolutePosition(newPan, newTilt, newZoom);
        }

        public override void MoveToScreenPoint(Point point, Size size)
        {
            var rr = this.MapToPtzCoordinates(point, size);

            var url = string.Format("/ISAPI/PTZCtrl/channels/{0}/{1}", this.ChannelId, "position3D");
            // Y is measured from the opposite edge for the device, so a mapped Y of 2500 becomes
            // 7500.
            rr.Y = (this.GetMaxY()) - rr.Y;

            var d = "<Position3D>" +
                    @"<Resolution>" +
                    @"<screenX>" + 1280 + "</screenX>" +
                    "<screenY>" + 720 + "</screenY>" +
                    "</Resolution>" +
                    @"<StartPoint>" +
                    "<positionX>" + rr.X + "</positionX>" +
                    "<positionY>" + rr.Y + "</positionY>" +
                    "</StartPoint>" +
                    @"<EndPoint>" +
                    "<positionX>" + rr.X + "</positionX>" +
                    "<positionY>" + rr.Y + "</positionY>" +
                    @"</EndPoint>" +
                    "</Position3D>";

            this.PutRequest(url, d);
            // Blocks the calling thread for one second after the request.
            Thread.Sleep(1000);
        }

        protected override string BuildMoveCommand(int pan, int tilt, int zoom)
        {
            var hasMovement = pan != 0 || tilt != 0;
            var zoomSpeed = this.ScaleSpeed(zoom, 0, 100, true);
            // A zoom-only request uses the zoom format with empty pan and tilt slots; any pan or
            // tilt uses the full move format with all three speeds.
            if (zoom != 0 && !hasMovement)
            {
                return string.Format(this.GetZoomCommandFormat(), string.Empty, string.Empty, zoomSpeed);
            }

            var panSpeed = this.ScaleSpeed(pan, 0, 100, true);
            var tiltSpeed = this.ScaleSpeed(tilt, 0, 100, true);
            return string.Format(this.GetMoveCommandFormat(), panSpeed, tiltSpeed, zoomSpeed);
        }
    }
}
