/*
 * Reads face-recognition events from the archive page by page and passes each one to a callback as
 * an ExportResult. It stops when a page comes back empty, when Stop is called or when an exception
 * occurs. Export runs on the calling thread; Stop, from another thread, clears a volatile flag
 * that is checked before each callback. GetPlates converts one page and ignores events whose raw
 * payload is not a FaceDetectedNotifyEvent.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace FaceVACSPlugin
{
    public class ExportHelper
    {
        public static readonly Guid FaceRecognitionEventGuid =
            new Guid("E019878B-B965-4E21-950B-45ED99F7369E");

        private readonly Gardalor.Archiving.IArchiveEventsReader _reader;
        private readonly List<Guid> _channelId;
        private readonly DateTime? _startTime;
        private readonly DateTime? _finishTime;

        private readonly RawQueryOptions _options;

        private readonly Action<ExportResult> _resultCallback;
        private readonly Action _exportFinished;
        private volatile bool _isRunning;
        /// <summary>
        /// Page size of each follow-up query; the first query asks for one event only.
        /// </summary>
        private const int Part = 20;

        public ExportHelper
        (
            Gardalor.Archiving.IArchiveEventsReader reader,
            List<Guid> channelIds,
            DateTime? startTime,
            DateTime? finishTime,
            RawQueryOptions options,
            Action<ExportResult> resultCallback,
            Action exportFinished = null)
        {
            _reader = reader;
            _channelId = channelIds;
            _startTime = startTime;
            _finishTime = finishTime;
            _resultCallback = resultCallback;
            _options = options;
            _exportFinished = exportFinished;
        }

        public void Stop()
        {
            _isRunning = false;
        }

        public void Export()
        {
            int offset = 0;
            DateTime? start = _startTime;
            DateTime? finishStartTime = null;

            _isRunning = true;

            try
            {
                // The first event is fetched and reported on its own. The loop's first page starts
                // from the same point and skips its first row, which is this event.
                List<ExportResult> firstPlates = GetPlates(_reader, _channelId,
                    _startTime, _finishTime, 0, 1, _options);
                if (firstPlates != null && firstPlates.Count > 0 && _isRunning)
                {
                    _resultCallback(firstPlates[0]);
                }
                // Each next page starts at the latest reported time. offset counts how many
                // already reported events after the first share that time, so the query's first
                // row is again the last event passed on and is skipped. For example, a page ending
                // A, B, B leaves start at B and offset 1, so the next query returns the second B
                // first.
                while (_isRunning)
                {
                    bool isFirst = true;
                    List<ExportResult> resultPlates = GetPlates(_reader, _channelId,
                        start, _finishTime, offset, Part, _options);
                    if (resultPlates != null && resultPlates.Count > 0 && _isRunning)
                    {
                        foreach (ExportResult result in resultPlates)
                        {
                            if (_isRunning)
                            {
                                // Equal times raise offset and a new time resets it to zero; the
                                // skipped first row never raises it, because the query offset
                                // already counts it.
                                if (result.TimeUtc == finishStartTime)
                                {
                                    if (!isFirst)
                                        offset++;
                                }
                                else
                                    offset = 0;

                                finishStartTime = result.TimeUtc;

                                start = finishStartTime;

                                if (!isFirst)
                                {
                                    _resultCallback(result);
                                }
                                else
                                {
                                    isFirst = false;
                                    continue;
                                }
                            }
                            else
                                return;
                        }
                    }
                    else
                        break;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {}
            catch (System.Threading.ThreadInterruptedException)
            {}
            catch (Exception ex)
            {
                Log.AlrLogMgr.LogException(ex, "fdkfkfdkfgkdvdf");
            }
            finally
            {
                // Runs after a normal end, after an early return on Stop and after any caught
                // exception.
                _exportFinished?.Invoke();
            }
        }

        private static List<ExportResult> GetPlates(
            Gardalor.Archiving.IArchiveEventsReader reader,
            List<Guid> channelId,
            DateTime? startTime, DateTime? finishTime,
            int startOffset, int limit, RawQueryOptions options)
        {
            var resultsList = new List<ExportResult>();
            // Queries the given channels for events of the face-recognition type in every
            // category, passing the time range, offset and limit through.
            IArchiveEvent[] findedEvents = reader.FindSpecialEvents(
                new SpecialEventsSearchParams(
                    channelId.ToSelectedItemsStrict(),
                    FaceRecognitionEventGuid,
                    SelectedItems<EventCategories>.CreateAll(),
                    startTime, finishTime,
                    true, startOffset, limit, null, options))
                .Events;

            if (findedEvents != null && findedEvents.Length > 0)
            {
                foreach (IArchiveEvent ae in findedEvents)
                {
                    var faceDetectedEvent = (ae.RawEvent as FaceDetectedNotifyEvent);
                    if (faceDetectedEvent != null)
                    {
                        string chennelName = "";
                        // The channel list is fetched again for each event, and the last channel
                        // whose Id matches gives the name; with no match the name stays empty.
                        var channels = reader.GetChannels(null);
                        foreach (RawChannelInfo item in channels)
                        {
                            if (item.Id == ae.ChannelId)
                            {
                                chennelName = item.Name;
                            }
                        }
                        // TimeUtc takes the event time as is; the exporters convert it to local
                        // time when writing.
                        resultsList.Add(new ExportResult
                        {
                            TimeUtc = ae.RawEvent.EventTime,
                            FirstName = faceDetectedEvent.FirstName,
                            LastName = faceDetectedEvent.LastName,
                            Patronymic = faceDetectedEvent.Patronymic,
                            Groups = faceDetectedEvent.Groups,
                            Channels = chennelName,
                            AdditionalInfo = faceDetectedEvent.AdditionalInfo
                        });
                    }
                }
            }
            return resultsList;
        }
    }
}
