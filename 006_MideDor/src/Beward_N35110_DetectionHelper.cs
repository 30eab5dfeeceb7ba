using System;
using System.Text.RegularExpressions;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Written (part misc26a; MotionStream hands it the text of each part of the camera's
/// "/cgi-bin/admin/detection?type=motion&amp;group=0,1,2,3,4,5" stream, declared nowhere): no file gives the part's
/// layout, so it is read as the Beward family's CGI replies are (the built B-series alarm stream reads its inputs as
/// "name=value"; a part's own "Name: value" headers are not values): motion while a value is a non-zero number, none
/// while all are zero; a part with no value tells nothing.
/// </summary>
internal class Beward_N35110_DetectionHelper : DetectionBaseHelper<string, DetectionArea3>
{
    private static readonly Regex ValueRegex = new Regex(@"\w+\s*=\s*(?<value>\d+)");

    public Beward_N35110_DetectionHelper(ConnectionParameters conParams, Action<Rect[]> onMotion, Action onNoMotion)
        : base(conParams, onMotion, onNoMotion, false)
    {
    }

    protected override bool? _ProcessDetectionData(IAlarmArea area, string message)
    {
        MatchCollection values = ValueRegex.Matches(message ?? string.Empty);
        if (values.Count == 0)
            return null;
        foreach (Match value in values)
        {
            if (value.Groups["value"].Value.Trim('0').Length > 0)
                return true;
        }
        return false;
    }
}
