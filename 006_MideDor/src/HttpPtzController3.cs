/*
 * Drives a camera's pan, tilt, zoom and focus by sending URLs to its SendPTZ endpoint. Presets,
 * home, stop, auto focus and step moves each send a single URL right away. Continuous moves, zoom
 * and focus share one background sender. The first such call builds a PresetRequest and starts it
 * with SendWebRequestAsync, and later calls only replace that request's Arguments under its
 * SyncObj lock. Stop and CleanUp dispose the sender and clear the field, so the next continuous
 * call starts a fresh one.
 */
using System;

using Gardalor.IpDevices;
using Gardalor.IpDevices.OptionFlags;
using Gardalor.IpDevices.PTZ;
using Basic.IO.PathOperations;
using Basic.ApplicationContext;
using Basic.Utils.Graphics;
using Basic.Utils.Network;
using Basic.Collections;
using Basic.Device.Ptz.Enums;

using SYSTEM_Guid = global::System.Guid;

public class HttpPtzController3 : PtzControllerBase
{
    /// <summary>
    /// Null when no continuous command is running. Whether it is null decides if a call starts a
    /// new sender or retargets the current one.
    /// </summary>
    private ThreadHelper moveThread;
    /// <summary>
    /// Created together with moveThread. Later calls change its Arguments under SyncObj instead of
    /// replacing the object.
    /// </summary>
    private PresetRequest moveRequest;

    public HttpPtzController3(string addr, string login, string password): base(addr, login, password)
    {
        SetTryCameraTimeout(20);
    }

