/*
 * Drives a camera's pan, tilt, zoom and focus by building httpapi/SendPTZ GET URLs and sending
 * them through HttpHelper2 with the base class's host and credentials. Presets, home, stop,
 * auto-focus and single steps each go out as one request. Continuous moves share one background
 * caller, which HttpHelper2.Process starts with a CallerParams object. The first Start call
 * creates it and later Start calls only swap its Actions under the params' lock. Stop or
 * ReleaseMove ends it and clears the field, so the next Start builds a new one.
 */
using System;
using System.Threading;

using Gardalor.IpDevices.PTZ;

using Basic;
using Basic.Device.Ptz.Enums;
using Basic.Utils.Threading;

using MacroscopSdk.Cameras;
using MacroscopSdk.Media;

namespace CameraStreaming
{
    public class HttpPtzController : StreamHelpers.PtzControllerBase
    {
        /// <summary>
        /// Background caller for continuous moves; in this class it is non-null only between a
        /// Start call and the next Stop or ReleaseMove, and every Start method reuses it instead of
        /// starting a second one.
        /// </summary>
        private StreamHelpers.ThreadHelper _basicCaller;
        /// <summary>
        /// Parameters handed to the running caller; while it runs, its action URLs are replaced
        /// only inside a lock on its Lock object.
        /// </summary>
        private StreamHelpers.CallerParams _basicCallerParams;

        public HttpPtzController(string p_sourceAddress, string p_userName, string p_userPass)
            : base(p_sourceAddress, p_userName, p_userPass)
        {
            SetMaximumTiltSpeed(20);
        }

        #region Определение методов PtzControllerBase, которые нужно обязательно реализовать

        /// <summary>
        /// Declares zoom (including continuous zoom), auto, manual and continuous focus, a home
        /// position and step moves in every direction.
        /// </summary>
        public override void ApplyCapabilities()
        {
            featuresInfo.ZoomSupports = true;
            featuresInfo.AutoFocusSupports = true;
            featuresInfo.ManualFocusSupports = true;
            featuresInfo.ContiniousZoomSupports = true;

            featuresInfo.HomePositionSupports = true;

            featuresInfo.ContiniousFocusSupports = true;
            featuresInfo.SupportedStepMoveDirections = PanTiltDirection.ALL_DIRECTIONS;
        }
        /// <summary>
        /// Ends continuous movement locally without sending a stop request, unlike Stop; when
        /// nothing is running it does nothing.
        /// </summary>
        public override void ReleaseMove()
        {
            if (_basicCaller != null)
            {
                _basicCaller.Stop();
                _basicCaller = null;
            }
        }
        /// <summary>
        /// Returns the base class's PresetList array itself, the same instance GoToPreset indexes
        /// into.
        /// </summary>
        public override string[] GetPresets()
        {
            return PresetList;
        }
        #endregion

        #region Реализация методов управления

