/*
 * Drives a camera's pan, tilt, zoom and presets by sending HTTP GET requests to its cgi-bin
 * scripts through CameraHttpClient3. Reinitialization reads the key/value list from sysinfo.cgi,
 * rejects cameras lacking the required PTZ bits, sets Capabilities and fills PresetNames, which
 * SetPresetPosition later indexes. Step commands send one request per axis or zoom step, while
 * continuous commands start a repeating-request loop kept in _requestLoop. Every movement first
 * calls Stop so that a running loop ends before new requests go out, and CleanUp stops the loop
 * and drops the reference.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.PTZ;


namespace MideDor
{
    class CgiPtzDriver : PtzControllerBase
    {
        /// <summary>
        /// Handle of the repeating-request loop started by the continuous move and zoom methods; it
        /// is null until one starts and again after CleanUp, while Stop leaves it assigned.
        /// </summary>
        protected WorkerThread _requestLoop;

        public CgiPtzDriver(String address, String login, String password)
            : base(address, login, password)
        {

        }

        /// <summary>
        /// Walks the sysinfo pairs once: the first key containing PTZEnabled is read as a bitmask,
        /// and keys containing Preset supply preset names until their numeric suffix changes.
        /// </summary>
        public override void Reinitialization()
        {
            Dictionary<String, String> parameters = CameraHttpClient3.GetKeyValues(Credentials, BaseUrl + "cgi-bin/sysinfo.cgi");

            var presetNames = new List<string>();
            bool ptzChecked = false, just_preset_1_is_supported = false;
            int cur_preset_ind = -1;

            // Capabilities are reset on every call, so values from an earlier run don't carry
            // over.
            Capabilities.AbsoluteZoomSupports = Capabilities.AreaZoomSupports = Capabilities.MaxMinZoomSupports = Capabilities.MoveToSupports = false;

            //по умолчанию
            Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = Capabilities.HomePositionSupports = true;

            Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;

            foreach (var x in parameters)
            {

                // Only the first PTZEnabled key is handled; ptzChecked is set even when its value
                // doesn't parse as an integer, and in that case no bit is checked and nothing is
                // thrown.
                if (!ptzChecked && x.Key.IndexOf("PTZEnabled") != -1)
                {
                    Int32 aa;

                    if (Int32.TryParse(x.Value, out aa))
                    {
                        var pre = "Камера не поддерживает функцию ";

                        // Bits 1, 4 and 8 are required, and a missing one aborts with an exception
                        // naming the function; for example 29 (1+4+8+16) passes and keeps zoom,
                        // while 13 (1+4+8) passes but clears ZoomSupports.
                        if ((aa & 1) == 0)
                            throw new Exception(pre + " управления");

                        if ((aa & 4) == 0)
                            throw new Exception(pre + " поворота");

                        if ((aa & 8) == 0)
                            throw new Exception(pre + " наклона");

                        if (
                            ((aa & 16) == 0)
                        )
                        {
                            Capabilities.ZoomSupports = false;
                        }

                        // When bit 32 is set, a focus=near request is sent right away during
                        // initialization.
                        if (
                            ((aa & 32) != 0))
                        {
                            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/camctrl.cgi?focus=near");
                        }
                    };

                    ptzChecked = true;
                }
                else if (!just_preset_1_is_supported)
                {
                    if (x.Key.IndexOf("Preset") != -1)
                    {
                        // The text after the last '-' is parsed as the preset index; keys with no
                        // '-' or a non-numeric suffix are still added as names.
                        int __i = x.Key.LastIndexOf('-');

                        if (__i != -1)
                        {
                            int pr;

                            if (Int32.TryParse(x.Key.Substring(__i + 1, x.Key.Length - __i - 1), out pr))
                            {
                                // The first parsed index is remembered, and the first key with a
                                // different index sets just_preset_1_is_supported, is itself
                                // skipped, and stops all later Preset keys; with suffixes -1, -1,
                                // -2 met in that order, only the two -1 values become names.
                                if (cur_preset_ind == -1)
                                    cur_preset_ind = pr;
                                else if (cur_preset_ind != pr)
                                {
                                    just_preset_1_is_supported = true;

                                    continue;
                                }

                            };
                        };

                        presetNames.Add(x.Value);
                    }
                }
            }

            // Names keep the dictionary's enumeration order, and that position is the index later
            // passed to SetPresetPosition.
            PresetNames = presetNames.ToArray();
        
        }



        public override void CleanUp()
        {
            if (_requestLoop != null)
            {
                _requestLoop.Stop();
                _requestLoop = null;
            }
        }

        public override string[] GetPresetsNames()
        {
            return PresetNames;
        }
        /// <summary>
        /// The index must lie within PresetNames or the array access throws; the stored name, not
        /// the index, is sent to recall.cgi.
        /// </summary>
        public override void SetPresetPosition(int index)
        {
            Stop();

            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/recall.cgi?recall=" + PresetNames[index]);
        }
        public override void MoveToHome()
        {
            Stop();

            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/camctrl.cgi?move=home");
        }
        /// <summary>
        /// Stops a running loop but keeps the reference, so a later Stop or CleanUp calls Stop on
        /// it again.
        /// </summary>
        public override void Stop()
        {
            _requestLoop?.Stop();
        }
        public override void StepMove(int panSpeed, int tiltSpeed)
        {
            Stop();

            // Maps magnitudes 1..100 onto -5..5 with integer division: 100 gives 10*99/99-5 = 5,
            // 50 gives 490/99-5 = 4-5 = -1, and 1 gives -5; the sign of the input only picks the
            // direction.
            Int32 speedpan = 10 * (Math.Abs(panSpeed) - 1) / (100 - 1) - 5,
                speedtilt = 10 * (Math.Abs(tiltSpeed) - 1) / (100 - 1) - 5;

            string u;

            // Pan and tilt go out as two separate requests, pan first, and a zero axis sends
            // nothing.
            if (panSpeed != 0)
            {
                u = BaseUrl + "cgi-bin/camctrl.cgi?&speedpan=" + speedpan.ToString() + "&move=";
                if (panSpeed > 0)
                    u += "right";
                else
                    u += "left";

                CameraHttpClient3.SendRequest(Credentials, u);
            }

            if (tiltSpeed != 0)
            {
                u = BaseUrl + "cgi-bin/camctrl.cgi?&speedtilt=" + speedtilt.ToString() + "&move=";

                if (tiltSpeed > 0)
                    u += "up";
                else
                    u += "down";

                CameraHttpClient3.SendRequest(Credentials, u);
            }

        }

        protected override void MoveContinuous(int panSpeed, int tiltSpeed)
        {
            Stop();

            // Same mapping as StepMove, but a zero axis gets speed 0 and no URL.
            Int32 speedpan = panSpeed != 0 ? 10 * (Math.Abs(panSpeed) - 1) / (100 - 1) - 5 : 0,
                speedtilt = tiltSpeed != 0 ? 10 * (Math.Abs(tiltSpeed) - 1) / (100 - 1) - 5 : 0;

            // cnt counts the non-zero axes and sizes the URL array, so vs holds pan then tilt when
            // both move and the single active axis otherwise; with both speeds zero the array is
            // empty.
            int cnt = 0;

            if (panSpeed != 0)
                cnt++;

            if (tiltSpeed != 0)
                cnt++;

            var vs = new string[cnt];

            if (cnt == 2)
            {
                vs[0] = BaseUrl + "cgi-bin/camctrl.cgi?&speedpan=" + speedpan.ToString() + "&move=";
                if (panSpeed > 0)
                    vs[0] += "right";
                else
                    vs[0] += "left";

                vs[1] = BaseUrl + "cgi-bin/camctrl.cgi?&speedtilt=" + speedtilt.ToString() + "&move=";

                if (tiltSpeed > 0)
                    vs[1] += "up";
                else
                    vs[1] += "down";
            }
            else if(cnt == 1)
            {
                if (panSpeed != 0)
                {
                    vs[0] = BaseUrl + "cgi-bin/camctrl.cgi?&speedpan=" + speedpan.ToString() + "&move=";
                    if (panSpeed > 0)
                        vs[0] += "right";
                    else
                        vs[0] += "left";
                }
                else
                {
                    vs[0] = BaseUrl + "cgi-bin/camctrl.cgi?&speedtilt=" + speedtilt.ToString() + "&move=";

                    if (tiltSpeed > 0)
                        vs[0] += "up";
                    else
                        vs[0] += "down";
                }
            }

            // The URLs are repeated with an interval argument of 100, and the returned handle is
            // kept so Stop can end the movement.
            _requestLoop = CameraHttpClient3.StartRepeatingRequests(Credentials, vs, 100, null);
            
        }

        public override void StepZoomIn(int zoomSpeed)
        {
            Stop();

            // zoomSpeed goes into the formula without Math.Abs; for example 75 gives 740/99-5 =
            // 7-5 = 2.
            Int32 speedzoom = 10 * (zoomSpeed - 1) / (100 - 1) - 5;

            // Zooming in sends zoom=tele; StepZoomOut below sends zoom=wide.
            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/camctrl.cgi?speedzoom=" + speedzoom.ToString() + "&zoom=tele");
        }

        public override void StepZoomOut(int zoomSpeed)
        {
            Stop();

            Int32 speedzoom = 10 * (zoomSpeed - 1) / (100 - 1) - 5;

            CameraHttpClient3.SendRequest(Credentials, BaseUrl + "cgi-bin/camctrl.cgi?speedzoom=" + speedzoom.ToString() + "&zoom=wide");
        }

        protected override void ZoomInContinuous(int zoomSpeed)
        {
            Stop();

            Int32 speedzoom = 10 * (zoomSpeed - 1) / (100 - 1) - 5;

            var vs = new string[] { BaseUrl + "cgi-bin/camctrl.cgi?speedzoom=" + speedzoom.ToString() + "&zoom=tele" };

            // Zoom repeats with an interval argument of 1500, much longer than the 100 used for
            // continuous movement.
            _requestLoop = CameraHttpClient3.StartRepeatingRequests(Credentials, vs, 1500, null);
        }

        protected override void ZoomOutContinuous(int zoomSpeed)
        {
            Stop();

            Int32 speedzoom = 10 * (zoomSpeed - 1) / (100 - 1) - 5;

            var vs = new string[] { BaseUrl + "cgi-bin/camctrl.cgi?speedzoom=" + speedzoom.ToString() + "&zoom=wide" };

            // Mirrors ZoomInContinuous with zoom=wide and the same 1500 interval argument.
            _requestLoop = CameraHttpClient3.StartRepeatingRequests(Credentials, vs, 1500, null);
        }
    }
}