    public override void ConfigureCapabilities()
    {
        // Declares as supported: zoom, auto and manual focus, continuous zoom and focus, home
        // position, and step moves in every direction.
        PtzCapabilities2.ZoomSupports = PtzCapabilities2.AutoFocusSupports = PtzCapabilities2.ManualFocusSupports = true;
        PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.HomePositionSupports = true;
        PtzCapabilities2.ContiniousFocusSupports = true;
        PtzCapabilities2.SupportedStepMoveDirections = PanTiltDirection.All;
    }
    public override void CleanUp()
    {
        if (moveThread != null)
        {
            moveThread.Dispose();
            moveThread = null;
        }
    }
    public override string[] GetPresetsNames()
    {
        return Presets;
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // presetIndex indexes straight into Presets, so an index outside the array throws. The
        // preset name itself goes into the URL.
        CameraHttpClient3.SendRequest(GetStandartAddr(), $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={Presets[presetIndex]}");
    }

    public override void MoveToHome()
    {
        CameraHttpClient3.SendRequest(GetStandartAddr(), $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home");
    }

    public override void Stop()
    {
        // The sender is disposed before the stop URL is sent. Clearing the field makes the next
        // continuous call start a new sender.
        if (moveThread != null)
        {
            moveThread.Dispose();
            moveThread = null;
        }
        CameraHttpClient3.SendRequest(GetStandartAddr(), $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop");
    }

    /// <summary>
    /// Sends the single move URL once and leaves the background sender alone. With x and y both
    /// zero, the URL entry is null.
    /// </summary>
    public override void StepMove(int x, int y)
    {
        string[] arguments = GetMoveCommands(x, y);
        CameraHttpClient3.SendRequest(GetStandartAddr(), arguments[0]);
    }

    /// <summary>
    /// Used for continuous pans and tilts. ZoomInAsync, ZoomOut, FocusFarAsync and FocusNear follow
    /// the same start-or-retarget pattern with their own URLs.
    /// </summary>
    protected override void MoveAsync(int xStep, int yStep)
    {
        string[] arguments = GetMoveCommands(xStep, yStep);
        if (moveThread == null)
        {
            moveRequest = new PresetRequest(GetStandartAddr(), arguments);
            moveThread = CameraHttpClient3.SendWebRequestAsync(moveRequest);
        }
        else
        {
            // Under the lock the running sender's URLs are swapped, so switching from a pan to a
            // zoom reuses the same sender.
            lock (moveRequest.SyncObj)
            {
                moveRequest.Arguments = arguments;
            }
        }
    }
    protected override void ZoomInAsync(int speed)
    {
        string[] arguments = GetZoomCommands(speed, ZoomAction.ZoomIn);
        if (moveThread == null)
        {
            moveRequest = new PresetRequest(GetStandartAddr(), arguments);
            moveThread = CameraHttpClient3.SendWebRequestAsync(moveRequest);
        }
        else
        {
            lock (moveRequest.SyncObj)
            {
                moveRequest.Arguments = arguments;
            }
        }
    }

    protected override void ZoomOut(int speed)
    {
        string[] arguments = GetZoomCommands(speed, ZoomAction.ZoomOut);
        if (moveThread == null)
        {
            moveRequest = new PresetRequest(GetStandartAddr(), arguments);
            moveThread = CameraHttpClient3.SendWebRequestAsync(moveRequest);
        }
        else
        {
            lock (moveRequest.SyncObj)
            {
                moveRequest.Arguments = arguments;
            }
        }
    }

    public override void SetAutoFocus()
    {
        CameraHttpClient3.SendRequest(GetStandartAddr(), $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1");
    }

    protected override void FocusFarAsync(int speed)
    {
        string[] arguments = GetFocusCommands(speed, FocusAction.Far);
        if (moveThread == null)
        {
            moveRequest = new PresetRequest(GetStandartAddr(), arguments);
            moveThread = CameraHttpClient3.SendWebRequestAsync(moveRequest);
        }
        else
        {
            lock (moveRequest.SyncObj)
            {
                moveRequest.Arguments = arguments;
            }
        }
    }


    protected override void FocusNear(int speed)
    {
        string[] arguments = GetFocusCommands(speed, FocusAction.Near);
        if (moveThread == null)
        {
            moveRequest = new PresetRequest(GetStandartAddr(), arguments);
            moveThread = CameraHttpClient3.SendWebRequestAsync(moveRequest);
        }
        else
        {
            lock (moveRequest.SyncObj)
            {
                moveRequest.Arguments = arguments;
            }
        }
    }

    /// <summary>
    /// Speed is the step size divided by 11 and rounded up: a step of 1 or 11 gives 1, 12 gives 2,
    /// and 100 gives 10. Positive x means right and positive y means up, and each URL carries
    /// PTZ_TIMEOUT=100. When both steps are zero no branch matches and the single entry stays null.
    /// </summary>
    private string[] GetMoveCommands(int xStep, int yStep)
    {
        int horizSpeed = 0, vertSpeed = 0;
        if (xStep != 0) horizSpeed = (10 + Math.Abs(xStep)) / 11;
        if (yStep != 0) vertSpeed = (10 + Math.Abs(yStep)) / 11;
        string[] arguments = new string[1];
        if (xStep > 0 && yStep > 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{horizSpeed},{vertSpeed}&PTZ_TIMEOUT=100";
        else if (xStep > 0 && yStep < 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{horizSpeed},{vertSpeed}&PTZ_TIMEOUT=100";
        else if (xStep < 0 && yStep > 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{horizSpeed},{vertSpeed}&PTZ_TIMEOUT=100";
        else if (xStep < 0 && yStep < 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{horizSpeed},{vertSpeed}&PTZ_TIMEOUT=100";
        else if (xStep > 0 && yStep == 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{horizSpeed}&PTZ_TIMEOUT=100";
        else if (xStep < 0 && yStep == 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{horizSpeed}&PTZ_TIMEOUT=100";
        else if (xStep == 0 && yStep > 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{vertSpeed}&PTZ_TIMEOUT=100";
        else if (xStep == 0 && yStep < 0)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{vertSpeed}&PTZ_TIMEOUT=100";

        return arguments;
    }

    private string[] GetZoomCommands(int speed, ZoomAction action)
    {
        // Uses the same rounding as for moves, and the sign is dropped, so speeds -5 and 5 both
        // give 1.
        int zoomSpeed = (10 + Math.Abs(speed)) / 11;
        string[] arguments = new string[1];
        // Any action other than ZoomIn sends zoomout.
        if (action == ZoomAction.ZoomIn)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{zoomSpeed}&PTZ_TIMEOUT=100";
        else
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{zoomSpeed}&PTZ_TIMEOUT=100";
        return arguments;
    }

    private string[] GetFocusCommands(int speed, FocusAction action)
    {
        int focusSpeed = (10 + Math.Abs(speed)) / 11;
        string[] arguments = new string[1];
        // Any action other than Near sends focusfar.
        if (action == FocusAction.Near)
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{focusSpeed}&PTZ_TIMEOUT=100";
        else
            arguments[0] = $"{GetStandardAddr()}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{focusSpeed}&PTZ_TIMEOUT=100";
        return arguments;
    }
}
