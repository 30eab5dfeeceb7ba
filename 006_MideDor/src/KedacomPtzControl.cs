/*
 * Drives a camera's pan, tilt, zoom, focus and presets over HTTP. InitializeCapabilities must run
 * first: it fetches an authentication id to build the command builder, loads the enabled presets
 * into a catalog, and sets capability flags. Point moves, area zoom and continuous move directions
 * are turned off when HasPtz reports false. Each control method gets an XML body from the builder
 * and posts it to /kdsapi/video/ptz, and a reply without "process ok" is logged rather than
 * thrown. Screen coordinates are mapped to a 0..255 device grid before point and area commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

class KedacomPtzControl : PtzControllerBase
{
    /// <summary>
    /// Both fields stay null until InitializeCapabilities runs, and every other public control
    /// method uses one of them.
    /// </summary>
    private PresetCatalog _presetCatalog;
    private KedacomPtzCommandBuilder _commandBuilder;

    public KedacomPtzControl(ConnectionParameters conParams) 
        : base(conParams)
    {
    }

    public override void InitializeCapabilities()
    {
        PtzClient infoGetter = new PtzClient(ConParams);
        string authenticationId = infoGetter.GetAuthenticationId();
        _commandBuilder = new KedacomPtzCommandBuilder(ConParams.Login, ConParams.Password, authenticationId);

        List<PresetEntry> presets = GetAllPresets();
        _presetCatalog = new PresetCatalog(presets.ToArray());

        // Zoom and focus flags are set true regardless of the device reply, while move-to and area
        // zoom depend on HasPtz.
        PtzCapabilities2.ZoomSupports = PtzCapabilities2.ContiniousZoomSupports =
        PtzCapabilities2.ManualFocusSupports = PtzCapabilities2.ContiniousFocusSupports =
        PtzCapabilities2.AutoFocusSupports = true;

        bool runServiceExists = infoGetter.HasPtz();
        PtzCapabilities2.MoveToSupports = runServiceExists;
        PtzCapabilities2.AreaZoomSupports  = runServiceExists;

        if (!runServiceExists)
        {
            // Zero turns off every continuous direction. When the service exists, this property is
            // left as it was.
            PtzCapabilities2.SupportedContiniousMoveDirections = 0;
        }
    }

    public override string[] GetPresetsNames()
    {
        return _presetCatalog.GetPresetNames();
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // The index is a position in the catalog's name list, and it is converted to the device's
        // preset number before sending.
        int presetNumber = _presetCatalog.GetNumberByIndex(presetIndex);
        string cmd = _commandBuilder.BuildPresetLoadCommand(presetNumber);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void PerformActionWithSpeed(int panSpeed, int tiltSpeed)
    {
        // The signs of the speeds pick the direction action, and only magnitudes are sent, so pan
        // -3 with tilt 5 goes out as panspeed 3 and tiltspeed 5.
        PtzAction action = PtzDirectionResolver2.ResolveAction(panSpeed, tiltSpeed);

        int fabPanSpeed = Math.Abs(panSpeed);
        int fabTiltSpeed = Math.Abs(tiltSpeed);
        string cmd = _commandBuilder.BuildPanTiltCommand(action, fabPanSpeed, fabTiltSpeed);
        
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void ZoomIn(int zoomSpeed)
    {
        string cmd = _commandBuilder.BuildZoomCommand(ZoomAction.ZoomIn, zoomSpeed);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void ZoomOut(int zoomSpeed)
    {
        string cmd = _commandBuilder.BuildZoomCommand(ZoomAction.ZoomOut, zoomSpeed);
        ExecuteCommandWithAuthentication(cmd);
    }

    public override void SetAutoFocus()
    {
        // Auto focus has no speed, so 0 fills the shared speed field.
        string cmd = _commandBuilder.BuildFocusCommand(FocusAction.FocusAuto, 0);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void FocusNear(int focusSpeed)
    {
        string cmd = _commandBuilder.BuildFocusCommand(FocusAction.FocusIn, focusSpeed);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void FocusFar(int focusSpeed)
    {
        string cmd = _commandBuilder.BuildFocusCommand(FocusAction.FocusOut, focusSpeed);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void StopMovement()
    {
        string cmd = _commandBuilder.BuildPanTiltCommand(PtzAction.MoveStop, 0, 0);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void StopZoom()
    {
        string cmd = _commandBuilder.BuildZoomCommand(ZoomAction.ZoomStop, 0);
        ExecuteCommandWithAuthentication(cmd);
    }

    protected override void StopFocus()
    {
        string cmd = _commandBuilder.BuildFocusCommand(FocusAction.MoveStop, 0);
        ExecuteCommandWithAuthentication(cmd);
    }

    public override void MoveTo(Point gotPoint, Size sendSize)
    {
        // The point is converted to the split-axis device grid described on ScalePointToPtz.
        Point realPoint = ScalePointToPtz(gotPoint, sendSize);

        string cmd = _commandBuilder.BuildGoToPointCommand(realPoint.X, realPoint.Y);
        ExecuteCommandWithAuthentication(cmd);
    }

    public override void ShowRect(Rectangle gotRect, Size sendSize)
    {
        // The area is sent as its center plus its size. Integer division rounds the center down,
        // so rect (100, 50, 201, 101) has center (200, 100).
        Point gotCenter = new Point(gotRect.X + gotRect.Width / 2, gotRect.Y + gotRect.Height / 2);

        Point realCenter = ScalePointToPtz(gotCenter, sendSize);
        // Size is mapped linearly onto 0..255 against the frame size. A 320-wide rect in a
        // 640-wide frame gives 127.5, which rounds to 128.
        double wDouble = RangeMapper.Map(gotRect.Width, 0, sendSize.Width, 0, 255);
        double hDouble = RangeMapper.Map(gotRect.Height, 0, sendSize.Height, 0, 255);
        
        int realWidth = (int)Math.Round(wDouble);
        int realHeight = (int)Math.Round(hDouble);

        string cmd = _commandBuilder.BuildZoomAreaCommand(realCenter.X, realCenter.Y, realWidth, realHeight);
        ExecuteCommandWithAuthentication(cmd);
    }

    #region private methods
    internal static List<PresetEntry> ParsePresetsXml(string presetsXml)
    {
        List<PresetEntry> presets = new List<PresetEntry>();
        
        // Malformed XML throws here. Only info elements whose enable child is exactly "true" are
        // kept, and entries missing presetsn or name are skipped, but a non-numeric presetsn makes
        // int.Parse throw.
        XDocument xDoc = XDocument.Parse(presetsXml);
        IEnumerable<XElement> descendants = xDoc.Descendants("info");
        
        foreach (XElement infoElement in descendants.Where(p => p.Element("enable")?.Value == "true"))
        {
            string presetNumberStr = infoElement.Element("presetsn")?.Value;
            string presetName = infoElement.Element("name")?.Value;

            if (!String.IsNullOrEmpty(presetNumberStr) && !String.IsNullOrEmpty(presetName))
            {
                int presetCode = int.Parse(presetNumberStr);
                PresetEntry ptzPreesets = new PresetEntry(presetCode, presetName);
                presets.Add(ptzPreesets);
            }
        }
        
        return presets;
    }

    /// <summary>
    /// Each axis is split at the frame center. Left of center X maps to 128..255 and right of
    /// center to 0..127. Above center Y maps from 126 down to 0 and below center from 255 down to
    /// 127. In a 640x480 frame, point (160, 120) gives X 192 and Y 63.
    /// </summary>
    internal static Point ScalePointToPtz(Point gotPoint, Size sendFrameSize)
    {
        // Integer division sets the split, and a point exactly on the center takes the second
        // branch, giving X 0 and Y 255. The frame edges give X 128 at 0, X 127 at the full width,
        // Y 126 at 0 and Y 127 at the full height.
        Point centerPoint = new Point(sendFrameSize.Width / 2, sendFrameSize.Height / 2);
        double newX = gotPoint.X < centerPoint.X ?
            RangeMapper.Map(gotPoint.X, 0, centerPoint.X, 128, 255) :
            RangeMapper.Map(gotPoint.X, centerPoint.X, sendFrameSize.Width, 0, 127);
        
        double newY = gotPoint.Y < centerPoint.Y ?
           RangeMapper.Map(gotPoint.Y, 0, centerPoint.Y, 126, 0) :
           RangeMapper.Map(gotPoint.Y, centerPoint.Y, sendFrameSize.Height, 255, 127);

        // Math.Round rounds halves to even, so 191.5 becomes 192 and 62.5 becomes 62.
        int x = (int) Math.Round(newX);
        int y = (int) Math.Round(newY);

        return new Point(x, y);
    }

    private List<PresetEntry> GetAllPresets()
    {
        // A null or empty reply is logged and gives an empty preset list instead of an exception,
        // so initialization continues.
        string preesetsXml = HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, ConParams, "/kdsapi/video/ptz/preset");

        if (string.IsNullOrEmpty(preesetsXml))
        {
            Logger.LogError("Can't get presets from camera");
            return new List<PresetEntry>();
        }

        List<PresetEntry>  presets = ParsePresetsXml(preesetsXml);

        return presets;
    }

    private void ExecuteCommandWithAuthentication(string commonCmd)
    {
        // A null reply, or one without "process ok", is only logged together with the raw reply.
        // The caller gets no exception or status, so a rejected command returns the same way as an
        // accepted one.
        string postResult = HttpRequestExecutor.ExecutePostRequest(HttpCommandSender, ConParams, "/kdsapi/video/ptz", commonCmd);

        if (postResult == null || !IntParser.ContainsIgnoreCase(postResult, "process ok"))
        {
            string error = string.Format(
                "Wrong PTZ command response. Could be wrong authentication credentials. Response: {0}",
                postResult);
            Logger.LogError(error);
        }
    }
    #endregion
}
