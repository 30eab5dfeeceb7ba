/*
 * Drives a camera's pan, tilt, zoom and focus over HTTP by building SendPTZ query URLs on
 * GetCamHttpBaseUrl and sending them with the controller's credentials. One-shot actions (preset,
 * home, auto focus, stop, single step) go out directly through HttpHelper3.SendRequest. Continuous
 * actions go through the Queue* overrides, which share one CommandQueue and one background thread.
 * The first queued call starts that thread, and later calls only swap the queue's request array
 * under its lock. Stop and CleanUp abort the thread and clear the reference, so the next queued
 * action starts a new one.
 */
using System;
using System.Threading;
using Basic.Device;
using Basic.Device.Ptz.Enums;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;


    public class CamUnic_Ptz : PtzControllerBase
    {
        /// <summary>
        /// Background thread started by HttpHelper3.StartMoveThread. Null means no continuous
        /// action is running, and every Queue* method tests this to decide between starting a
        /// thread and updating the running one.
        /// </summary>
        private Thread _moveThread;

        /// <summary>
        /// Request holder handed to the running thread. Pan/tilt, zoom and focus all share it, so a
        /// newly queued action of any kind replaces the previous request instead of running beside
        /// it.
        /// </summary>
        private CommandQueue _stepMoveThread;

        public CamUnic_Ptz(string address, string login, string password)
            : base(address, login, password)
        {
            // Passes 20 to the base timer-interval setter at construction, before any command can
            // be queued.
            SetStandartTimerInterval(20);
        }

        /// <summary>
        /// Declares capabilities to the base controller. Each of the eight direction flags set
        /// below has a matching branch in GetMoveRequests.
        /// </summary>
        public override void SetStandartSupportingParameters()
        {
            Settings.Focus.ZoomSupports = Settings.Focus.AutoFocusSupports = Settings.Focus.ManualFocusSupports = true;

            Settings.ContiniousZoomSupports = true;

            Settings.HomePositionSupports = true;

            Settings.Focus.ContiniousFocusSupports = true;


            Settings.SupportedStepMoveDirections = PanTiltDirection.Down  | PanTiltDirection.DownLeft | PanTiltDirection.DownRight
                                                   | PanTiltDirection.Left | PanTiltDirection.Right
                                                   | PanTiltDirection.Up | PanTiltDirection.UpLeft | PanTiltDirection.UpRight;
        }        

        public override void CleanUp()
        {
            // Aborts and drops the continuous-action thread without sending a stop command to the
            // camera. _stepMoveThread is left as is and is replaced by the next queued action.
            if (_moveThread != null)
            {
                ThreadHelper.AbortThread(_moveThread);
                _moveThread = null;
            }
        }

        public override string[] GetPresetsNames()
        {
            // Returns the stored array itself, so callers see the same names that
            // SetPresetPosition indexes into.
            return _arrPresets;
        }

        public override void SetPresetPosition(int index)
        {
            // Sends the preset name held at index, not the index number. An index outside
            // _arrPresets throws before any request is made.
            HttpHelper3.SendRequest(GetCredentials(), string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={1}", GetCamHttpBaseUrl(), _arrPresets[index]));
        }

        public override void MoveToHome()
        {
            HttpHelper3.SendRequest(GetCredentials(), string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home", GetCamHttpBaseUrl()));
        }

        public override void Stop()
        {
            // The thread is aborted first, so no further queued request from it follows the
            // explicit stop request.
            if (_moveThread != null)
            {
                ThreadHelper.AbortThread(_moveThread);
                _moveThread = null;
            }
            HttpHelper3.SendRequest(GetCredentials(), string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop", GetCamHttpBaseUrl()));
        }

        public override void StepMove(int hor, int ver)
        {
            // Sends only the first element, because GetMoveRequests builds a one-element array.
            string[] requests = GetMoveRequests(hor, ver);
            HttpHelper3.SendRequest(GetCredentials(), requests[0]);
        }

        protected override void QueueStepMove(int hor, int ver)
        {
            string[] requests = GetMoveRequests(hor, ver);

            // Check and start: with no thread running, a fresh CommandQueue is built and its
            // thread started; otherwise only the running queue's request array is replaced.
            if (_moveThread == null)
            {
               _stepMoveThread = new CommandQueue(GetCredentials(), requests);
               _moveThread = HttpHelper3.StartMoveThread(_stepMoveThread);
            }
            else
            {
                // The assignment is made while holding the UpdateLocker that the queue exposes for
                // updates.
                lock (_stepMoveThread.UpdateLocker)
                {
                    _stepMoveThread.ChangedReuest = requests;
                }
            }
        }

        protected override void QueueZoomIn(int zoom)
        {
            // Zoom uses the same thread and queue as pan/tilt, so switching from moving to zooming
            // replaces the pending request rather than adding a second one.
            string[] request = GetContiniousZoomRequest(zoom, ZoomAction.ZOOM_IN);
            if (_moveThread == null)
            {
                _stepMoveThread = new CommandQueue(GetCredentials(), request);
                _moveThread = HttpHelper3.StartMoveThread(_stepMoveThread);
            }
            else
            {
                lock (_stepMoveThread.UpdateLocker)
                {
                    _stepMoveThread.ChangedReuest = request;
                }
            }
        }

        protected override void QueueZoomOut(int zoom)
        {
            string[] request = GetContiniousZoomRequest(zoom, ZoomAction.ZOOM_OUT);
            if (_moveThread == null)
            {
                _stepMoveThread = new CommandQueue(GetCredentials(), request);
                _moveThread = HttpHelper3.StartMoveThread(_stepMoveThread);
            }
            else
            {
                lock (_stepMoveThread.UpdateLocker)
                {
                    _stepMoveThread.ChangedReuest = request;
                }
            }
        }

        public override void SetAutoFocus()
        {
            HttpHelper3.SendRequest(GetCredentials(), string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1", GetCamHttpBaseUrl()));
        }

        protected override void QueueFocusFar(int speed)
        {
            // Focus shares the same queue as well, so a focus request replaces any pending move or
            // zoom request.
            string[] request = GetFocusCommand(speed, PtzAction.FOCUS_FAR);
            if (_moveThread == null)
            {
                _stepMoveThread = new CommandQueue(GetCredentials(), request);
                _moveThread = HttpHelper3.StartMoveThread(_stepMoveThread);
            }
            else
            {
                lock (_stepMoveThread.UpdateLocker)
                {
                    _stepMoveThread.ChangedReuest= request;
                }
            }
        }

        protected override void QueueFocusNear(int speed)
        {
            string[] request = GetFocusCommand(speed, PtzAction.FOCUS_NEAR);
            if (_moveThread == null)
            {
                _stepMoveThread = new CommandQueue(GetCredentials(), request);
                _moveThread = HttpHelper3.StartMoveThread(_stepMoveThread);
            }
            else
            {
                lock (_stepMoveThread.UpdateLocker)
                {
                    _stepMoveThread.ChangedReuest= request;
                }
            }
        }

        /// <summary>
        /// Scales each axis magnitude to a speed as (10 + |v|) / 11 with integer division: 1 gives
        /// 1, 50 gives 5, 100 gives 10. A zero axis skips its branch and stays 0, and int.MinValue
        /// makes Math.Abs throw OverflowException.
        /// </summary>
        private string[] GetMoveRequests(int hor, int ver)
        {
            int horSpeed = 0;
            int verSpeed = 0;

            if (hor != 0)
            {
                horSpeed = (10 + Math.Abs(hor)) / 11;
            }
            if (ver != 0)
            {
                verSpeed = (10 + Math.Abs(ver)) / 11;
            }



            // The sign pair picks one of eight direction words. Diagonals carry both speeds, and
            // straight moves carry only the moving axis's speed. For example, hor 30 and ver -5
            // give rightdown,3,1. When both are 0, no branch matches and the element stays null.
            string[] arr = new string[1];
            if (hor > 0 && ver > 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{1},{2}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), horSpeed, verSpeed);
            }
            else if (hor > 0 && ver < 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{1},{2}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), horSpeed, verSpeed);
            }
            else if (hor < 0 && ver > 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{1},{2}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), horSpeed, verSpeed);
            }
            else if (hor < 0 && ver < 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{1},{2}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), horSpeed, verSpeed);
            }
            else if (hor > 0 && ver == 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), horSpeed);
            }
            else if (hor < 0 && ver == 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), horSpeed);
            }
            else if (hor == 0 && ver > 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), verSpeed);
            }
            else if (hor == 0 && ver < 0)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), verSpeed);
            }
            return arr;
        }

        private string[] GetContiniousZoomRequest(int input, ZoomAction action)
        {
            // Uses the same scaling as the move speed, so zoom 22 gives (10 + 22) / 11 = 2. The
            // sign of input is ignored: direction comes only from action, and any value other than
            // ZOOM_IN is sent as zoomout.
            int newArg = (10 + Math.Abs(input)) / 11;
            string[] arr = new string[1];
            if (action == ZoomAction.ZOOM_IN)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), newArg);
            }
            else
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), newArg);
            }
            return arr;
        }

        private string[] GetFocusCommand(int input, PtzAction action)
        {
            // Uses the same speed scaling. Any action other than FOCUS_NEAR, not only FOCUS_FAR,
            // produces a focusfar request.
            int newArg = (10 + Math.Abs(input)) / 11;
            string[] arr = new string[1];
            if (action == PtzAction.FOCUS_NEAR)
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), newArg);
            }
            else
            {
                arr[0] = string.Format(@"{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{1}&PTZ_TIMEOUT=100", GetCamHttpBaseUrl(), newArg);
            }
            return arr;
        }
    }
