/*
 * Holds small helpers for zone statistics: a mutable count with an init flag, an interval gate
 * with time alignment, an in/out count pair, and an archive reader for a zone's latest
 * people-counting totals. RestrictTimer only reports whether an interval has passed, so callers
 * must call MarkTick to restart it. The fetcher refuses to query for ten seconds after
 * construction and marks itself queried once the archive returns a result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Gardalor.Analysis.TrackerNS;

internal class ZoneCounter
{
    #region Properties

    public long CurrentCount
    {
        get;
        set;
    }

    public bool IsInitialized
    {
        get;
        set;
    }
    #endregion

    #region Constructors

    public ZoneCounter()
    {
        CurrentCount = 0;
        IsInitialized = false;
    }
    #endregion
}

internal sealed class RestrictTimer
{
    #region Fields
    private readonly DateTime m_baseTime;
    private readonly TimeSpan m_delay;
    private DateTime m_lastStatisticsSentTime;
    private bool m_wasWaiting;
    #endregion

    #region Constructors
    public RestrictTimer(DateTime baseTime, TimeSpan delay)
    {
        m_baseTime = baseTime;
        // Starting one delay before baseTime makes the first IsDue at or after baseTime true: with
        // a delay of 60 s, the mark is baseTime − 60 s, so IsDue(baseTime) passes.
        m_lastStatisticsSentTime = baseTime - delay;
        m_delay = delay;
    }
    #endregion

    #region Methods

    public bool IsDue(DateTime currentTime)
    {
        // A current time earlier than the last mark, such as after the clock moves back, is never
        // due.
        if (m_lastStatisticsSentTime > currentTime)
        {
            return false;
        }

        // With zero delay the timer fires once: the first due call sets m_wasWaiting, every later
        // call stops here, and nothing clears the flag.
        bool wasFirstCall = m_wasWaiting && m_delay.Equals(TimeSpan.Zero);
        if (wasFirstCall)
        {
            return false;
        }

        bool timeIsUp = m_lastStatisticsSentTime + m_delay <= currentTime;
        m_wasWaiting |= timeIsUp;
        return timeIsUp;
    }

    /// <summary>
    /// Сброс таймера  ожидания.
    /// </summary>
    public void MarkTick(DateTime currentTime)
    {
        // After this call, IsDue is true from currentTime + delay on.
        m_lastStatisticsSentTime = currentTime;
    }

    public DateTime AlignToInterval(DateTime currTime)
    {
        double seconds = (currTime - m_baseTime).TotalSeconds;
        double interval = m_delay.TotalSeconds;

        // Truncates toward zero to a whole number of intervals: with base T and a delay of 60 s, T
        // + 150 s gives 2 intervals and so T + 120 s, while T − 90 s gives T − 60 s.
        double res = (int)(seconds / interval) * interval;

        return m_baseTime.AddSeconds(res);
    }
    #endregion
}

internal sealed class InOutCounts
{
    public long InCount
    {
        get;
    }

    public long OutCount
    {
        get;
    }

    public InOutCounts(long inCount, long outCount)
    {
        InCount = inCount;
        OutCount = outCount;
    }
}

internal sealed class PeopleCountingEventFetcher
{
    readonly Guid m_zoneId;
    readonly Gardalor.Archiving.IArchiveEventsReader m_reader;
    readonly DateTime m_date;
    bool m_wasReadingCompleted;

    public bool IsQueried
    {
        get { return m_wasReadingCompleted; }
        private set { m_wasReadingCompleted = value; }
    }

    public PeopleCountingEventFetcher(Guid id, Gardalor.Archiving.IArchiveEventsReader reader)
    {
        m_zoneId = id;
        m_reader = reader;
        m_date = DateTime.Now;

        IsQueried = false;
    }

    public bool TryGetLastStatistics(out InOutCounts result)
    {
        return TryFetchLastStatistics(DefaultTime, out result);
    }

    public bool TryGetLastStatistics(DateTime till, out InOutCounts result)
    {
        return TryFetchLastStatistics(till, out result);
    }

    private bool TryFetchLastStatistics(DateTime till, out InOutCounts result)
    {
        // Within ten seconds of construction no query is made and false is returned.
        if (m_date + TimeSpan.FromSeconds(10) >= DateTime.Now)
        {
            result = null;
            return false;
        }
        var eventTypeId = typeof(PeopleCountingEvent).GUID;

        var zoneIds = new List<Guid> { m_zoneId };
        var eventSearchParameters = new Gardalor.Archiving.SpecialEventsSearchParams(
                                Gardalor.SelectedItemsExtension.ToSelectedItemsStrict<Guid>(zoneIds),
                                eventTypeId,
                                Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
                                DateTime.MinValue,
                                till,
                                false,
                                0,
                                1,
                                null,
                                null,
                                true,
                                null);


        Gardalor.Archiving.FindSpecialEventsResult searchResult = m_reader?.FindSpecialEvents(eventSearchParameters);
        if (searchResult == null)
        {
            result = null;
            return false;
        }

        // Set once the archive answers and never cleared.
        IsQueried = true;

        // Empty or null Events, or a null first RawEvent, count as answered with no data, so the
        // method returns true with a null result.
        if (searchResult.Events?.Length == 0 || searchResult.Events?[0]?.RawEvent == null)
        {
            result = null;
            return true;
        }

        // RawEvent must be a PeopleCountingEvent, or the cast throws InvalidCastException.
        var peopleEvent = (PeopleCountingEvent)searchResult.Events[0].RawEvent;
        result = new InOutCounts(peopleEvent.InCount, peopleEvent.OutCount);
        return true;
    }

    static readonly DateTime DefaultTime = DateTime.FromBinary(7767064507722145225L);
}
