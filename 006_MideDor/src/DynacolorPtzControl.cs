/*
 * PTZ controller that talks to the camera's ptz.cgi over HTTP through one CgiWebClient.
 * Reinitialization runs the base setup, then queries info=1. If the reply has no move={...} list,
 * it turns off move-to and all step and continuous pan-tilt directions. Zoom and focus
 * capabilities are switched on in every case. StepMove maps the signs of its two values to one of
 * eight direction words and sends a GET, ignoring the reply.
 */
using System;
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Класс управления поворотными устройствами камеры("Поворотная" камера);
/// </summary>
public class DynacolorPtzControl : PtzController4
{
    /// <summary>
    /// A single client serves both the capability query and every step move.
    /// </summary>
    protected readonly CgiWebClient cgiConnection = new CgiWebClient(false);

    public DynacolorPtzControl(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// Получения возможностей поворотной камеры;
    /// </summary>
    public override void Reinitialization()
    {
        // Base capabilities are set first, so the assignments below take precedence over them.
        base.Reinitialization();
        if (!EnableContinuousMFunction())
        {
            Capabilities.MoveToSupports = false;
            Capabilities.SupportedStepMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;
            Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.None;
        }

        Capabilities.ZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.AutoFocusSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ContiniousFocusSupports = true;
    }

    /// <summary>
    /// Выполнить шаговое перемещение камеры в направлении, заданном знаками значений;
    /// </summary>
    /// <param name="panValue">Направление поворота;</param>
    /// <param name="tiltValue">Направление наклона;</param>
    public override void StepMove(int panValue, int tiltValue)
    {
        // Both values zero means no movement, so no request is sent.
        if ((panValue == 0) && (tiltValue == 0))
        {
            return;
        }

        string PTZcommand = GetStepMoveComand(panValue, tiltValue);

        // The reply is not inspected.
        String response = HttpRequestExecutor.ExecuteGetRequest(cgiConnection, ConParams, PTZcommand);
        return;
    }

    private bool EnableContinuousMFunction()
    {
        // Matches the literal move={ followed by word characters, whitespace, commas or pipes and
        // then a closing brace, for example move={up,down,left}.
        string regexComand = "move={[\\w,\\s,|]*}";
        string PTZinfoComand = "/cgi-bin/com/ptz.cgi?info=1"; 
        String response = HttpRequestExecutor.ExecuteGetRequest(cgiConnection, ConParams, PTZinfoComand);

        if (Regex.IsMatch(response, regexComand))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Positive pan means right and positive tilt means up, and only the signs matter; for example,
    /// pan 3 with tilt -1 gives move=downright.
    /// </summary>
    private string GetStepMoveComand(int pan, int tilt)
    {
        if ((pan > 0) && (tilt > 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "upright");
        }

        if ((pan > 0) && (tilt < 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "downright");
        }

        if ((pan < 0) && (tilt > 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "upleft");
        }

        if ((pan < 0) && (tilt < 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "downleft");
        }

        if ((pan > 0) && (tilt == 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "right");
        }

        if ((pan < 0) && (tilt == 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "left");
        }

        if ((pan == 0) && (tilt > 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "up");
        }

        if ((pan == 0) && (tilt < 0))
        {
            return String.Format("/cgi-bin/com/ptz.cgi?move={0}", "down");
        }

        // Reached only when both values are zero, which StepMove filters out beforehand.
        return "/cgi-bin/com/ptz.cgi?move={0}";
    }
}
