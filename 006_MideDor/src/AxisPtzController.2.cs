/*
 * Controls a pan-tilt-zoom camera through operator CGI requests, all sent with one shared web
 * client. Preset names are fetched from the device and cached in PresetNames. SetPresetPosition
 * later picks a name from that cache by index, so GetPresetsNames must run first. Continuous moves
 * remember the signs of the last direction sent so that repeated identical commands are skipped,
 * and Stop clears that memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;

public class AxisPtzController : PtzControllerBase
{
    private readonly CgiWebClient HttpCommandSender = new CgiWebClient();

    /// <summary>
    /// Signs (-1, 0 or 1) of the last continuous move sent. They are null after construction and
    /// after Stop, so the next move after either is always sent.
    /// </summary>
    private Nullable<int> _lastX, _lastY;
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Captures the word characters after "label" or ".Pos" and an equals sign. A matching line
    /// with nothing after the sign yields an empty name.
    /// </summary>
    private readonly Regex _presetRegex = new Regex(@"(label|\.Pos)\s*=\s*(?<preset>[\w\d]*)", RegexOptions.IgnoreCase);
    
	public AxisPtzController(ConnectionParameters conParams)
		: base(conParams)
	{
        Capabilities.HomePositionSupports = true;
        _conParams = conParams;
	}

    public override string[] GetPresetsNames()
    {
        var req = WebRequestFactory.CreateWebRequest(
            new CgiRequest2(_conParams, "/cgi-bin/operator/param?action=list&group=PTZ.PresetPos"));
        var response = HttpCommandSender.ReadResponseLines(req);
        List<string> presetNames = new List<string>();

        foreach (var line in response)
        {
            var match = _presetRegex.Match(line);
            if (match.Success)
            {
                presetNames.Add(match.Groups["preset"].Value);
            }
        }

        // The cache is replaced on every call, so indexes passed to SetPresetPosition refer to the
        // latest list.
        PresetNames = presetNames.ToArray();

        return PresetNames;
    }

    public override void SetPresetPosition(int preset)
    {
        // An index at or past the end of the cached list sends nothing.
        if (preset >= PresetNames.Length) return;
        var req = WebRequestFactory.CreateWebRequest(
             new CgiRequest2(_conParams, string.Format("/cgi-bin/operator/ptzset?gotoserverpresetname={0}", PresetNames[preset])));

        HttpCommandSender.ReadResponseLines(req);
    }

    public override void MoveToHome()
    {
        var req = WebRequestFactory.CreateWebRequest(
            new CgiRequest2(_conParams, "/cgi-bin/operator/ptzset?move=home"));

        HttpCommandSender.ReadResponseLines(req);
    }

    public override void Stop()
    {
        var req = WebRequestFactory.CreateWebRequest(
            new CgiRequest2(_conParams, "/cgi-bin/operator/ptzset?move=stop"));

        HttpCommandSender.ReadResponseLines(req);
        _lastX = null;
        _lastY = null;
    }

    protected override void MoveContinuous(int x, int y)
    {
        var moveX = Math.Sign(x);
        var moveY = Math.Sign(y);

        // Only the signs count: a call with (5, 2) after (9, 1) sends no request, because the
        // direction is unchanged.
        if (_lastX == moveX && _lastY == moveY)
        {
            return;
        }

        _lastX = moveX;
        _lastY = moveY;

        string dir = null;
        // One zero axis gives a straight move and two non-zero axes give a diagonal. For example,
        // x = 5, y = -3 falls through every test to downright.
        if (y == 0)
        {
            if (x > 0)
            {
                dir = "right";
            }
            else if (x < 0)
            {
                dir = "left";
            }
        }
        else if (x == 0)
        {
            if (y > 0)
            {
                dir = "up";
            }
            else if (y < 0)
            {
                dir = "down";
            }
        }
        else if (y > 0 && x < 0)
        {
            dir = "upleft";
        }
        else if (y < 0 && x < 0)
        {
            dir = "downleft";
        }
        else if (y > 0 && x > 0)
        {
            dir = "upright";
        }
        else
        {
            dir = "downright";
        }

        var req = WebRequestFactory.CreateWebRequest(
            new CgiRequest2(_conParams, string.Format("/cgi-bin/operator/ptzset?move={0}&move=repeat", dir)));

        HttpCommandSender.ReadResponseLines(req);
    }
}
