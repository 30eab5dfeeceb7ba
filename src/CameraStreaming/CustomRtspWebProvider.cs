/*
 * Supplies three stream-side pieces for camera connections. The first is an HTTP base class that
 * opens a GET request, adding Basic credentials when any are set, and keeps the response stream
 * for the frame dispatcher it derives from. The second is a PTZ controller that reports full
 * capabilities and a fixed preset list without contacting a device. The third is an alarm
 * substream that flips its state on a timer. In HttpStreamConnection2, OpenStream fills the
 * request, response and stream fields, and ClearSources releases them and sets them back to null.
 */
using System;
using System.Drawing;
using System.IO;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Classes;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Basic;
using Basic.Device;
using Basic.IO;
using Basic.Device.Extentions;
using Basic.Device.Alarm;
using Basic.Deprecated;
using Basic.Configuration;
using Basic.Device.PTZ.PresetsStorage;
using ZALRAREX = MideDor.DevCon.ZalraRex.Basic;

namespace CameraStreaming
{
    /// <summary>
    /// Readers use responseStream only between OpenStream and ClearSources. OpenStream only ever
    /// returns true, so a failed connect shows up as an exception thrown from GetResponse.
    /// </summary>
    public abstract class HttpStreamConnection2 : StreamHelpers.FrameDispatcher
    {
        protected HttpWebRequest httpRequest;
        protected HttpWebResponse httpResponse;
        protected Stream responseStream;
        /// <summary>
        /// The same value is used for the connect timeout and the read/write timeout of each
        /// request.
        /// </summary>
        protected int timeoutMs;

        public HttpStreamConnection2(ConnectionParameters pConnectionParameters, SubStreamParameters pStreamParameters) : base(pConnectionParameters, pStreamParameters)
        {
            timeoutMs = 15000;
            // A slow connection gets three times the base value, 45000 ms instead of 15000 ms.
            if (IsSlowConnection())
            {
                timeoutMs *= 3;
            }            
        }        
        protected override bool OpenStream(CancellationToken token)
        {
            // Each open gets a fresh ConnectionId and a zeroed byte counter, so counts from an
            // earlier connection do not carry over.
            ConnectionId = Guid.NewGuid();
            ReceivedBytes = 0;

            StreamHelpers.Logger.Info("Installing the HTTP connection with the host.Get-query: " + RequestUrl);
            httpRequest = (HttpWebRequest)WebRequest.Create(RequestUrl);
            httpRequest.Method = "GET";
            httpRequest.UserAgent = StreamHelpers.AppSettings.UserAgent;
            httpRequest.Timeout = timeoutMs;
            httpRequest.ReadWriteTimeout = timeoutMs;

            // Setting Proxy to null makes the request connect directly instead of going through
            // the system default proxy.
            if (StreamHelpers.AppSettings.IsProxyDisabled())
            {
                httpRequest.Proxy = null;
            }

            // The header is sent when either part is non-empty, so a user name with an empty
            // password still produces Basic credentials.
            if (!string.IsNullOrEmpty(Credentials.UserName) ||
                !string.IsNullOrEmpty(Credentials.Password))
            {
                string strDataToBe64 = StreamHelpers.Base64Helper.EncodeCredentials(Credentials.UserName, Credentials.Password);
                httpRequest.Headers.Add(HttpRequestHeader.Authorization, $"Basic {strDataToBe64}");
            }

            // GetResponse blocks until the response headers arrive or the timeout passes, and
            // throws WebException on a timeout or an error status.
            httpResponse = (HttpWebResponse) httpRequest.GetResponse();
            responseStream = httpResponse.GetResponseStream();
            return true;
        }
        protected override void ClearSources()
        {
            // Aborting the request first cancels any transfer still in progress before the stream
            // and response are closed. Each field is set to null afterwards, so a second call
            // finds nothing to release.
            if (httpRequest != null)
            {
                httpRequest.Abort();
                httpRequest = null;
            }

            if (responseStream!=null)
            {
                responseStream.Close();
                responseStream = null;
            }

            if (httpResponse != null)
            {
                httpResponse.Close();
                httpResponse = null;
            }
        }        
    }

