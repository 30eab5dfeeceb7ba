/*
 * Captures, once at construction, the highest people-counting In and Out totals known for a
 * channel. It takes the larger of the in-memory CounterStore value and the first
 * PeopleCountingEvent the archive search returns, each total separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Alrelin.ZalraRo;

public class CounterSnapshot
{
    private readonly long _maxInCount;
    private readonly long _maxOutCount;
    public long MaxInCount => _maxInCount;
    public long MaxOutCount => _maxOutCount;


    public CounterSnapshot(ArchiveReaderContext settings)
    {
      var channel = settings.Channel;
      var counterFromMemory = GetCounterFromMemory(channel);
      var counterFromDB = GetCounterFromArchive(channel, settings.ArchiveReader);

      // Each total is maximised on its own, so In may come from memory and Out from the archive;
      // for example, memory 12/5 and archive 10/7 give 12/7.
      _maxInCount = Math.Max(counterFromMemory.In, counterFromDB.In);
      _maxOutCount = Math.Max(counterFromMemory.Out, counterFromDB.Out);
    }

    private static CounterNode GetCounterFromMemory(Guid channel)
    {
      // HasCounters is checked first because GetCounter enumerates the store's list without a null
      // check, and that list is null until a file loads or a counter is updated.
      if (!CounterStore.Instance.HasCounters)
        return new CounterNode();

      return CounterStore.Instance.GetCounter(channel);
    }

    private static CounterNode GetCounterFromArchive(Guid channel, Gardalor.Archiving.IArchiveEventsReader archive)
    {
      Guid eventType = typeof(PeopleCountingEvent).GUID;
      var channels = new List<Guid> { channel };
      // The window runs from about 10000 days back to 3000 days ahead of now, so time does not
      // limit the search in practice.
      DateTime startTime = DateTime.UtcNow.AddDays(-10000);
      DateTime endTime = DateTime.UtcNow.AddDays(3000);
      CounterNode result = new CounterNode();

      var foundEventsResult = archive.FindSpecialEvents(new Gardalor.Archiving.SpecialEventsSearchParams(
        channels.ToSelectedItemsStrict(),
        eventType,
        Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
        startTime,
        endTime,
        false, 
        0,
        1, 
        null,
        null));

      // With no events found, the default CounterNode is returned; otherwise only the first
      // event's In and Out are copied.
      if (foundEventsResult != null && foundEventsResult.Events != null && foundEventsResult.Events.Count() > 0)
      {
        var item = foundEventsResult.Events[0];
        PeopleCountingEvent countingEvent = (PeopleCountingEvent) item.RawEvent;
        result.Channel = channel;
        result.In = countingEvent.InCount;
        result.Out = countingEvent.OutCount;
      }

      return result;
    }

  }
