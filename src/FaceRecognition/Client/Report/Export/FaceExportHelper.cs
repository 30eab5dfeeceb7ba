/*
 * Reads face recognition events from the event archive page by page and turns each one into a flat
 * export row. Rows go to a callback one at a time, and a finish callback runs at the end.
 * FaceExportHelper.ExportAsync drives the paging. GetFacesAsync runs one archive query and maps
 * its events, joining each detected face with the face database records by face id. The loop moves
 * a time cursor and a row offset forward so that pages join without gaps or repeats.
 * FaceExportResult holds the formatted text of one row, and the finish callback runs however the
 * loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Report.Export
{
    internal class FaceExportHelper
    {
        private readonly IArchiveEventsReader _reader;
        /// <summary>
        /// Event type id given to every archive query, so only events of that type are returned.
        /// </summary>
        public static readonly Guid FaceRecognitionEventGuid = new Guid("427f1cc3-2c2f-4f50-8865-56ae99c3610d");
        /// <summary>
        /// Face database records keyed by face id; an event whose face id is missing here counts as
        /// an unknown face.
        /// </summary>
        private readonly Dictionary<Guid, FaceRecord> _faceRecords;
        private readonly SelectedItemsStrict<Guid> _channelId;
        private readonly DateTime? _startTime;
        private readonly DateTime? _finishTime;
        private readonly RawQueryOptions _queryOptions;
        /// <summary>
        /// When set, events for unknown faces produce no row.
        /// </summary>
        private readonly bool _isOnlyIndentified;
        private readonly Action<FaceExportResult> _resultCallback;
        private readonly Action _exportFinished;
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Page size of each query in the paging loop.
        /// </summary>
        private const int Part = 500;

        public FaceExportHelper(IArchiveEventsReader reader, Dictionary<Guid, FaceRecord> faceRecords,
                                SelectedItemsStrict<Guid> channelIds, DateTime? startTime, DateTime? finishTime,
                                FaceReportSearchOptions options, Action<FaceExportResult> resultCallback, Action exportFinished, CancellationToken cancellationToken)
        {
            _reader = reader;
            _faceRecords = faceRecords;
            _channelId = channelIds;
            _startTime = startTime;
            _finishTime = finishTime;
            _resultCallback = resultCallback;
            _queryOptions = options.RawQueryOptions;
            _isOnlyIndentified = options.FilterParameters.IsOnlyIdentified;
            _exportFinished = exportFinished;
            _cancellationToken = cancellationToken;
        }

        public async Task ExportAsync()
        {
            // offset is the number of rows to skip among those at timeOffset, the time cursor that
            // starts at the report start time.
            int offset = 0;
            var timeOffset = _startTime;
            DateTime? lastTime = null;
            bool skipFirst = false;
            try
            {
                {
                    // A one-event query from the start time delivers the first row here, because
                    // the paging loop below drops the first row of a page that repeats a row already sent.
                    var res = await GetFacesAsync(_reader, _channelId, _startTime, _finishTime, 0, 1, _queryOptions);
                    if (res != null && res.Item2.Count > 0 && !_cancellationToken.IsCancellationRequested)
                    {
                        _resultCallback(res.Item2[0]);
                        skipFirst = true;
                    }
                }

                while (!_cancellationToken.IsCancellationRequested)
                {
                    // firstElem tells whether this page's first row repeats a row already sent;
                    // skipFirst is then set for the next page, because every later page starts at
                    // the last row sent.
                    bool firstElem = skipFirst;
                    skipFirst = true;
                    var res = await GetFacesAsync(_reader, _channelId, timeOffset, _finishTime, offset, Part, _queryOptions);
                    // Raw events came back but none of them became a row because all faces were
                    // unknown. The time cursor did not move, so the offset jumps past this whole
                    // page at the same start time.
                    if (res.Item1 > 0 && res.Item2.Count == 0 && _isOnlyIndentified)
                    {
                        offset += Part;
                        skipFirst = false;
                        continue;
                    }
                    // An empty page ends the export. Without the identified-only filter, a page
                    // whose events all fail to map also ends it.
                    if (res.Item2.Count <= 0 || _cancellationToken.IsCancellationRequested)
                        break;
                    foreach (var t in res.Item2)
                    {
                        if (_cancellationToken.IsCancellationRequested)
                            break;
                        //если попался тже элемент что и в прошлый раз увеличиваем отступ
                        if (t.TimeUtc == lastTime)
                            offset++;
                        else
                            offset = 0;
                        // offset counts the rows after the first one that share lastTime. For
                        // example, a page ending in three rows at time T leaves offset at 2. The
                        // next query from T then skips two rows, so its first row is the third T
                        // row, which is the repeat that gets dropped.
                        lastTime = t.TimeUtc;
                        timeOffset = lastTime;
                        // Each page starts at the last time of the page before, so its first row
                        // repeats the previous page's last row and is skipped; the first page
                        // repeats the single row sent above, if one was sent. After a skipped page
                        // of unknown faces the first row is new and is kept.
                        if (!firstElem)
                            _resultCallback(t);
                        else
                            firstElem = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers of ExportAsync never see them.
                LogManager.LogException(ex, "FaceExportHelper->ExportAsync");
            }
            finally
            {
                // Runs after cancellation or an error as well, so the finish callback receives
                // whatever rows were already sent. Because it is awaited, ExportAsync completes
                // only after the callback returns.
                await RunLongRunningTaskAsync(() => { if (_exportFinished != null) _exportFinished(); }, _cancellationToken, "Error while finishing faces export ");
            }
        }

        /// <summary>
        /// Runs the action on a new long-running task and logs any exception it throws, except a
        /// TaskCanceledException, which is dropped without logging.
        /// </summary>
        private static Task RunLongRunningTaskAsync(Action workAction, CancellationToken cancellationToken, string exceptionMessage = "Exception during task execution")
        {
            var task = new Task(() =>
            {
                try
                {
                    workAction();
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    LogManager.LogMgr.LogException(ex, exceptionMessage);
                }
            }, TaskCreationOptions.LongRunning);
            task.Start();
            return task;
        }

        /// <summary>
        /// Returns the page's raw event count together with its mapped rows. The count lets the
        /// caller tell a page of only unknown faces from the end of the results. When the reader
        /// returns no events, the count is 0 and the list is empty.
        /// </summary>
        private async Task<Tuple<int, List<FaceExportResult>>> GetFacesAsync(IArchiveEventsReader reader, SelectedItemsStrict<Guid> channelId,
                                                                        DateTime? startTime, DateTime? finishTime, int startOffset, int limit, RawQueryOptions options)
        {
            var resultList = new List<FaceExportResult>();
            // Queries all event categories on the given channels and time range, with startOffset
            // and limit as the paging window.
            var searchParams = new SpecialEventsSearchParams(channelId, FaceRecognitionEventGuid, SelectedItems<EventCategories>.CreateAll(),
                startTime, finishTime, true, startOffset, limit, null, options, true, null);

            var ev = await reader.FindSpecialEventsAsync(searchParams);
            if (ev.Events == null)
                return new Tuple<int, List<FaceExportResult>>(0, resultList);
            if (ev.Events.Length == 0)
                return new Tuple<int, List<FaceExportResult>>(0, resultList);

            foreach (IArchiveEvent e in ev.Events)
            {
                // Events of any other raw type are skipped but still counted in the returned event
                // count.
                var fde = e.RawEvent as FaceDetectedNotifyEvent;
                if (fde == null)
                    continue;
                FaceRecord item;
                // item stays null when the face id is not among the records.
                _faceRecords.TryGetValue(fde.FaceId, out item);
                if (item == null && _isOnlyIndentified)
                    continue;
                string ch = string.Empty;
                // Scans every channel for each event. The last channel with a matching id wins,
                // and the name stays empty if none matches.
                foreach (var i in reader.GetChannels(null))
                {
                    if (i.Id == e.ChannelId)
                        ch = i.Name;
                }
                // Covered faces get Unknown gender and no age, and an age of zero or less is left
                // empty. Similarity and emotion confidence outside 0..1 are left empty; otherwise
                // they are shown as percent. Similarity is floored, so 0.876 gives 87, while
                // confidence is rounded, so 0.876 gives 88.
                var result = new FaceExportResult
                {
                    TimeUtc = fde.EventTime,
                    AdditionalInfo = fde.AdditionalInfo,
                    Channels = ch,
                    Gender = ((FaceGender)(fde.IsFaceCovered ? (int)FaceGender.Unknown : fde.Gender)).GetLocalizedDescription(),
                    Age = fde.IsFaceCovered ? string.Empty
                        : fde.Age > 0 ? fde.Age.ToString() : string.Empty,
                    Similarity = fde.Similarity < 0.0 || fde.Similarity > 1.0
                        ? String.Empty : String.Format("{0}", (int)Math.Floor(fde.Similarity * 100.0)),
                    Emotion = ((FaceEmotion) fde.Emotion).GetLocalizedDescription(),
                    EmotionConfidence = fde.EmotionConfidence < 0.0 || fde.EmotionConfidence > 1.0
                        ? String.Empty : String.Format("{0}", (int)Math.Round(fde.EmotionConfidence * 100.0))
                };
               
                // For a known face, the names and groups come from the record, and the record's
                // additional info replaces the event's. Groups are joined as "A, B".
                if (item != null)
                {
                    result.FirstName = item.FirstName;
                    result.LastName = item.LastName;
                    result.Patronymic = item.Patronymic;
                    string groups = string.Empty;
                    foreach (var g in item.Groups)
                    {
                        if (!string.IsNullOrEmpty(groups))
                            groups += ", ";
                        groups += g.Name;
                    }
                    result.Groups = groups;
                    result.AdditionalInfo = item.AdditionalInfo;
                }
                resultList.Add(result);
            }
            return new Tuple<int, List<FaceExportResult>>(ev.Events.Length, resultList);
        }
    }

    /// <summary>
    /// One export row; every value except the time is already display text. It carries both the
    /// .NET Serializable and the GardalorSerializable attributes.
    /// </summary>
    [GardalorSerializable]
    [Serializable]
    internal class FaceExportResult
    {
        #region Private Fields

        private DateTime _timeUtc;
        private string _lastName;
        private string _firstName;
        private string _patronymic;
        private string _groups;
        private string _channels;
        private string _additionalInfo;
        private string _similarity;
        private string _gender;
        private string _age;
        private string _emotion;
        private string _emotionConfidence;

        #endregion

        #region Public Properties

        public DateTime TimeUtc
        {
            get { return _timeUtc; }
            set { _timeUtc = value; }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        public string Patronymic
        {
            get { return _patronymic; }
            set { _patronymic = value; }
        }

        public string AdditionalInfo
        {
            get { return _additionalInfo; }
            set { _additionalInfo = value; }
        }

        public string Groups
        {
            get { return _groups; }
            set { _groups = value; }
        }

        public string Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }
        public string Gender
        {
            get { return _gender; }
            set { _gender = value; }
        }

        public string Age
        {
            get { return _age; }
            set { _age = value; }
        }

        public string Emotion
        {
            get { return _emotion; }
            set { _emotion = value; }
        }

        public string EmotionConfidence
        {
            get { return _emotionConfidence; }
            set { _emotionConfidence = value; }
        }

        public string Similarity
        {
            get { return _similarity; }
            set { _similarity = value; }
        }

        #endregion
    }
}
