/*
 * Streams plate-recognition events for one channel and time range out of an archive, page by page,
 * and hands each decoded event to a callback. Run keeps calling LoadEvents, which queries the
 * archive reader and builds an export result from each raw event by reading its fields through
 * reflection, guided by the event description in AnalystRegistry. Between pages Run carries the
 * last event time and a count of events already seen at that time, so the next query starts at
 * that time and skips them. Pause and cancel callbacks are polled after each delivered event, and
 * the completion callback runs in a finally block once Run exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;

/// <summary>
/// Each instance holds one query and is driven by a single blocking call to Run. All settings are
/// fixed at construction.
/// </summary>
public class PlateEventStreamer
{
    private readonly Gardalor.Archiving.IArchiveEventsReader _eventsReader;
    private readonly Guid _channelId;
    private readonly DateTime _startTimeUtc;
    private readonly DateTime _finishTimeUtc;
    /// <summary>
    /// Passed as the count of every archive query, so it caps how many events one LoadEvents call
    /// returns.
    /// </summary>
    private readonly int _pageSize;
    /// <summary>
    /// Receives every event in archive order, on the thread that called Run. Exceptions it throws
    /// end the run and are logged by Run.
    /// </summary>
    private readonly Action<ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport.AutoVPRSExportResult> _onResult;
    /// <summary>
    /// Polled after each delivered event. While it returns true and cancellation is not requested,
    /// Run sleeps in one-second steps.
    /// </summary>
    private readonly Func<bool> _isPaused;
    /// <summary>
    /// Checked inside the pause wait and after each event. True makes Run return at once, and the
    /// completion callback still fires.
    /// </summary>
    private readonly Func<bool> _isCancelled;
    /// <summary>
    /// Optional. Run invokes it from finally, so it fires after normal end, cancellation and logged
    /// errors alike.
    /// </summary>
    private readonly Action _onCompleted;

    public PlateEventStreamer(
        Gardalor.Archiving.IArchiveEventsReader eventsReader,
        Guid channelId,
        DateTime startTimeUtc,
        DateTime finishTimeUtc,
        int pageSize,
        Action<ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport.AutoVPRSExportResult> onResult,
        Func<bool> isPaused,
        Func<bool> isCancelled,
        Action onCompleted = null
        )
    {
        _eventsReader = eventsReader;
        _channelId = channelId;
        _startTimeUtc = startTimeUtc;
        _finishTimeUtc = finishTimeUtc;
        _pageSize = pageSize;
        _onResult = onResult;
        _isPaused = isPaused;
        _isCancelled = isCancelled;
        _onCompleted = onCompleted;
    }

    /// <summary>
    /// Blocks until the archive has no more events in range, an event later than the finish time
    /// appears, or cancellation is seen. The query window always starts at the latest delivered
    /// time, and skip is the number of events at exactly that time that were already delivered.
    /// </summary>
    public void Run()
    {
        try
        {
            var lastTime = _startTimeUtc;
            var skip = 0;
            
            while (true)
            {
                // Each query runs from lastTime to the fixed finish time. The skip offset is
                // counted only from events that share lastTime, so it stays small even late in a
                // long range.
                var page = LoadEvents(_eventsReader, 
                    _channelId, lastTime, _finishTimeUtc, skip, _pageSize);

                // An empty or null page is the normal end of the archive range.
                if (page == null || page.Count <= 0)
                    break;

                // Seeding previousTime with the first event's time makes the first event count as
                // a repeat of itself. When the page continues the run of events at the search
                // start time, the count carried from earlier pages is kept; otherwise it restarts.
                var previousTime = page[0].TimeUtc;
                skip = previousTime == lastTime ? skip : 0;

                foreach (var result in page)
                {
                    // Example: a page ends with three events at time T, so skip is 3 and lastTime
                    // is T. The next query from T skips those three. If its first event is also at
                    // T, skip stays 3 and becomes 4 on that event. If the first event is later,
                    // skip resets to 0 and becomes 1 on that event.
                    if (result.TimeUtc == previousTime)
                        skip++;
                    else
                        skip = 1;

                    lastTime = result.TimeUtc;
                    previousTime = result.TimeUtc;

                    // An event past the finish time is counted but not delivered. The check after
                    // the loop then stops paging.
                    if (lastTime > _finishTimeUtc)
                        break;

                    _onResult(result);

                    while (_isPaused() && !_isCancelled())
                        Thread.Sleep(1000);

                    // Returning here still runs the finally block, so the completion callback
                    // fires.
                    if (_isCancelled())
                        return;
                }

                if (lastTime > _finishTimeUtc)
                    break;
            }
        }
        catch (ThreadAbortException e)
        {
        }
        catch (ThreadInterruptedException e)
        {
        }
        catch (Exception exception)
        {
            // Failures in LoadEvents, such as a missing field description, or in the result
            // callback end the stream here. They are logged, not rethrown.
            ErrorReporter.LogError(
                exception,
                "fdkfkfdkfgkdvdf"
            );
        }
        finally
        {
            _onCompleted?.Invoke();
        }
    }

    /// <summary>
    /// Runs one archive query and maps the raw events to export results. It returns an empty list
    /// when the reader yields no events, which makes Run stop.
    /// </summary>
    private static List<ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport.AutoVPRSExportResult> LoadEvents(
        Gardalor.Archiving.IArchiveEventsReader reader,
        Guid channelId,
        DateTime fromUtc,
        DateTime toUtc,
        int skip,
        int count
        )
    {
        var results = new List<ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport.AutoVPRSExportResult>();
        var channelIds = new List<Guid> { channelId };

        // The skip and count arguments page through the matches. The search is limited to one
        // channel and the plate-recognition event id.
        var events = reader
            .FindSpecialEvents(new Gardalor.Archiving.SpecialEventsSearchParams(
                channelIds.ToSelectedItemsStrict(),
                PlateEventStreamer.PlateRecognizedEventId,
                Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
                fromUtc,
                toUtc,
                true,
                skip,
                count,
                null,
                null,
                true,
                null
            ))
            .Events;

        if (events != null && events.Length > 0)
        {
            // The description supplies the reflection fields read below. Execute checks that this
            // key exists before it starts the streamer.
            var description = AnalystRegistry.GetCurrent()
                .EventDescriptions[PlateEventStreamer.PlateRecognizedEventId];

            // Each field is found by a case-insensitive substring of its name, and First takes the
            // earliest match in FieldsDescription. A missing name throws
            // InvalidOperationException, which Run logs.
            var plateTextField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("plateText", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var plateTextFormatField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("plateTextFormat", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var lastNameField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("lastName", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var firstNameField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("firstName", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var patronymicField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("patronymic", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var reliabilityField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("reliability", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var speedField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("speed", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var groupsField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("groups", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var carBrandField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("carbrand", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var carColorField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("carcolor", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            var directionField = description
                .FieldsDescription
                .First(pair => pair.Value.Name
                    .IndexOf("direction", StringComparison.OrdinalIgnoreCase) != -1)
                .Value;

            // The direction field stores an int. Its enum type comes from the attribute on that
            // field, and First throws if the attribute is absent.
            var directionEnumType = directionField.FieldInfo
                .GetCustomAttributes(true)
                .OfType<Gardalor.RealTimeFrameProviding.EventEnumDescriptionForIntField>()
                .First()
                .EnumType;

            foreach (var archiveEvent in events)
            {
                var directionValue = (int)directionField
                    .FieldInfo
                    .GetValue(archiveEvent.RawEvent);

                var directionName = string.Empty;

                // The whole enum is scanned, and the last member whose int value matches gives the
                // name. If no member matches, Direction stays an empty string.
                foreach (var enumValue in Enum.GetValues(directionEnumType))
                {
                    if ((int)enumValue == directionValue)
                        directionName = enumValue.ToString();
                }

                results.Add(
                    new ConfigStorage.RequestProcessors.RawProcessors.PlateRecognizedEventExport.AutoVPRSExportResult
                    {
                        TimeUtc = archiveEvent.RawEvent.EventTime,
                        PlateText = new string(plateTextField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        PlateTextFormat = new string(plateTextFormatField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        FirstName = new string(firstNameField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        LastName = new string(lastNameField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        Patronymic = new string(patronymicField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        Reliability = (double)reliabilityField.FieldInfo.GetValue(archiveEvent.RawEvent),
                        Speed = (double)speedField.FieldInfo.GetValue(archiveEvent.RawEvent),
                        Groups = new string(groupsField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        Carbrand = new string(carBrandField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        Carcolor = new string(carColorField.FieldInfo.GetValue(archiveEvent.RawEvent) as char[]),
                        Direction = directionName
                    }
                );
            }
        }

        return results;
    }

    /// <summary>
    /// Identifies the plate-recognition event type, both in archive searches and in AnalystRegistry
    /// lookups.
    /// </summary>
    public static readonly Guid
    PlateRecognizedEventId = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");
}
