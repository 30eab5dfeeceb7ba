/*
 * Drives a pan-tilt-zoom camera by sending one HTTP CGI request per operation through
 * CameraHttpClient3, with each URL built from BaseUrl and sent with Credentials. Reinitialization
 * has to run first, because it fills PresetNames, which SetPresetPosition indexes, and sets the
 * Capabilities flags. Continuous move, zoom and focus calls record what they started in
 * lastAction, and Stop reads it to choose which motion to halt. Manual focus switches autofocus
 * off once, tracked by _lockAutoFocus, until SetAutoFocus or Reinitialization clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices.PTZ;
using System.Drawing;
using PtzAction = Basic.Device.Ptz.Enums.PtzAction;

namespace MideDor
{
    public class CgiPtzController4 : PtzControllerBase
    {
        /// <summary>
        /// True once the autofocus-off request has been sent; turnOffAutoFocus checks it so that a
        /// series of focus moves sends that request only once.
        /// </summary>
        bool _lockAutoFocus;

        public CgiPtzController4(string name, string url, string supports)
            : base(name, url, supports) { }

        /// <summary>
        /// Read by Stop to pick the stop request. Preset, home, step move and MoveTo calls leave it
        /// unchanged, and Stop does not reset it.
        /// </summary>
        PtzAction lastAction = PtzAction.No;

        public override void Reinitialization()
        {
            // Clearing the flag makes the first manual focus move send the autofocus-off request.
            _lockAutoFocus = false;

            var presets = new List<string>();

            // PresetNames are named "1" to "20". The index passed to SetPresetPosition selects from
            // this array, so id 0 means preset "1".
            for (int i = 1; i <= 20; i++)
            {
                presets.Add(i.ToString());
            }

            PresetNames = presets.ToArray();

            Capabilities.MoveToSupports = Capabilities.ZoomSupports = Capabilities.MaxMinZoomSupports =
                Capabilities.ManualFocusSupports = Capabilities.AutoFocusSupports = true;
            Capabilities.HomePositionSupports = true;
            Capabilities.ContiniousZoomSupports = true;
            Capabilities.ContiniousFocusSupports = true;

            // None is listed alongside the eight directions; a StepMove with both directions zero
            // sends nothing.
            Capabilities.SupportedStepMoveDirections = PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.Left | PanTiltDirection.Right |
                PanTiltDirection.UpLeft | PanTiltDirection.UpRight | PanTiltDirection.DownLeft | PanTiltDirection.DownRight | PanTiltDirection.None;

        }

        #region presets

        public override string[] GetPresetsNames()
        {
            return PresetNames;
        }

        /// <summary>
        /// After Reinitialization, id must be 0 to 19, or the PresetNames index throws. The camera
        /// receives the name, not the index, so id 4 sends gotoserverpresetno=5.
        /// </summary>
        public override void SetPresetPosition(int id)
        {
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?gotoserverpresetno={1}", BaseUrl, PresetNames[id]));
        }

        #endregion

        #region Absolute home

        public override void MoveToHome()
        {
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?move=home", BaseUrl));
        }

        #endregion

        #region Stop

        /// <summary>
        /// A pan-tilt move is stopped with zero pan and tilt speeds. Both zoom actions share the
        /// zoom stop, and both focus actions share the focus stop. While lastAction is still No,
        /// nothing is sent, and because lastAction stays set, calling Stop twice sends the same
        /// stop request twice.
        /// </summary>
        public override void Stop()
        {
            switch (lastAction)
            {
                case PtzAction.Move:
                    stopPanTilt();
                    break;
                case PtzAction.ZoomIn:
                    stopZoomCommand();
                    break;
                case PtzAction.ZoomOut:
                    stopZoomCommand();
                    break;
                case PtzAction.FocusNear:
                    stopFocusCommand();
                    break;
                case PtzAction.FocusFar:
                    stopFocusCommand();
                    break;
            }
        }

        void stopPanTilt()
        {
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0", BaseUrl));
        }

        void stopZoomCommand()
        {
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=0", BaseUrl));
        }

        void stopFocusCommand()
        {
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuousfocusmove=0", BaseUrl));
        }

        #endregion

        #region StepMove

        /// <summary>
        /// When both directions are zero, no branch assigns a value, so no request is sent.
        /// </summary>
        public override void StepMove(int panDirection, int tiltDirection)
        {
            // The helper's single array slot holds the complete request URL, or null when no
            // direction branch matched.
            var directiveString = getStepMoveDirectiveString(panDirection, tiltDirection);

            if (directiveString[0] == null)
                return;

            CameraHttpClient3.SendRequest(Credentials, directiveString[0]);
        }

        #endregion

        #region Move Ptz

        /// <summary>
        /// pan and tilt go into the URL unchanged as signed speeds; a call with 0,0 sends the same
        /// request as stopPanTilt.
        /// </summary>
        protected override void MoveContinuous(int pan, int tilt)
        {
            lastAction = PtzAction.Move;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouspantiltmove={1},{2}", BaseUrl, pan, tilt));
        }

        #endregion

        #region Zoom

        public override void StepZoomIn(int xspeed)
        {
            lastAction = PtzAction.ZoomIn;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?rzoom={1}", BaseUrl, xspeed));
        }

        public override void StepZoomOut(int xspeed)
        {
            lastAction = PtzAction.ZoomIn;

            // The minus sign is written before the placeholder, so an xspeed of 10 becomes
            // rzoom=-10, and direction is carried only by that sign.
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?rzoom=-{1}", BaseUrl, xspeed));
        }

        protected override void ZoomInContinuous(int speed)
        {
            lastAction = PtzAction.ZoomIn;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove={1}", BaseUrl, speed));
        }

        protected override void ZoomOutContinuous(int speed)
        {
            lastAction = PtzAction.ZoomIn;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-{1}", BaseUrl, speed));
        }

        public override void ZoomTele()
        {
            lastAction = PtzAction.ZoomIn;

            // A fixed value of 100 replaces a caller speed, and ZoomWide sends -100. Both record a
            // zoom action, so Stop halts them with the zoom stop.
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=100", BaseUrl));
        }

        public override void ZoomWide()
        {
            lastAction = PtzAction.ZoomIn;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?continuouszoommove=-100", BaseUrl));
        }

        #endregion

        #region MoveTo

        public override void MoveTo(Point point, Size size)
        {
            // The point goes in as center and the size as image height then width, with no
            // scaling. lastAction is untouched, so a later Stop acts on the previous continuous
            // action.
            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/com/ptz.cgi?center={1},{2}&imageheight={3}&imagewidth={4}&stream=jpeg ", BaseUrl, point.X, point.Y, size.Height, size.Width));
        }

        #endregion

        #region Focus

        public override void SetAutoFocus()
        {
            CameraHttpClient3.SendRequest(Credentials, String.Format("{0}cgi-bin/ptz_HD.cgi?autofocus=on", BaseUrl));
            // Cleared after the request, so the next manual focus move sends autofocus-off again.
            _lockAutoFocus = false;
        }

        /// <summary>
        /// Focus requests go to ptz_HD.cgi rather than com/ptz.cgi, with near focus sent as a
        /// negative speed and far focus as a positive one.
        /// </summary>
        protected override void FocusNearContinuous(int speed)
        {
            turnOffAutoFocus();

            lastAction = PtzAction.FocusNear;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/ptz_HD.cgi?continuousfocusmove=-{1}", BaseUrl, speed));
        }

        protected override void FocusFarContinuous(int speed)
        {
            turnOffAutoFocus();

            lastAction = PtzAction.FocusFar;

            CameraHttpClient3.SendRequest(Credentials, string.Format("{0}cgi-bin/ptz_HD.cgi?continuousfocusmove={1}", BaseUrl, speed));
        }

        /// <summary>
        /// Sends autofocus-off only while _lockAutoFocus is false and then sets the flag, so a run
        /// of focus moves adds one extra request at most.
        /// </summary>
        void turnOffAutoFocus()
        {
            if (_lockAutoFocus == false)
            {
                //Отряхивание автофокуса
                CameraHttpClient3.SendRequest(Credentials, String.Format("{0}cgi-bin/com/ptz.cgi?autofocus=off", BaseUrl));
                _lockAutoFocus = true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the signs of the two values count: positive pan is right and positive tilt is up.
        /// The two if chains never both assign, since the first needs both values nonzero and the
        /// second needs one of them zero. For example, pan 3 with tilt -1 gives move=downright,
        /// while pan 0 with tilt 0 leaves the slot null.
        /// </summary>
        string[] getStepMoveDirectiveString(int panDirection, int tiltDirection)
        {
            var pairs = new string[1];

            if ((panDirection > 0) && (tiltDirection > 0))
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=upright", BaseUrl);
            }
            else if (panDirection > 0 && tiltDirection < 0)
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=downright", BaseUrl);
            }
            else if (panDirection < 0 && tiltDirection > 0)
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=upleft",  BaseUrl);
            }
            else if (panDirection < 0 && tiltDirection < 0)
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=downleft", BaseUrl);
            }

            if ((panDirection > 0) && (tiltDirection == 0))
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=right", BaseUrl);
            }
            else if (panDirection < 0 && tiltDirection == 0)
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=left", BaseUrl);
            }
            else if (panDirection == 0 && tiltDirection > 0)
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=up", BaseUrl);
            }
            else if (panDirection == 0 && tiltDirection < 0)
            {
                pairs[0] = string.Format("{0}cgi-bin/com/ptz.cgi?move=down", BaseUrl);
            }

            return pairs;
        }

        #endregion
    }
}
