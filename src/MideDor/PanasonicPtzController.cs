/*
 * Drives a camera's pan, tilt, zoom, preset and home commands by building query URLs on BaseUrl
 * and sending them through CameraHttpClient3 with the stored credentials. Reinitialization probes
 * the camera, reading up to eight preset names and trying a zoom request, to fill in Capabilities
 * and PresetNames. Continuous pan, tilt and zoom hand their URLs to a repeating-request worker
 * kept in _repeatingRequests, while step, preset and home commands send single requests. Every
 * movement command except MoveTo calls Stop first, so only one worker is held at a time, and Stop
 * and CleanUp both stop it and clear the field.
 */
using System;
using System.Collections.Generic;

using Basic.Data;
using System.Web;
using System.Drawing;
using Gardalor.IpDevices.PTZ;


namespace MideDor
{
    internal class PanasonicPtzController : PtzControllerBase
    {
        /// <summary>
        /// Worker returned by StartRepeatingRequests for the current continuous move or zoom; null
        /// when no continuous command is active.
        /// </summary>
        private WorkerThread _repeatingRequests;

        public PanasonicPtzController(string address, string login, string password)
            : base(address, login, password)
        { }

        public override void Reinitialization()
        {
            Capabilities.AbsoluteZoomSupports = false;
            Capabilities.AreaZoomSupports = false;
            Capabilities.MaxMinZoomSupports = false;
            Capabilities.MoveToSupports = true;
            Capabilities.HomePositionSupports = true;
            Capabilities.SupportedStepMoveDirections = (PanTiltDirection)255;

            List<string> presets = new List<string>();
            // Preset slots 1 through 8 are queried in order, and the loop stops at the first reply
            // that has no colon, has nothing after the colon, or contains "-17" after it, so slots
            // past that point are never read. For example, a reply of "x:Gate" adds "Gate".
            for (int i = 1; i < 9; i++)
            {
                string str = CameraHttpClient3.SendRequest(Credentials, BaseUrl + "Get?Func=PresetName&Kind=" + i);
                int pos = str.IndexOf(':');
                if (pos == -1 || (str.Length - pos - 1) == 0) break;
                string tstr = (str.Substring(pos + 1));
                if (tstr.IndexOf("-17") != -1) break;
                presets.Add(tstr);
            }
            // Entries in PresetNames are zero-based while the slots queried above start at 1,
            // which is why SetPresetPosition sends index + 1.
            PresetNames = presets.ToArray();

            // Zoom support is judged from the reply to ZoomMode=6: a reply containing the
            // character 0 counts as success and is followed by a ZoomMode=4 request. Any other
            // reply marks zoom as supported only if it contains "-16".
            string result = CameraHttpClient3.SendRequest(Credentials, BaseUrl + "Set?Func=Zoom&Kind=0&ZoomMode=6");
            if (result.IndexOf("0") != -1)
            {
                CameraHttpClient3.SendRequest(Credentials, BaseUrl + "Set?Func=Zoom&Kind=0&ZoomMode=4");
                Capabilities.ZoomSupports = true;
                Capabilities.ContiniousZoomSupports = true;
            }
            else
            {
                Capabilities.ZoomSupports = result.IndexOf("-16") != -1;
                Capabilities.ContiniousZoomSupports = Capabilities.ZoomSupports;
            }
        }

        public override void CleanUp()
        {
            if (_repeatingRequests != null)
            {
                _repeatingRequests.Stop();
                _repeatingRequests = null;
            }
        }

        /// <summary>
        /// Maps an absolute speed to the Micro value: below 25 gives 1, 25 to 49 gives 0, 50 to 74
        /// gives 2, and 75 or more gives 3. For example, 30 yields 0 and 80 yields 3.
        /// </summary>
        private int GetSpeed(int val)
        {
            if (val < 25)
                return 1;
            if (val < 50)
                return 0;
            if (val < 75)
                return 2;
            return 3;
        }

        public override string[] GetPresetsNames()
        {
            return PresetNames;
        }

        public override void SetPresetPosition(int index)
        {
            Stop();
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "nphControlCamera?Direction=Preset&PresetOperation=Move&Data=" + (index + 1));
        }

