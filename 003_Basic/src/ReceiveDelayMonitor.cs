/*
 * Measures the gaps between successive event timestamps. It adds every gap to a running total and
 * counts gaps over one second as no-event time, logging each such gap. A throttled summary of both
 * totals is written on each event.
 */
using System;
using Gardalor;

public class ReceiveDelayMonitor
{
    private const double NoEventWarnSeconds = 1;
    private readonly IMcLogger logger;
    private DateTime? lastEventTime;
    private double totalNoEventSeconds;
    private double totalReceiveSeconds;
    private readonly string mName;
    private int eventCount;
    private readonly RateLimitedLogger statSource = new RateLimitedLogger(60000, false);

    public ReceiveDelayMonitor(string aName)
    {
        mName = aName;
        logger = LogFacade.GetLoggerFor(aName);
        statSource.Name = aName + "_Shrinked";
    }

    public void RegisterEvent(string aEventType, DateTime aEventTime)
    {
        // The first event only sets the baseline. For events at 0, 0.5 and 2.5 seconds, the
        // receive total is 2.5 and the no-event total is 2.0.
        if (lastEventTime != null)
        {
            var seconds = (aEventTime - lastEventTime.Value).TotalSeconds;
            totalReceiveSeconds += seconds;

            if (seconds > NoEventWarnSeconds)
            {
                totalNoEventSeconds += seconds;
                // eventCount has not been incremented yet, so this is the number of earlier
                // events.
                logger.LogDebug(string.Format("Delay detected {0} seconds on  {1} event", seconds, eventCount));
            }
        }
        ++eventCount;
        lastEventTime = aEventTime;
       
        statSource.ThrottledDebug(aEventType, string.Format("ReceiveSecs={0:F1}, NoEventsSecs={1:F1}", totalReceiveSeconds, totalNoEventSeconds), false);

    }

    public void RegisterEvent(DateTime time)
    {
        // The monitor's own name is used as the event type.
        this.RegisterEvent(mName, time);
    }
}
