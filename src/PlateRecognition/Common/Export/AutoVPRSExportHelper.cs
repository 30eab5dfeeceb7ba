/*
 * Pages through archived plate-recognition events for the given channels and time range, turns
 * each into an AutoVPRSExportResult, and overwrites the owner, group and car fields with database
 * data when a car matches. Results go to the callback one at a time. Export runs until a page
 * comes back empty or Stop clears the volatile flag; the flag is checked between pages and between
 * records, so Stop may be called from another thread. The finished callback runs in finally
 * whatever the outcome.
 */
using System;
using System.Collections.Generic;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using PlateRecognition.Common.Database;
using PlateRecognition.Common;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace PlateRecognition.Common.Export
{
    public class AutoVPRSExportHelper
    {
        private readonly IArchiveEventsReader _reader;
        private readonly List<Guid> _channelId;
        private readonly DateTime? _startTime;
        private readonly DateTime? _finishTime;
        private readonly RawQueryOptions _options;
        private readonly Action<AutoVPRSExportResult> _resultCallback;
        private readonly Action _exportFinished;
        private volatile bool _isRunning;

        /// <summary>
        /// Идентификатор события записи архива для которого вызывается плагин распознавания
        /// </summary>
        public static readonly Guid PlateRecognitionEventGuid = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

        /// <summary>
        /// Page size for each archive query after the first.
        /// </summary>
        private const int Part = 20;

        public AutoVPRSExportHelper(IArchiveEventsReader reader, List<Guid> channelIds, DateTime? startTime, DateTime? finishTime, RawQueryOptions options, Action<AutoVPRSExportResult> resultCallback, Action exportFinished = null)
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
            var sameTimeCount = 0;
            var start = _startTime;
            DateTime? lastDateTime = null;
            _isRunning = true;
            try
            {
                // The first record is fetched alone and delivered here; the first page below
                // starts at the same time and offset, so it opens with this same record, which the
                // loop then skips.
                var plates = GetPlates(_reader, _channelId, _startTime, _finishTime, 0, 1, _options);

                if (plates != null && plates.Count > 0 && _isRunning)
                    _resultCallback(plates[0]);

                while (_isRunning)
                {
                    var first = true;
                    // Each page starts at the time of the last delivered record and skips, by
                    // offset, the earlier records that share that time, so the first returned
                    // record is the one already delivered.
                    var plates2 = GetPlates(_reader, _channelId, start, _finishTime, sameTimeCount, Part, _options);

                    if (plates2 == null || plates2.Count <= 0 || !_isRunning)
                        break;

                    foreach (var plate in plates2)
                    {
                        if (!_isRunning)
                            break;

                        // sameTimeCount counts the records at lastDateTime before the current one.
                        // For example, if a page ends with two records at time T, the count
                        // becomes 1, and the next page starts at T with offset 1, landing on the
                        // second of them.
                        if (plate.TimeUtc == lastDateTime)
                        {
                            if (!first)
                                sameTimeCount++;
                        }
                        else
                            sameTimeCount = 0;

                        lastDateTime = plate.TimeUtc;
                        start = lastDateTime;
                        // The page's first record was already delivered as the last record of the
                        // previous step, so only the rest reach the callback.
                        if (first)
                            first = false;
                        else
                            _resultCallback(plate);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                /*nothing*/
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                /*nothing*/
            }
            catch (Exception e)
            {
                // Any other failure is logged and ends the export; thread abort and interrupt end
                // it silently.
                PlateRecognitionCommon.Logger.LogException(e, "fdkfkfdkfgkdvdf");
            }
            finally
            {
                if (_exportFinished != null)
                    _exportFinished();
            }
        }

        private static List<AutoVPRSExportResult> GetPlates(IArchiveEventsReader reader, List<Guid> channelId,
            DateTime? startTime, DateTime? finishTime,
            int startOffset, int limit, RawQueryOptions options)
        {
            var result = new List<AutoVPRSExportResult>();
            // Searches only the plate-recognition event type, in all event categories, between the
            // given times, with the given offset and limit.
            var searchParams = new SpecialEventsSearchParams(channelId.ToSelectedItemsStrict(), PlateRecognitionEventGuid,
                                                             SelectedItems<EventCategories>.CreateAll(),
                                                             startTime, finishTime, true, startOffset, limit, null, options);

            var resp = reader.FindSpecialEvents(searchParams);
            var events = resp.Events;

            if (events == null || events.Length == 0)
                return result;

            foreach (var archiveEvent in events)
            {
                var curEvent = archiveEvent.RawEvent as PlateRecognizedEvent;
                // Events whose payload is not a PlateRecognizedEvent are skipped, so a page can
                // yield fewer results than its limit.
                if (curEvent == null) continue;

                var channelName = "";
                // The channel list is read again for every event; an unknown channel leaves the
                // name empty.
                foreach (var channel in reader.GetChannels(null))
                {
                    if (channel.Id == archiveEvent.ChannelId)
                        channelName = channel.Name;
                }

                var direction = PlateRecognitionCommon.GetDirectionDescr(archiveEvent.ChannelId, curEvent.Direction);

                var res = new AutoVPRSExportResult
                {
                    TimeUtc = archiveEvent.RawEvent.EventTime,
                    PlateText = curEvent.PlateText,
                    PlateTextFormat = curEvent.PlateTextFormat,
                    FirstName = curEvent.FirstName,
                    LastName = curEvent.LastName,
                    Patronymic = curEvent.Patronymic,
                    Reliability = curEvent.Reliability,
                    Speed = curEvent.Speed,
                    Groups = curEvent.Groups,
                    CarBrand  = curEvent.CarBrand,
                    CarColor = curEvent.CarColor,
                    Channels = channelName,
                    Direction = direction
                };
                // Database data, when found, replaces the owner, groups, brand and colour taken
                // from the event.
                UpdatePlateInfo(curEvent.PlateText, res);
                result.Add(res);
            }

            return result;
        }

        private static void UpdatePlateInfo(string plateText, AutoVPRSExportResult exportResult)
        {
            DbClient.CarsReInitialize(new DbFilter {PlateString = plateText}, 0, 0);
            var cars = DbClient.GetCars();
            DbCar res = null;
            if (cars.Count > 0)
            {
                foreach (var car in cars)
                {
                    // Only an exact match on the source plate string counts; if several match, the
                    // last one wins.
                    if (plateText == car.SourcePlateString)
                        res = car;
                }
            }
            // Without a matching car, the event's own values stay as they are.
            if (res == null)
                return;
            var groups = string.Empty;
            var count = 0;
            foreach (var gr in res.GetGroups())
            {
                // Group names are joined with ", ", for example two groups A and B give "A, B".
                if (count++ != 0)
                    groups += ", ";
                groups += gr.Name;
            }
            exportResult.FirstName = res.OwnerFirstName;
            exportResult.LastName = res.OwnerLastName;
            exportResult.Patronymic = res.OwnerPatronymic;
            exportResult.Groups = groups;
            exportResult.CarBrand = res.CarBrand;
            exportResult.CarColor = res.CarColor;
        }
    }
}