        public override void MoveToHome()
        {
            Stop();
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "nphControlCamera?Direction=HomePosition&Sync=0");
        }

        public override void Stop()
        {
            if (_repeatingRequests != null)
            {
                _repeatingRequests.Stop();
                _repeatingRequests = null;
            }
        }

        public override void StepMove(int centralMovespeed, int peripheralMoveSpeed)
        {
            Stop();

            int hspeed = GetSpeed(Math.Abs(centralMovespeed));
            int vspeed = GetSpeed(Math.Abs(peripheralMoveSpeed));

            string url;
            // An axis whose speed is zero sends no request, so StepMove(0, 0) only stops. The
            // speed computed for a zero axis (GetSpeed(0) is 1) is not used.
            if (centralMovespeed != 0)//выбор направления для поворота в горизонтальной плоскости
            {
                // The sign picks the DegMode: a positive central speed sends 6 and a negative one
                // sends 4. For tilt, a positive speed sends 8 and a negative one sends 2.
                url = BaseUrl + "Set?Func=Pan&Kind=0&Micro=" + hspeed + "&DegMode=";
                if (centralMovespeed > 0)
                    url += "6";
                else
                    url += "4";
                CameraHttpClient3.SendRequest(Credentials, url);
            }

            if (peripheralMoveSpeed != 0)//выбор направления для поворота в вертикальной плоскости
            {
                url = BaseUrl + "Set?Func=Tilt&Kind=0&Micro=" + vspeed + "&DegMode=";
                if (peripheralMoveSpeed > 0)
                    url += "8";
                else
                    url += "2";
                CameraHttpClient3.SendRequest(Credentials, url);
            }
        }

        protected override void MoveContinuous(int centralMovespeed, int peripheralMoveSpeed)
        {
            Stop();

            int hspeed = centralMovespeed == 0 ? 0 : GetSpeed(Math.Abs(centralMovespeed));
            int vspeed = peripheralMoveSpeed == 0 ? 0 : GetSpeed(Math.Abs(peripheralMoveSpeed));
            // counter sizes urls to the number of moving axes, and the pan URL comes first when
            // both axes move. With both speeds zero, an empty array is passed to
            // StartRepeatingRequests.
            int counter = 0;

            if (centralMovespeed != 0) counter++;
            if (peripheralMoveSpeed != 0) counter++;

            string[] urls = new string[counter];
            if (counter == 2)
            {
                urls[0] = BaseUrl + "Set?Func=Pan&Kind=0&Micro=" + hspeed + "&DegMode=";
                if (centralMovespeed > 0)
                    urls[0] += "6";
                else
                    urls[0] += "4";
                urls[1] = BaseUrl + "Set?Func=Tilt&Kind=0&Micro=" + vspeed + "&DegMode=";
                if (peripheralMoveSpeed > 0)
                    urls[1] += "8";
                else
                    urls[1] += "2";
            }
            else if (counter == 1)
            {
                if (centralMovespeed != 0)
                {
                    urls[0] = BaseUrl + "Set?Func=Pan&Kind=0&Micro=" + hspeed + "&DegMode=";
                    if (centralMovespeed > 0)
                        urls[0] += "6";
                    else
                        urls[0] += "4";
                }
                else
                {
                    urls[0] = BaseUrl + "Set?Func=Tilt&Kind=0&Micro=" + vspeed + "&DegMode=";
                    if (peripheralMoveSpeed > 0)
                        urls[0] += "8";
                    else
                        urls[0] += "2";
                }
            }

            // The returned worker is stored so that the next Stop or CleanUp can stop it; 100 and
            // the listed reply codes are passed through as arguments.
            _repeatingRequests = CameraHttpClient3.StartRepeatingRequests(Credentials, urls, 100, new[] { "-14", "-16", "-12", "-18" });
        }

        /// <summary>
        /// speed is ignored. Zoom in sends ZoomMode=4 and zoom out sends ZoomMode=6, the same
        /// values the continuous variants repeat.
        /// </summary>
        public override void StepZoomIn(int speed)
        {
            Stop();
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "Set?Func=Zoom&Kind=0&ZoomMode=4");
        }

        public override void StepZoomOut(int speed)
        {
            Stop();
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "Set?Func=Zoom&Kind=0&ZoomMode=6");
        }

        protected override void ZoomInContinuous(int speed)
        {
            Stop();
            string[] urls = new string[] { BaseUrl + "Set?Func=Zoom&Kind=0&ZoomMode=4" };
            _repeatingRequests = CameraHttpClient3.StartRepeatingRequests(Credentials, urls, 100, new[] { "-14" });
        }

        protected override void ZoomOutContinuous(int speed)
        {
            Stop();
            string[] urls = new string[] { BaseUrl + "Set?Func=Zoom&Kind=0&ZoomMode=6" };
            _repeatingRequests = CameraHttpClient3.StartRepeatingRequests(Credentials, urls, 100, new[] { "-16" });
        }

        public override void MoveTo(Point pos, Size size)
        {
            // Sends the target point with the frame size it refers to. No Stop call comes before
            // it, so _repeatingRequests is left as it is.
            string s = BaseUrl + "nphControlCamera?Direction=Direct&Width=" + size.Width + "&Height=" + size.Height
                            + "&NewPosition.x=" + pos.X.ToString() + "&NewPosition.y=" + pos.Y.ToString();
            CameraHttpClient3.SendRequest(Credentials, s);
        }
    }
}
