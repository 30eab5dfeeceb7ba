/*
 * Exports recognized-plate events from the event archive for a channel selection and time range.
 * Each event is enriched with its channel name, direction text and any matching car-record
 * details. ExportAsync runs one paged scan per query option, calling GetPlatesAsync for batches of
 * Part events and moving a time-plus-offset cursor forward. GetPlatesAsync turns archive events
 * into AutoVPRSExportResult items, using GetDirectionDescr and CurrentSettings for the direction
 * text. Results from all options are collected, sorted and passed one by one to the result
 * callback, and the finished callback runs last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Events;
using PlateRecognition.Common;

namespace PlateRecognition.Export
{
    public class AutoVPRSExportHelper
    {
        /// <summary>
        /// Event type id that every archive query in GetPlatesAsync filters on.
        /// </summary>
        public static readonly Guid PlateRecognitionEventGuid = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

        private readonly IArchiveEventsReader _reader;
        private readonly IPluginsConfigReader _configReader;

        /// <summary>
        /// Known cars, searched in list order for each recognized plate.
        /// </summary>
        private readonly List<CarRecord> _carRecords;

        private readonly SelectedItemsStrict<Guid> _channelId;
        private readonly DateTime? _startTimeUtc;
        private readonly DateTime? _finishTimeUtc;
        private readonly List<RawQueryOptions> _options;
        private readonly Action<AutoVPRSExportResult> _resultCallback;
        private readonly Action _exportFinished;
        private readonly CancellationToken _cancellationToken;
        
        /// <summary>
        /// Batch size for each paged query after the single-event probe.
        /// </summary>
        private const int Part = 500;

        /// <summary>
        /// Only the tool set's ConfigReader is kept. The two constructors differ only in the tool
        /// set type they accept.
        /// </summary>
        public AutoVPRSExportHelper(
            IPluginClientToolSet pluginToolSet,
            IArchiveEventsReader reader, 
            List<CarRecord> carRecords,
            SelectedItemsStrict<Guid> channelIds,
            DateTime? startTimeUtc,
            DateTime? finishTimeUtc,
            List<RawQueryOptions> options,
            Action<AutoVPRSExportResult> resultCallback,
            Action exportFinished,
            CancellationToken cancellationToken)
        {
            _configReader = pluginToolSet.ConfigReader;

            _reader = reader;
            _carRecords = carRecords;
            _channelId = channelIds;
            _startTimeUtc = startTimeUtc;
            _finishTimeUtc = finishTimeUtc;
            _resultCallback = resultCallback;
            _options = options;
            _exportFinished = exportFinished;
            _cancellationToken = cancellationToken;
        }

        public AutoVPRSExportHelper(
            IPluginAnalystToolSet pluginToolSet,
            IArchiveEventsReader reader,
            List<CarRecord> carRecords,
            SelectedItemsStrict<Guid> channelIds,
            DateTime? startTimeUtc,
            DateTime? finishTimeUtc,
            List<RawQueryOptions> options,
            Action<AutoVPRSExportResult> resultCallback,
            Action exportFinished,
            CancellationToken cancellationToken)
        {
            _configReader = pluginToolSet.ConfigReader;

            _reader = reader;
            _carRecords = carRecords;
            _channelId = channelIds;
            _startTimeUtc = startTimeUtc;
            _finishTimeUtc = finishTimeUtc;
            _resultCallback = resultCallback;
            _options = options;
            _exportFinished = exportFinished;
            _cancellationToken = cancellationToken;
        }

        public async Task ExportAsync()
        {
            try
            {
                // Collects results across every query option before any of them reaches the
                // callback.
                var results = new List<AutoVPRSExportResult>();
                foreach (RawQueryOptions qOpt in _options)
                {
                    int offset = 0;
                    // This is the cursor: each batch is requested from timeOffset with offset, and
                    // both are advanced while the batch is read.
                    DateTime? timeOffset = _startTimeUtc;
                    {
                        // One-event probe at the range start. The first loop batch also starts at
                        // offset 0 from _startTimeUtc and drops its first item as overlap, so this
                        // probe supplies that item.
                        List<AutoVPRSExportResult> firstElemInfo =
                            await GetPlatesAsync(_reader, _channelId, _startTimeUtc, _finishTimeUtc, 0, 1, qOpt);
                        if (firstElemInfo != null && firstElemInfo.Count > 0)
                        {

                            if (!_cancellationToken.IsCancellationRequested)
                            {
                                AutoVPRSExportResult res = firstElemInfo[0];
                                results.Add(res);
                            }
                        }
                    }
                    // Cancellation between batches ends only this option's scan; later options
                    // still run their probe, and the collected results are still delivered.
                    // Cancellation while a batch is being read returns at once, so nothing is
                    // delivered.
                    while (!_cancellationToken.IsCancellationRequested)
                    {
                        // The first item of every batch is treated as the overlap with the
                        // previous batch, or with the probe, and is not added.
                        bool firstElem = true;
                        // получаем список объектов
                        List<AutoVPRSExportResult> items = await GetPlatesAsync(_reader, _channelId, timeOffset, _finishTimeUtc, offset, Part, qOpt);

                        if (items != null && items.Count > 0)
                        {
                            if (!_cancellationToken.IsCancellationRequested)
                            {
                                // tOffsetLast tracks the latest time seen in this batch, starting
                                // from its first item.
                                DateTime? tOffsetLast = new DateTime?(items[0].TimeUtc);
                                foreach (AutoVPRSExportResult obj in items)
                                {
                                    if (!_cancellationToken.IsCancellationRequested)
                                    {
                                        // offset carries over from the previous batch, counts
                                        // items at the current latest time and resets to 0 when
                                        // the time changes. For example, starting at 0, times T1,
                                        // T2, T2 give offsets 1, 0, 1, so the next query starts at
                                        // T2 with offset 1.
                                        if (obj.TimeUtc == tOffsetLast)
                                            ++offset;
                                        else
                                            offset = 0;
                                        if (obj.TimeUtc > tOffsetLast)
                                            tOffsetLast = new DateTime?(obj.TimeUtc);
                                        timeOffset = tOffsetLast;
                                        if (!firstElem)
                                        {
                                            results.Add(obj);
                                        }
                                        else
                                        {
                                            firstElem = false;
                                        }
                                    }
                                    else
                                        return;
                                }
                            }
                            else
                                break;
                        }
                        else
                            break;
                    }
                }

                // Sorted across all options together with the result type's default comparer.
                results.Sort();
                foreach (AutoVPRSExportResult plate in results)
                    _resultCallback.Invoke(plate);
            }
            catch (Exception error)
            {
                // Any failure is logged and swallowed. A failure before the callback loop delivers
                // nothing.
                PlateRecognitionCommon.Logger.LogException(error, "fdkfkfdkfgkdvdf");
            }
            finally
            {
                // Runs after success, cancellation or a logged failure.
                _exportFinished?.Invoke();
            }
        }

        /// <summary>
        /// Runs one archive search for the selected channels and converts its plate events.
        /// startOffset and minCount go straight into the search parameters as the position and
        /// count that ExportAsync pages by.
        /// </summary>
        private async Task<List<AutoVPRSExportResult>> GetPlatesAsync(
            IArchiveEventsReader reader, 
            SelectedItemsStrict<Guid> channelId, 
            DateTime? startTimeUtc, 
            DateTime? finishTimeUtc, 
            int startOffset, 
            int minCount,
            RawQueryOptions options)
        {
            var result = new List<AutoVPRSExportResult>();
            var searchParams = 
                new SpecialEventsSearchParams(
                channelId,
                PlateRecognitionEventGuid,
                SelectedItems<EventCategories>.CreateAll(),
                startTimeUtc,
                finishTimeUtc,
                true,
                startOffset,
                minCount,
                (string)null,
                options,
                true,
                (SelectedItemsStrict<Guid>)null);
            // The synchronous archive search runs on a thread-pool thread, so the awaiting caller
            // is not blocked.
            FindSpecialEventsResult data = await Task.Run(() => reader.FindSpecialEvents(searchParams));

            if (data.Events != null && data.Events.Length > 0)
            {
                foreach (IArchiveEvent ev in data.Events)
                {
                    // Events whose raw payload is not a PlateRecognizedEvent are skipped.
                    if (!(ev.RawEvent is PlateRecognizedEvent plateEv))
                        continue;

                    string channelName = "";
                    // The channel list is fetched again for every event. The last channel with a
                    // matching Id supplies the name; otherwise the name stays empty.
                    var channelInfos = reader.GetChannels(null);
                    foreach (RawChannelInfo info in channelInfos)
                    {
                        if (info.Id == ev.ChannelId)
                        {
                            channelName = info.Name;
                        }
                    }
                    string directionDescr = GetDirectionDescr(ev.ChannelId, plateEv.Direction);
                    var newElem = new AutoVPRSExportResult
                    {
                        TimeUtc = ev.RawEvent.EventTime,
                        PlateText = plateEv.PlateText,
                        PlateTextFormat = plateEv.PlateTextFormat,
                        Reliability = plateEv.Reliability,
                        Speed = plateEv.Speed,
                        Channels = channelName,
                        Direction = directionDescr,
                        ChannelId = ev.ChannelId,
                        PlateEvent = plateEv
                    };

                    // Takes the first car record whose plate is Like the recognized text, ignoring
                    // whitespace and case. Without a match, the owner and car fields stay unset.
                    CarRecord carInfo = _carRecords.FirstOrDefault(carRecord => carRecord.Like(plateEv.PlateText));
                    if (carInfo != null)
                    {
                        newElem.FirstName = carInfo.CarOwnerFirstName;
                        newElem.LastName = carInfo.CarOwnerSecondName;
                        newElem.Patronymic = carInfo.CarOwnerThirdName;
                        newElem.CarBrand = carInfo.CarModel;
                        newElem.CarColor = carInfo.CarColor;
                        newElem.AdditionalInfo = carInfo.AdditionalInfo;
                        string groups = string.Empty;
                        int cnt = 0;
                        // Group names are joined with ", ", so groups A and B give "A, B", and no
                        // groups give an empty string.
                        foreach (CarGroup group in carInfo.Groups)
                        {
                            if (cnt++ != 0)
                                groups += ", ";
                            groups += group.Name;
                        }

                        newElem.Groups = groups;
                    }
                    result.Add(newElem);
                }
            }

            return result;
        }

        /// <summary>
        /// The description is always computed but returned only when the channel's settings enable
        /// PluginUseDirection; otherwise the direction is empty.
        /// </summary>
        private string GetDirectionDescr(Guid channelId, int direction)
        {
            ChannelSettings currSettings = CurrentSettings(channelId);
            string directionsStr =
                EnumDescriptionUtils.GetEnumDescriptionFromIntValue(typeof(Directions), direction,
                    LocalizationManager.LocManager).ToString();
            bool isAccessControlInstalled = currSettings != null && currSettings.PluginUseDirection;
            return isAccessControlInstalled ? directionsStr : "";
        }

        /// <summary>
        /// Asks the config reader for each recognition engine id in turn and keeps the first
        /// channel-specific settings found. If none has any, a default ChannelSettings is returned.
        /// </summary>
        private ChannelSettings CurrentSettings(Guid channelId)
        {
            var fullSettings = new PluginSettings()
            {
                channelSpecificSettings = null,
                generalSettings = null
            };

            foreach (Guid recognitionEngine in PlateRecognitionCommon.RecognitionEnginesIds)
            {
                fullSettings = _configReader.GetFullPluginSettingsForChannel(recognitionEngine, channelId);
                if (fullSettings.channelSpecificSettings != null)
                    break;
            }

            if (fullSettings.channelSpecificSettings == null)
                return new ChannelSettings();

            // Settings of another type cast to null, which GetDirectionDescr treats as direction
            // turned off.
            return fullSettings.channelSpecificSettings as ChannelSettings;
        }
    }
}