        #region Группа методов позиционирования (PtzControllerBase)
        /// <summary>
        /// presenNumber is a zero-based index into PresetList, and the entry found there is what
        /// goes into PTZ_PRESETGOTO; an index outside the array throws IndexOutOfRangeException
        /// before any request is sent.
        /// </summary>
        public override void GoToPreset(int presenNumber)
        {
            StreamHelpers.HttpHelper2.RequestGetResult(GetAuthenticationCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={1}", GetHost(), PresetList[presenNumber]));
        }
        public override void GoHome()
        {
            StreamHelpers.HttpHelper2.RequestGetResult(GetAuthenticationCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home", GetHost()));
        }
        #endregion
        #region Группа методов управления моторами (PtzControllerBase)

        /// <summary>
        /// The background caller is ended before the stop request goes out, so the stop is the last
        /// command this controller issues; the request is sent even when nothing was running.
        /// </summary>
        public override void Stop()
        {
            if (_basicCaller != null)
            {
                _basicCaller.Stop();
                _basicCaller = null;
            }

            StreamHelpers.HttpHelper2.RequestGetResult(GetAuthenticationCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop", GetHost()));
        }
        /// <summary>
        /// Sends the step URL built by _parseSpeedForStep once, without touching the background
        /// caller.
        /// </summary>
        public override void MoveOnce(int horizontalSpeed, int verticalSpeed)
        {
            var actionCollection = _parseSpeedForStep(horizontalSpeed, verticalSpeed);
            StreamHelpers.HttpHelper2.RequestGetResult(GetAuthenticationCredentials(), actionCollection[0]);
        }
        #endregion
        #region Группа методов когда камера поддерживает непрерывное управление (PtzControllerBase)
        /// <summary>
        /// The first call starts the caller with the new URL. While a caller runs, only its Actions
        /// are swapped, so a change of speed or direction takes effect without a restart. All Start
        /// methods share this caller, so a pan started during a zoom replaces the zoom URL instead
        /// of running beside it.
        /// </summary>
        protected override void StartPanTilt(int horizontalSpeed, int verticalSpeed)
        {
            var actionCollection = _parseSpeedForStep(horizontalSpeed, verticalSpeed);
            if (_basicCaller == null)
            {
                _basicCallerParams = new StreamHelpers.CallerParams(GetAuthenticationCredentials(), actionCollection);
                _basicCaller = StreamHelpers.HttpHelper2.Process(_basicCallerParams);
            }
            else
            {
                lock (_basicCallerParams.Lock)
                {
                    _basicCallerParams.Actions = actionCollection;
                }
            }
        }
        /// <summary>
        /// Same start-or-swap pattern as StartPanTilt, with a zoomin URL.
        /// </summary>
        protected override void StartZoom(int p_zoomSpeed)
        {
            var actionCollection = _parseSpeedForZoom(p_zoomSpeed, ZoomAction.ZOOM_IN);
            if (_basicCaller == null)
            {
                _basicCallerParams = new StreamHelpers.CallerParams(GetAuthenticationCredentials(), actionCollection);
                _basicCaller = StreamHelpers.HttpHelper2.Process(_basicCallerParams);
            }
            else
            {
                lock (_basicCallerParams.Lock)
                {
                    _basicCallerParams.Actions = actionCollection;
                }
            }
        }
        /// <summary>
        /// Same start-or-swap pattern, with a zoomout URL.
        /// </summary>
        protected override void StartZoomOut(int p_zoomSpeed)
        {
            var actionCollection = _parseSpeedForZoom(p_zoomSpeed, ZoomAction.ZOOM_OUT);
            if (_basicCaller == null)
            {
                _basicCallerParams = new StreamHelpers.CallerParams(GetAuthenticationCredentials(), actionCollection);
                _basicCaller = StreamHelpers.HttpHelper2.Process(_basicCallerParams);
            }
            else
            {
                lock (_basicCallerParams.Lock)
                {
                    _basicCallerParams.Actions = actionCollection;
                }
            }
        }
        #endregion
        #region Группа методов управления фокусом (PtzControllerBase)
        /// <summary>
        /// One-shot request with PTZ_FOCUSAUTO=1; any running background caller is left as it is.
        /// </summary>
        public override void autoFocus()
        {
            StreamHelpers.HttpHelper2.RequestGetResult(GetAuthenticationCredentials(), string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1", GetHost()));
        }
        /// <summary>
        /// Same start-or-swap pattern, with a focusfar URL.
        /// </summary>
        protected override void StartFocusFar(int p_focusSpeed)
        {
            var actionCollection = _parseSpeedForFocus(p_focusSpeed, FocusAction.FAR);
            if (_basicCaller == null)
            {
                _basicCallerParams = new StreamHelpers.CallerParams(GetAuthenticationCredentials(), actionCollection);
                _basicCaller = StreamHelpers.HttpHelper2.Process(_basicCallerParams);
            }
            else
            {
                lock (_basicCallerParams.Lock)
                {
                    _basicCallerParams.Actions = actionCollection;
                }
            }
        }
        /// <summary>
        /// Same start-or-swap pattern, with a focusnear URL.
        /// </summary>
        protected override void StartFocusNear(int p_focusSpeed)
        {
            var actionCollection = _parseSpeedForFocus(p_focusSpeed, FocusAction.NEAR);
            if (_basicCaller == null)
            {
                _basicCallerParams = new StreamHelpers.CallerParams(GetAuthenticationCredentials(), actionCollection);
                _basicCaller = StreamHelpers.HttpHelper2.Process(_basicCallerParams);
            }
            else
            {
                lock (_basicCallerParams.Lock)
                {
                    _basicCallerParams.Actions = actionCollection;
                }
            }
        }
        #endregion

        #endregion

        #region Вспомогательные методы, относящиеся ТОЛЬКО К КОНКРЕТНОЙ КАМЕРЕ, реализующей API PtzControllerBase

        /// <summary>
        /// Each nonzero axis speed is scaled by the integer division (10 + |speed|) / 11, which is
        /// the ceiling of |speed| / 11. For example, speed 1 or 11 gives 1, 12 gives 2, -50 gives
        /// 60 / 11 = 5 and 100 gives 10. The signs pick the direction word, with positive
        /// horizontal meaning right and positive vertical meaning up. Diagonal URLs carry both
        /// values and single-axis URLs only the moving one. With both speeds zero no branch matches
        /// and the single entry stays null.
        /// </summary>
        private string[] _parseSpeedForStep(int horizontalSpeed, int verticalSpeed)
        {
            var horzSpeedIntervals = 0;
            var vertSpeedIntervals = 0;

            if (horizontalSpeed != 0)
                horzSpeedIntervals = (10 + Math.Abs(horizontalSpeed)) / 11;
            if (verticalSpeed != 0)
                vertSpeedIntervals = (10 + Math.Abs(verticalSpeed)) / 11;

            // A one-element array because CallerParams takes an array of URLs; MoveOnce sends
            // entry 0.
            string[] actions = new string[1];
            if (horizontalSpeed > 0 && verticalSpeed > 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{1},{2}&PTZ_TIMEOUT=100", GetHost(), horzSpeedIntervals, vertSpeedIntervals);
            }
            else if (horizontalSpeed > 0 && verticalSpeed < 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{1},{2}&PTZ_TIMEOUT=100", GetHost(), horzSpeedIntervals, vertSpeedIntervals);
            }
            else if (horizontalSpeed < 0 && verticalSpeed > 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{1},{2}&PTZ_TIMEOUT=100", GetHost(), horzSpeedIntervals, vertSpeedIntervals);
            }
            else if (horizontalSpeed < 0 && verticalSpeed < 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{1},{2}&PTZ_TIMEOUT=100", GetHost(), horzSpeedIntervals, vertSpeedIntervals);
            }
            else if (horizontalSpeed > 0 && verticalSpeed == 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{1}&PTZ_TIMEOUT=100", GetHost(), horzSpeedIntervals);
            }
            else if (horizontalSpeed < 0 && verticalSpeed == 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{1}&PTZ_TIMEOUT=100", GetHost(), horzSpeedIntervals);
            }
            else if (horizontalSpeed == 0 && verticalSpeed > 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{1}&PTZ_TIMEOUT=100", GetHost(), vertSpeedIntervals);
            }
            else if (horizontalSpeed == 0 && verticalSpeed < 0)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{1}&PTZ_TIMEOUT=100", GetHost(), vertSpeedIntervals);
            }


            return actions;
        }
        /// <summary>
        /// Uses the same (10 + |speed|) / 11 scaling, so speed 0 gives 0 and 55 gives 5; every
        /// value other than ZOOM_IN produces zoomout.
        /// </summary>
        private string[] _parseSpeedForZoom(int p_zoomSpeed, ZoomAction zoomAction)
        {
            var speedInterval = (10 + Math.Abs(p_zoomSpeed)) / 11;
            string[] actions = new string[1];
            if (zoomAction == ZoomAction.ZOOM_IN)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{1}&PTZ_TIMEOUT=100", GetHost(), speedInterval);
            }
            else
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{1}&PTZ_TIMEOUT=100", GetHost(), speedInterval);
            }

            return actions;
        }
        /// <summary>
        /// Same scaling as the zoom builder; every value other than NEAR produces focusfar.
        /// </summary>
        private string[] _parseSpeedForFocus(int p_focusSpeed, FocusAction focusAction)
        {
            var speedInterval = (10 + Math.Abs(p_focusSpeed)) / 11;
            string[] actions = new string[1];
            if (focusAction == FocusAction.NEAR)
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{1}&PTZ_TIMEOUT=100", GetHost(), speedInterval);
            }
            else
            {
                actions[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{1}&PTZ_TIMEOUT=100", GetHost(), speedInterval);
            }

            return actions;
        }

        #endregion
    }
}
