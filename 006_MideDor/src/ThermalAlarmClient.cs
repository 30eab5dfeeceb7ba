/*
 * Reads alarm and measurement values from a thermal camera by POSTing "action=get&resource=..." to
 * /res.php and trimming quotes from each reply. FindActiveZone must run first. It scans alarm
 * zones 1 to 6 and keeps the first that is both active and of type mbox, together with its
 * measure-function id, which the trigger, area and temperature reads then use. If no zone
 * qualifies, a rate-limited error is logged and both values keep whatever they held before.
 */
using System;
using System.Globalization;
using Gardalor.RealTimeFrameProviding;
using System.Windows;

internal class ThermalAlarmClient
{
    private readonly ConnectionParameters _connectionParameters;
    private int _threadZone;
    private int _thermalMaxTempFuncId;

    private readonly RateLimitedLogger _errorLogger = new RateLimitedLogger(60000, false);
    private readonly RangeMapper2 _rangeMapper = new RangeMapper2(80.0D, 0.0D, 1.0D, 0.0D);
    private readonly CgiWebClient _requestSender = new CgiWebClient();

    public ThermalAlarmClient(ConnectionParameters connectionParameters)
    {
        _connectionParameters = connectionParameters;
    }

    public bool IsAlarmTriggered()
    {
        string trigger = SendCgiResourceReqeust("trig", _threadZone);
        // Only the exact, case-sensitive text true counts as triggered, compared after the quotes
        // are trimmed.
        bool active = trigger.Equals("true");
        return active;
    }

    public void FindActiveZone()
    {
        int zone = 0;
        // The zone is incremented before use, so zones 1 to 6 are queried and zone 0 never is.
        while (zone < 6)
        {
            zone++;

            string type = SendCgiResourceReqeust("measFuncType", zone);
            bool mbox = type.Equals("mbox");

            type = SendCgiResourceReqeust("active", zone);
            bool active = type.Equals("true");

            if (active)
            {
                if (mbox)
                {
                    _threadZone = zone;
                    type = SendCgiResourceReqeust("measFuncId", zone);
                    // A non-numeric reply makes Convert.ToInt16 throw, which ends the search
                    // without logging.
                    _thermalMaxTempFuncId = Convert.ToInt16(type);
                    return;
                }
            }
        }

        _errorLogger.ThrottledError("NoActiveThermalZone", "Adjust the alarm area on the thermal imaging camera", false);
    }

    public Rect GetMeasureArea()
    {
        Rect rect;
        rect = default(Rect);

        string x = SendCgiMeasFuncsRequest("x", _thermalMaxTempFuncId);
        // These conversions use the current culture, whereas GetMaxTemperature parses with the
        // invariant culture.
        rect.X = _rangeMapper.ToTarget(Convert.ToDouble(x));

        x = SendCgiMeasFuncsRequest("y", _thermalMaxTempFuncId);
        rect.Y = _rangeMapper.ToTarget(Convert.ToDouble(x));

        x = SendCgiMeasFuncsRequest("width", _thermalMaxTempFuncId);
        rect.Width = _rangeMapper.ToTarget(Convert.ToDouble(x));

        x = SendCgiMeasFuncsRequest("height", _thermalMaxTempFuncId);
        rect.Height = _rangeMapper.ToTarget(Convert.ToDouble(x));

        return rect;
    }

    public double GetMaxTemperature()
    {
        string maxT = SendCgiMeasFuncsRequest("maxT", _thermalMaxTempFuncId);
        // Only the first six characters are parsed; for example, "36.4521" becomes 36.452, and
        // shorter replies are taken whole.
        string maxTimm = maxT.Substring(0, Math.Min(6, maxT.Length));
        double thermalMaxTemp = Convert.ToDouble(maxTimm, CultureInfo.InvariantCulture);
        return thermalMaxTemp;
    }

    private string SendCgiMeasFuncsRequest(string parameter, int thermalMaxTempFuncId)
    {
        string req = String.Format(@".image.sysimg.measureFuncs.mbox.{0}.{1}", thermalMaxTempFuncId, parameter);
        string rest = BrilavioCommand(req);
        return rest;
    }

    private string SendCgiResourceReqeust(string parameter, int threadZone)
    {
        string request = String.Format(@".image.sysimg.alarms.measfunc.{0}.{1}", threadZone, parameter);
        string response = BrilavioCommand(request);
        return response;
    }

    private string BrilavioCommand(string resource)
    {
        var content = String.Format("action=get&resource={0}", resource);
        var respond = HttpRequestExecutor.ExecutePostRequest(_requestSender, _connectionParameters, "/res.php", content);

        // Quotes are stripped from both ends only; for example, "true" wrapped in quotes becomes
        // true.
        var response = respond.Trim(new char[] { '"' });
        return response;
    }
}
