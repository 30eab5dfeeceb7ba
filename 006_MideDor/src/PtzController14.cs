/*
 * Controls a PTZ camera by sending numeric command codes to its ptzCtl CGI over HTTP.
 * Reinitialization fetches the camera id that every command carries and advertises zoom and focus
 * support. Each move, zoom or focus call turns its direction into a code, sets the pan and tilt
 * speeds and records code plus one as the stop code. Stop sends a move with zero pan and tilt,
 * which replays that recorded stop code. Stop therefore halts whatever motion started last, and
 * before any motion it sends code 0.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using System.Net;

using Basic.Device.Ptz.Enums;
using Basic.Utils;
using Basic.Utils.Network;

public class PtzController14 : PtzControllerBase
{
    #region Private Fields

    const int DefaultPanSpeed = 30;
    const int DefaultTiltSpeed = 30;
    int tiltSpeed;
    int panSpeed;
    int stopCommand;
    string cameraId;

    NetworkCredential credentials;

    #endregion
    public PtzController14(String address, String user, String pass) :
        base(address, user, pass)
    {
        credentials = new NetworkCredential(user, pass);
        SetMoveSpeed(20);
    }

    #region Public Methods

    public override void Reinitialization()
    {
        // This must run before commands are sent; until then cameraId is null, which String.Format
        // renders as an empty id parameter.
        cameraId = RequestCameraId();

        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        Capabilities.ContiniousFocusSupports = true;
    }

    private string RequestCameraId()
    {
        String url = String.Format("http://{0}{1}", Host,
                                                    "/cgi-bin/Param.cgi?action=list&group=ptzcfg.cameraid");

        Dictionary<string, string> parameters =
            CameraHttpClient3.GetKeyValues(credentials, url);

        if (parameters.Count == 0)
        {
            return String.Empty;
        }

        // If the reply has entries but not this key, the indexer throws KeyNotFoundException.
        return parameters["ptzcfg.cameraid"];
    }

    #region IPTZController Members

    private void SendCommand(int command)
    {
        // Speeds come from the last Get*Command call, so each caller computes its command before
        // sending, and the URL carries the speeds that computation set.
        String url = String.Format("/cnb-cgi/ptzCtl?cmd={0}&id={1}&ps={2}&ts={3}",
                                    command,
                                    cameraId,
                                    panSpeed,
                                    tiltSpeed);

        string response = CameraHttpClient3.SendRequest(
                                                                credentials,
                                                                String.Format("http://{0}{1}",
                                                                Host, url));
    }

    public override String[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int index)
    {
        // Preset recall uses code 43 at the default speeds and passes the preset's name, not its
        // index, as pr; an index outside PresetNames throws IndexOutOfRangeException.
        String url = String.Format("/cnb-cgi/ptzCtl?cmd={0}&id={1}&ps={2}&ts={3}&pr={4}", 43,
                                    cameraId,
                                    DefaultPanSpeed,
                                    DefaultTiltSpeed, PresetNames[index]);

        string response = CameraHttpClient3.SendRequest(
                                                                credentials,
                                                                String.Format("http://{0}{1}",
                                                                Host, url));
    }

    public override void Stop()
    {
        int command = GetMoveCommand(0, 0);
        SendCommand(command);
    }
    #endregion


    protected override void MoveContinuous(int panValue, int tiltValue)
    {
        int command = GetMoveCommand(panValue, tiltValue);
        SendCommand(command);
    }

    protected override void ZoomOutContinuous(int zoomOutValue)
    {
        int command = GetZoomCommand(PtzAction.ZoomOut);
        SendCommand(command);
    }

    protected override void ZoomInContinuous(int zoomInValue)
    {
        int command = GetZoomCommand(PtzAction.ZoomIn);
        SendCommand(command);

    }

    protected override void FocusFarContinuous(int focusOkValue)
    {
        int command = GetFocusCommand(PtzAction.FocusFar);
        SendCommand(command);
    }

    protected override void FocusNearContinuous(int focusCancelValue)
    {
        int command = GetFocusCommand(PtzAction.FocusNear);
        SendCommand(command);
    }

    #endregion

    private void UpdateSpeeds(int panValue, int tiltValue)
    {
        //ps и ts формируются по формуле: V = 1 + 62 * x/xmax
        //где V - ps или ts, x - параметры pan и tilt, xmax = 99

        panSpeed = 1 + 62 * Math.Abs(panValue) / 99;
        // Tilt uses the same formula as pan. With integer maths multiplying first, 50 gives 1 +
        // 3100 / 99 = 32 and 99 gives 63, while values above 99 give speeds over 63. The sign is
        // dropped because the command code carries direction.
        tiltSpeed = 1 + 62 * Math.Abs(tiltValue) / 99;
    }

    private int GetFocusCommand(PtzAction action)
    {
        // An action other than the two focus ones leaves the code at 0 and sets the stop code to
        // 1.
        int command = 0;

        switch (action)
        {
            case PtzAction.FocusFar:
                {
                    command = 59;
                    break;
                }

            case PtzAction.FocusNear:
                {
                    command = 57;
                    break;
                }
        }

        // Focus runs at the fixed default speed of 30, replacing any speeds left by a previous
        // move.
        panSpeed = DefaultPanSpeed;
        tiltSpeed = DefaultTiltSpeed;

        // Each stop code sits one above its start code, so focus far 59 is stopped by 60 and focus
        // near 57 by 58.
        stopCommand = command + 1;

        return command;
    }

    private int GetZoomCommand(PtzAction action)
    {
        int command = 0;

        switch (action)
        {
            case PtzAction.ZoomOut:
                {
                    command = 55;
                    break;
                }

            case PtzAction.ZoomIn:
                {
                    command = 53;
                    break;
                }
        }

        panSpeed = DefaultPanSpeed;
        tiltSpeed = DefaultTiltSpeed;

        // Zoom in 53 is stopped by 54 and zoom out 55 by 56.
        stopCommand = command + 1;

        return command;
    }

    private int GetMoveCommand(int panValue, int tiltValue)
    {
        int command = 0;

        // Zero on both axes is the stop request: it resends the last motion's stop code and leaves
        // the speeds and stop code unchanged.
        if (panValue == 0 && tiltValue == 0)
        {
            return stopCommand;
        }

        // The signs of pan and tilt pick one of eight odd codes from 65 to 79; for example, pan 40
        // with tilt -10 gives 79 and stop code 80.
        if (panValue > 0 && tiltValue > 0)
        {
            command = 75;
        }

        else if (panValue > 0 && tiltValue < 0)
        {
            command = 79;
        }

        else if (panValue < 0 && tiltValue > 0)
        {
            command = 73;
        }

        else if (panValue < 0 && tiltValue < 0)
        {
            command = 77;
        }

        else if (panValue > 0 && tiltValue == 0)
        {
            command = 71;
        }

        else if (panValue < 0 && tiltValue == 0)
        {
            command = 69;
        }

        else if (panValue == 0 && tiltValue > 0)
        {
            command = 65;
        }

        else if (panValue == 0 && tiltValue < 0)
        {
            command = 67;
        }

        // Speeds are updated only for real moves, since the zero case has already returned.
        UpdateSpeeds(panValue, tiltValue);

        stopCommand = command + 1;

        return command;
    }

}