    /// <summary>
    /// Stands in for a real PTZ device: the queries return built-in answers, and the movement,
    /// zoom, focus, wiper, washer, patrol and preset overrides have empty bodies.
    /// </summary>
    internal class EmulatedPtzController : StreamHelpers.PtzControllerBase
    {
        /// <summary>
        /// Shared by ApplyCapabilities and GetPresetNames, so both queries are paced by the same
        /// throttle built with 200.
        /// </summary>
        private readonly StreamHelpers.CommandThrottle commandThrottle = new StreamHelpers.CommandThrottle(200);
        public EmulatedPtzController(ConnectionParameters pConnectionParameters) : base(pConnectionParameters)
        {

        }
        public override void ApplyCapabilities()
        {
            commandThrottle.Wait();

            // The chained assignment sets every listed capability flag to true in one statement.
            Capabilities.ContiniousZoomSupports =
            Capabilities.ZoomSupports =
            Capabilities.ContiniousFocusSupports =
            Capabilities.ManualFocusSupports =
            Capabilities.AreaZoomSupports =
            Capabilities.MoveToSupports =
            Capabilities.HomePositionSupports =
            Capabilities.AutoFocusSupports =
            Capabilities.InfraredLightSupports =
            Capabilities.WasherControlSupports =
            Capabilities.WipersControlSupports = true;

            Capabilities.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection) 255;
        }

        public override string[] GetPresetNames()
        {
            commandThrottle.Wait();

            // The list is rebuilt on every call and also stored in the inherited presetNames
            // field, so the field matches the most recent result.
            presetNames = new[]
            {
                "Garage",
                "Door",
                "Street",
                "Hallway",
                "Gate",
                "Main entry",
                "Highway",
                "Lobby",
                "Playroom",
                "Bedroom",
                "House",
                "Road",
                "Shop",
                "Car park",
                "Subway",
                "Lawn",
                "Backyard",
                "Basement",
                "Balcony",
                "Lounge",
                "Reception",
                "Living room",
                "Kitchen",
                "Buttery",
                "Store"
            };
            return presetNames;
        }
        public override void SetZoomLevel(int zoomLevel)
        {
        }
        protected override void ContinuousMove(int panSpeed, int tiltSpeed)
        {
        }
        public override void MoveToPosition(int pan, int tilt)
        {
        }
        protected override void ContinuousZoom(int speed)
        {
        }
        protected override void ContinuousFocus(int speed)
        {
        }
        public override void StopMovement()
        {
        }
        protected override void SetWiperState(int state)
        {
        }
        protected override void SetWasherState(int state)
        {
        }
        public override void MoveToPoint(Point point, Size size)
        {
        }
        public override void ZoomToArea(Rectangle area, Size size)
        {

        }
        
        public override void GoToHomePosition()
        {
        }

        public override void SetAutoFocus()
        {
        }
        public override void SetInfraredLight()
        {
        }
        public override void StartPatrol()
        {
        }

        public override void StopPatrol()
        {

        }
        public override void SavePreset()
        {            
        }
    }

    /// <summary>
    /// Reports AlarmIn data whose state starts false, stays false for a random start delay, and
    /// then flips each time the 30000 ms toggle interval elapses. MdHelper is wired to this
    /// instance's motion callbacks.
    /// </summary>
    internal class TimedAlarmSubStream : AlarmSubStreamBase<bool, IAlarmArea>
    {
        private readonly int initialDelayMs;
        private int? startTimer;
        private bool started;
        private bool alarmState;
        private int? toggleTimer;
        public TimedAlarmSubStream(ConnectionParameters pConnectionParameters, SubStreamParameters pStreamParameters) : base(pConnectionParameters, pStreamParameters)
        {
            MdHelper = new MotionDetectionHelper(pConnectionParameters, this.OnMotionDetected, this.OnMotionLost);
            // Each instance draws its own start delay between 0 and 30000 ms, so instances created
            // together do not toggle in step.
            initialDelayMs = StreamHelpers.RandomHelper.Next(0, 30000);
        }
        protected override AlarmType GetAlarmDataType(bool obj)
        {
            return AlarmType.AlarmIn;
        }
        protected override bool RecieveData(CancellationToken token)
        {
            // Until the start delay has elapsed, the toggle timer is not consulted and the current
            // state, initially false, is returned.
            if (!started)
            {
                started = StreamHelpers.IntervalTimer.HasElapsed(ref startTimer, initialDelayMs, false);
            }
            if (started && StreamHelpers.IntervalTimer.HasElapsed(ref toggleTimer, 30000, false))
            {
                // Each elapsed interval inverts the state, so the reported alarm alternates
                // between on and off.
                alarmState = !alarmState;
            }
            return alarmState;
        }
    }
}
