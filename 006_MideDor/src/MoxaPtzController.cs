/*
 * Controls pan, tilt, zoom, focus and presets with HTTP GET requests to one CGI path. Each
 * operation maps to a "move" value, plus optional speed or preset parameters, appended after the
 * channel number. Speeds from the base class are rescaled to the device range 1..16 by ScaleSpeed.
 * Preset names are read from a device page, with the base PresetNames used when nothing can be
 * parsed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

public class MoxaPtzController : PtzControllerBase
{
    /// <summary>
    /// Bounds of the device speed range passed to every ScaleSpeed call below.
    /// </summary>
    private const int MaxDeviceSpeed = 16;
    private const int MinDeviceSpeed = 1;
    /// <summary>
    /// Lookups into this map use the indexer, so passing a PtzAction not listed here throws
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<PtzAction, string> _ptzActions = new Dictionary<PtzAction, string>
    {
        { PtzAction.MoveUp, "up" },
        { PtzAction.MoveDown, "down" },
        { PtzAction.MoveLeft, "left" },
        { PtzAction.MoveRight, "right" },
        { PtzAction.MoveLeftUp, "upleft" },
        { PtzAction.MoveRightUp, "upright" },
        { PtzAction.MoveLeftDown, "downleft" },
        { PtzAction.MoveRightDown, "downright" },
        { PtzAction.ZoomIn, "zin" },
        { PtzAction.ZoomOut, "zout" },
        { PtzAction.FocusFar, "focusfar" },
        { PtzAction.FocusNear, "focusnear" }
    };

    public MoxaPtzController(ConnectionParameters connectionParameters)
        : base(connectionParameters)
    {
        // Presets are initialized here so that GetPresetsNames has a fallback list from the start.
        InitPresetNames();
    }

    #region Overrides of PtzControllerBase

    public override void Reinitialization()
    {
        Capabilities.ZoomSupports = true;
        Capabilities.ManualFocusSupports = true;

        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;

        base.Reinitialization();
    }

    /// <summary>
    /// Falls back to PresetNames when the page text is null or empty, or when the parser finds no
    /// names, so callers get the default list rather than an empty array.
    /// </summary>
    public override string[] GetPresetsNames()
    {
        var response = HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, "/ptzpanel_main.asp");
        if (string.IsNullOrEmpty(response))
        {
            return PresetNames;
        }
        var presets = PresetParser2.ParsePresetNames(response);
        if (presets.Length == 0)
        {
            return PresetNames;
        }
        return presets;
    }

    public override void SetPresetPosition(int presetPosition)
    {
        // Callers number presets from zero and the device from one, so preset 0 is sent as
        // recall=1.
        var internalPos = presetPosition + 1;
        var queryString = new NameValueCollection { { "recall", internalPos.ToString() } };
        ExecutePtzCommand("gopreset", queryString);
    }

    public override void Stop()
    {
        ExecutePtzCommand("stop");
    }

    protected override void MoveContinuous(int horSpeed, int vertSpeed)
    {
        // The direction comes from the two speeds through the helper; each axis speed is then
        // scaled to 1..16 on its own.
        var ptzAction = PtzCommandHelper.GetPtzAction(horSpeed, vertSpeed);
        int devHorSpeed = ScaleSpeed(horSpeed, MinDeviceSpeed, MaxDeviceSpeed, false);
        int devVertSpeed = ScaleSpeed(vertSpeed, MinDeviceSpeed, MaxDeviceSpeed, false);


        DoPtzMove(ptzAction, devHorSpeed, devVertSpeed);
    }

    protected override void ZoomInContinuous(int zoomSpeed)
    {
        var devSpeed = ScaleSpeed(zoomSpeed, MinDeviceSpeed, MaxDeviceSpeed, false);
        ExecuteZoomMove(PtzAction.ZoomIn, devSpeed);
    }

    protected override void ZoomOutContinuous(int zoomSpeed)
    {
        var devSpeed = ScaleSpeed(zoomSpeed, MinDeviceSpeed, MaxDeviceSpeed, false);
        ExecuteZoomMove(PtzAction.ZoomOut, devSpeed);
    }

    /// <summary>
    /// The focus speed is not used; the focus request sends only the move value.
    /// </summary>
    protected override void FocusFarContinuous(int focusSpeed)
    {
        ExecuteFocusMove(PtzAction.FocusFar);
    }

    protected override void FocusNearContinuous(int focusSpeed)
    {
        ExecuteFocusMove(PtzAction.FocusNear);
    }

    #endregion

    #region private methods

    private void DoPtzMove(PtzAction action, int horSpeed, int vertSpeed)
    {
        var moveActionStr = _ptzActions[action];
        var queryString = new NameValueCollection
                             {
                                 {"speedpan", horSpeed.ToString()},
                                 {"speedtilt", vertSpeed.ToString()},
                             };
        ExecutePtzCommand(moveActionStr, queryString);
    }
    private void ExecuteZoomMove(PtzAction action, int zoomSpeed)
    {
        var ptzAction = _ptzActions[action];
        var queryString = new NameValueCollection
                             {
                                 {"speedzoom", zoomSpeed.ToString()},
                             };
        ExecutePtzCommand(ptzAction, queryString);
    }
    private void ExecuteFocusMove(PtzAction action)
    {
        var ptzAction = _ptzActions[action];
        ExecutePtzCommand(ptzAction);
    }
    /// <summary>
    /// For channel 1, move "zin" and speedzoom 8, the request path is
    /// "/moxa-cgi/setptzctrl.cgi?channel=1&amp;move=zin&amp;speedzoom=8". The response is not
    /// examined.
    /// </summary>
    private void ExecutePtzCommand(string ptzAction, NameValueCollection queryString = null)
    {
        var strPath = string.Format("/moxa-cgi/setptzctrl.cgi?channel={0}&move={1}",
                                    ConParams.ChannelNum, ptzAction);
        if (queryString != null)
        {
            // Each parameter is appended as "&key=value", in the order the keys were added to the
            // collection.
            foreach (var key in queryString.AllKeys)
            {
                // Format "&a=b"
                const string queryPattern = "&{0}={1}";
                strPath += string.Format(queryPattern, key, queryString[key]);
            }
        }
        HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, strPath);
    }

    #endregion
}
