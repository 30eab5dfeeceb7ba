/*
 * Tracks gaps between successive event times: each call adds the gap since the previous event to a
 * running total, adds gaps over one second to an idle total with a debug entry, and sends both
 * totals to the shrinked log.
 */
using System;
using Gardalor;

public class DelayMonitor
{
    const double DelayThresholdSeconds = 1.0;
    readonly IMcLogger _logger;
    double _noEventsSeconds = 0;
    double _receiveSeconds = 0;
    readonly string _name = null;
    int _eventCount = 0;
    DateTime? _lastEventTime = null;
    readonly IParserLog _shrinkedLog = new IParserLog(60 * 1000, false);

    public DelayMonitor(string name)
    {
        _name = name;
        _logger = Logger._AqtkYWZ6mXmAxEKxUmBeEDfJlWi(name);
        _shrinkedLog.Name = name + "_Shrinked";
    }

    public void RecordEvent(string source, DateTime time)
    {
        // The first event has no predecessor and only sets the baseline.
        if (_lastEventTime != null)
        {
            DateTime lastTime = _lastEventTime.Value;

            double elapsed = (time - lastTime).TotalSeconds;

            _receiveSeconds += elapsed;

            // Strictly greater, so a gap of exactly 1.0 s is not counted; events at 0, 0.5 and 2.5
            // s give ReceiveSecs 2.5 and NoEventsSecs 2.0.
            if (elapsed > DelayThresholdSeconds)
            {
                _noEventsSeconds += elapsed;
                _logger.LogDebug(string.Format("Delay detected {0} seconds on  {1} event", elapsed, _eventCount));
            }
        }
        _eventCount++;

        _lastEventTime = time;

        _shrinkedLog._NQUBI8xFyUa1p6d49IY89eqNiAm(source, string.Format("ReceiveSecs={0:F1}, NoEventsSecs={1:F1}", _receiveSeconds, _noEventsSeconds), false);
    }

    public void RecordEvent(DateTime time)
    {
        RecordEvent(_name, time);
    }
}
