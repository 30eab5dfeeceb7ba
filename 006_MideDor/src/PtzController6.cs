/*
 * Drives a PTZ camera through HTTP parameter requests under api/param. Reinitialization sets the
 * pan, tilt and zoom speeds, probes positions 1 to 19 to build PresetNames from those reported as
 * registered, and fills Capabilities. It must run before the preset calls, which index into
 * PresetNames. Step move and step zoom turn step counts into relative pan, tilt or zoom values
 * with linear integer formulas. Each of those requests is followed by a Wait(100) pause. Home and
 * the two zoom ends use fixed values.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.PTZ;
using Basic;
using Basic.Device.Ptz.Enums;

/// <summary>
/// Компонент клиента для PTZ-устройств.
/// </summary>
public class PtzController6 : PtzControllerBase
{
    public PtzController6(string address, string login, string password)
        : base(address, login, password)
    {
    }

    /// <summary>
    /// Метод вызывается для инициализации ptz-устройства.
    /// </summary>
    public override void Reinitialization()
    {
        // Each request sets one axis speed to 100 before positions are probed.
        HttpDeviceHelper.SendRequest(
            Credentials,
            string.Format(@"{0}api/param?camera.motion.pan.speed=100", BaseUrl));

        HttpDeviceHelper.SendRequest(
            Credentials,
            string.Format(@"{0}api/param?camera.motion.tilt.speed=100", BaseUrl));

        HttpDeviceHelper.SendRequest(
            Credentials,
            string.Format(@"{0}api/param?camera.motion.zoom.speed=100", BaseUrl));

        var presetsIDs = new List<string>();
        // counter is pre-incremented inside the URL, so positions 1 through 19 are queried;
        // position 0 serves as home.
        var counter = 0;
        while (counter < 19)
        {
            string[] responseLines = HttpDeviceHelper.GetLines(
                        Credentials,
                        string.Format(@"{0}api/param?camera.position({1}).status", BaseUrl, ++counter));

            // Expects the fifth response line to hold the status field in name=value&... form; a
            // shorter response throws IndexOutOfRangeException.
            var status = TextParser.GetFieldValue(responseLines[4], "status", new[] { '=' }, new[] { '&' });
            // if camera returns registered status, this position is present on the camera
            if (status == "registered")
            {
                // Stores the device position number as text. For example, registered positions 2
                // and 5 give ["2","5"].
                presetsIDs.Add(counter.ToString());
            }
        }
        // Replaces any earlier list. A failed probe throws before this line and leaves the
        // previous list in place.
        PresetNames = presetsIDs.ToArray();

        Capabilities.MaxMinZoomSupports = true;
        Capabilities.ZoomSupports = true;
        // The chained assignment sets all three flags to false.
        Capabilities.AbsoluteZoomSupports = Capabilities.MoveToSupports = Capabilities.AreaZoomSupports = false;
        Capabilities.HomePositionSupports = true;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
        Capabilities.ContiniousZoomSupports = false;

        Capabilities.ContiniousZoomSupports = true;
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    /// <summary>
    /// presetId is an index into PresetNames, not a device position. With ["2","5"], presetId 1
    /// goes to position 5, and an index out of range throws.
    /// </summary>
    public override void SetPresetPosition(int presetId)
    {
        HttpDeviceHelper.SendRequest(Credentials,
                            string.Format(@"{0}api/param?camera.position({1}).status=goto", BaseUrl,
                                PresetNames[presetId]));
    }

    public override void MoveToHome()
    {
        HttpDeviceHelper.SendRequest(Credentials,
                           string.Format(@"{0}api/param?camera.position(0).status=goto", BaseUrl));
    }

    public override void StepMove(int xSteps, int ySteps)
    {
        var requests = GetStepMoveRequests(xSteps, ySteps);
        // GetStepMoveRequests returns null when both steps are zero; this guard turns that case
        // into no action.
        if (requests == null)
            return;

        foreach (var request in requests)
        {
            HttpDeviceHelper.SendRequest(Credentials, request);
            ThreadHelper.Wait(100);
        }
    }

    public override void StepZoomIn(int steps)
    {
        // The sequence holds a single relative zoom request, followed by the wait.
        var requests = GetStepZoomRequests(steps, ZoomAction.Tele);
        foreach (var req in requests)
        {
            HttpDeviceHelper.SendRequest(Credentials, req);
            ThreadHelper.Wait(100);
        }
    }

    public override void StepZoomOut(int steps)
    {
        var requests = GetStepZoomRequests(steps, ZoomAction.Wide);
        foreach (var req in requests)
        {
            HttpDeviceHelper.SendRequest(Credentials, req);
            ThreadHelper.Wait(100);
        }
    }

    public override void ZoomTele()
    {
        // Absolute zoom to 99.99, used here as the telephoto end; ZoomWide uses 0.00 as the wide
        // end.
        string request = string.Format(@"{0}api/param?camera.motion.zoom=99.99", BaseUrl);

        HttpDeviceHelper.SendRequest(Credentials, request);
    }

    public override void ZoomWide()
    {
        string request = string.Format(@"{0}api/param?camera.motion.zoom=0.00", BaseUrl);

        HttpDeviceHelper.SendRequest(Credentials, request);
    }

    private string[] GetStepZoomRequests(int steps, ZoomAction zoomAction)
    {
        // Example: steps 1 gives (98+1)/99 = 1, steps 10 gives 981/99 = 9, and steps 99 gives
        // 9703/99 = 98. The direction comes only from the sign written into the URL.
        int delta = (98 * steps + 1) / 99;

        // Only Tele and Wide produce a request.
        string[] urls = null;
        switch (zoomAction)
        {
            case ZoomAction.Tele:
                urls = new[]
                {
                string.Format(@"{0}api/param?camera.motion.zoom=+{1}", BaseUrl, delta)
            };
                break;
            case ZoomAction.Wide:
                urls = new[]
                {
                    string.Format(@"{0}api/param?camera.motion.zoom=-{1}", BaseUrl, delta)
            };
                break;
        }

        return urls;
    }

    /// <summary>
    /// Positive stepWidth or stepHeight is sent with a minus sign and negative steps with a plus
    /// sign. When both axes move, pan comes first and tilt second, and StepMove sends them in that
    /// order.
    /// </summary>
    private string[] GetStepMoveRequests(int stepWidth, int stepHeight)
    {
        int deltaN = 0;
        int deltaM = 0;
        // Example: |stepWidth| 1 gives (354+141)/99 = 5, and 10 gives 3681/99 = 37.
        if (stepWidth != 0)
            deltaN = ((354 * Math.Abs(stepWidth)) + 141) / 99;

        // Example: |stepHeight| 1 gives (185+310)/99 = 5, and 10 gives 2160/99 = 21.
        if (stepHeight != 0)
            deltaM = ((185 * Math.Abs(stepHeight)) + 310) / 99;

        // The number of nonzero axes sets the array length; with both axes zero, urls stays null.
        int commandCount = 0;
        if (stepWidth != 0) commandCount++;
        if (stepHeight != 0) commandCount++;

        string[] urls = null;
        if (commandCount == 2)
        {
            urls = new string[commandCount];
            if (stepWidth > 0 && stepHeight > 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=-{1}", BaseUrl, deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=-{1}", BaseUrl, deltaM);
            }
            else if (stepWidth > 0 && stepHeight < 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=-{1}", BaseUrl, deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=+{1}", BaseUrl, deltaM);
            }
            else if (stepWidth < 0 && stepHeight > 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=+{1}", BaseUrl, deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=-{1}", BaseUrl, deltaM);
            }
            else if (stepWidth < 0 && stepHeight < 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=+{1}", BaseUrl, deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=+{1}", BaseUrl, deltaM);
            }
        }
        if (commandCount == 1)
        {
            urls = new string[commandCount];
            if ((stepWidth > 0) && (stepHeight == 0))
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=-{1}", BaseUrl, deltaN);
            }
            else if ((stepWidth < 0) && (stepHeight == 0))
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=+{1}", BaseUrl, deltaN);
            }
            else if ((stepWidth == 0) && (stepHeight > 0))
                urls[0] = string.Format(@"{0}api/param?camera.motion.tilt=-{1}", BaseUrl, deltaM);
            else if ((stepWidth == 0) && (stepHeight < 0))
                urls[0] = string.Format(@"{0}api/param?camera.motion.tilt=+{1}", BaseUrl, deltaM);
        }
        return urls;
    }
}
