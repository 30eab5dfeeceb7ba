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
    public override void Initialize()
    {
        // Pan, tilt and zoom speeds are set to 100 before presets are read.
        CameraHttpClient3.SendRequest(
            GetConnectionParameters(),
            string.Format(@"{0}api/param?camera.motion.pan.speed=100", GetCgiUrlBase()));

        CameraHttpClient3.SendRequest(
            GetConnectionParameters(),
            string.Format(@"{0}api/param?camera.motion.tilt.speed=100", GetCgiUrlBase()));

        CameraHttpClient3.SendRequest(
            GetConnectionParameters(),
            string.Format(@"{0}api/param?camera.motion.zoom.speed=100", GetCgiUrlBase()));

        var presetsIDs = new List<string>();
        var counter = 0;
        // Probes positions 1 to 19. The pre-increment in the request means position 0 is never
        // queried; position 0 serves as home in MoveToHome.
        while (counter < 19)
        {
            string[] responseLines = CameraHttpClient3.GetResponseLines(
                        GetConnectionParameters(),
                        string.Format(@"{0}api/param?camera.position({1}).status", GetCgiUrlBase(), ++counter));

            // Assumes the status field is on the fifth response line. A shorter response throws
            // IndexOutOfRangeException.
            var status = QueryStringParser.GetFieldValue(responseLines[4], "status", new[] { '=' }, new[] { '&' });
            // if camera returns registered status, this position is present on the camera
            if (status == "registered")
            {
                presetsIDs.Add(counter.ToString());
            }
        }
        // Holds camera position numbers as strings in ascending order. Only registered positions
        // are included, so the indexes are dense.
        Presets = presetsIDs.ToArray();

        PtzCapabilities2.MaxMinZoomSupports = true;
        PtzCapabilities2.ZoomSupports = true;
        PtzCapabilities2.AbsoluteZoomSupports = PtzCapabilities2.MoveToSupports = PtzCapabilities2.AreaZoomSupports = false;
        PtzCapabilities2.HomePositionSupports = true;
        PtzCapabilities2.SupportedContiniousMoveDirections = PanTiltDirection.None;
        PtzCapabilities2.ContiniousZoomSupports = false;

        // The later assignment wins, so continuous zoom ends up reported as supported.
        PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.SupportedStepMoveDirections = PanTiltDirection.All;
    }

    public override string[] GetPresetsNames()
    {
        return Presets;
    }

    public override void SetPresetPosition(int presetId)
    {
        // presetId is an index into Presets, not a camera position number. An index outside the
        // array throws.
        CameraHttpClient3.SendRequest(GetConnectionParameters(),
                            string.Format(@"{0}api/param?camera.position({1}).status=goto", GetCgiUrlBase(),
                                Presets[presetId]));
    }

    public override void MoveToHome()
    {
        CameraHttpClient3.SendRequest(GetConnectionParameters(),
                           string.Format(@"{0}api/param?camera.position(0).status=goto", GetCgiUrlBase()));
    }

    public override void StepMove(int xSteps, int ySteps)
    {
        var requests = GetStepMoveRequests(xSteps, ySteps);

        foreach (var request in requests)
        {
            CameraHttpClient3.SendRequest(GetConnectionParameters(), request);
            // Waits 100 ms between commands so that pan and tilt are sent as separate moves.
            ThreadHelper.Wait(100);
        }
    }

    public override void StepZoomIn(int steps)
    {
        var requests = GetStepZoomRequests(steps, ZoomAction.ZoomIn);
        foreach (var req in requests)
        {
            CameraHttpClient3.SendRequest(GetConnectionParameters(), req);
            ThreadHelper.Wait(100);
        }
    }

    public override void StepZoomOut(int steps)
    {
        var requests = GetStepZoomRequests(steps, ZoomAction.ZoomOut);
        foreach (var req in requests)
        {
            CameraHttpClient3.SendRequest(GetConnectionParameters(), req);
            ThreadHelper.Wait(100);
        }
    }

    public override void ZoomTele()
    {
        // 99.99 is used as the far end of the zoom range, and ZoomWide uses 0.00 as the near end.
        string request = string.Format(@"{0}api/param?camera.motion.zoom=99.99", GetCgiUrlBase());

        CameraHttpClient3.SendRequest(GetConnectionParameters(), request);
    }

    public override void ZoomWide()
    {
        string request = string.Format(@"{0}api/param?camera.motion.zoom=0.00", GetCgiUrlBase());

        CameraHttpClient3.SendRequest(GetConnectionParameters(), request);
    }

    private string[] GetStepZoomRequests(int steps, ZoomAction zoomAction)
    {
        // Integer division maps steps onto zoom units: 1 step gives 99/99 = 1, 10 steps give
        // 981/99 = 9, and 0 steps give 0. A negative step count gives a negative delta after the
        // literal sign.
        int delta = (98 * steps + 1) / 99;

        string[] urls = null;
        switch (zoomAction)
        {
            case ZoomAction.ZoomIn:
                // The sign is written literally, so the value is a relative change rather than an
                // absolute zoom.
                urls = new[]
                {
                string.Format(@"{0}api/param?camera.motion.zoom=+{1}", GetCgiUrlBase(), delta)
            };
                break;
            case ZoomAction.ZoomOut:
                urls = new[]
                {
                    string.Format(@"{0}api/param?camera.motion.zoom=-{1}", GetCgiUrlBase(), delta)
            };
                break;
        }

        return urls;
    }

    private string[] GetStepMoveRequests(int stepWidth, int stepHeight)
    {
        int deltaN = 0;
        int deltaM = 0;
        if (stepWidth != 0)
            deltaN = ((354 * Math.Abs(stepWidth)) + 141) / 99;

        if (stepHeight != 0)
            deltaM = ((185 * Math.Abs(stepHeight)) + 310) / 99;

        int commandCount = 0;
        if (stepWidth != 0) commandCount++;
        if (stepHeight != 0) commandCount++;

        string[] urls = null;
        if (commandCount == 2)
        {
            urls = new string[commandCount];
            // Positive step counts map to negative pan and tilt values, and negative counts to
            // positive ones. Magnitudes are always sent as absolute values with an explicit sign.
            if (stepWidth > 0 && stepHeight > 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=-{1}", GetCgiUrlBase(), deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=-{1}", GetCgiUrlBase(), deltaM);
            }
            else if (stepWidth > 0 && stepHeight < 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=-{1}", GetCgiUrlBase(), deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=+{1}", GetCgiUrlBase(), deltaM);
            }
            else if (stepWidth < 0 && stepHeight > 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=+{1}", GetCgiUrlBase(), deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=-{1}", GetCgiUrlBase(), deltaM);
            }
            else if (stepWidth < 0 && stepHeight < 0)
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=+{1}", GetCgiUrlBase(), deltaN);
                urls[1] = string.Format(@"{0}api/param?camera.motion.tilt=+{1}", GetCgiUrlBase(), deltaM);
            }
        }
        // When both step counts are zero, neither branch runs and null is returned.
        if (commandCount == 1)
        {
            urls = new string[commandCount];
            if ((stepWidth > 0) && (stepHeight == 0))
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=-{1}", GetCgiUrlBase(), deltaN);
            }
            else if ((stepWidth < 0) && (stepHeight == 0))
            {
                urls[0] = string.Format(@"{0}api/param?camera.motion.pan=+{1}", GetCgiUrlBase(), deltaN);
            }
            else if ((stepWidth == 0) && (stepHeight > 0))
                urls[0] = string.Format(@"{0}api/param?camera.motion.tilt=-{1}", GetCgiUrlBase(), deltaM);
            else if ((stepWidth == 0) && (stepHeight < 0))
                urls[0] = string.Format(@"{0}api/param?camera.motion.tilt=+{1}", GetCgiUrlBase(), deltaM);
        }
        return urls;
    }
}
