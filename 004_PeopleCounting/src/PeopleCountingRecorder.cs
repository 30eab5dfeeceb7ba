/*
 * Turns the archive's people-counting events into per-period entry and exit totals and appends
 * them to a rotating text file. The constructor sets up the writer, the output folder and the
 * file-name rotation only when the first alert enables saving. Update is called repeatedly: once a
 * counting period has passed, it fixes the period end to the minute and waits one more minute.
 * ReadDataFromDb then takes the difference of the cumulative counters between period start and
 * end, and SaveData appends it. The end reading becomes the next period's baseline, and the file
 * name changes once the unload period has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI.Tracker;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Предоставляет возможность сохранения результатов подсчета посетителей в файл
/// </summary>
internal class PeopleCountingRecorder
{
    #region Fields

    private readonly PcDataWriter _writer;
    private bool _isRecording;
    private readonly Guid _channelId;
    /// <summary>
    /// Current output file; null until the first completed period needs it, then kept until the
    /// unload period rotates it.
    /// </summary>
    private string _fileName = null;
    /// <summary>
    /// Length of one counting period, checked against _periodStart in local time.
    /// </summary>
    private readonly PeopleCountingReportPeriodDuration _timePeriod;
    /// <summary>
    /// How long one output file is used before GetNextFileName is asked for a new name; also passed
    /// to the rotation object.
    /// </summary>
    private readonly PeopleCountingReportPeriodDuration _unloadPeriod;
    private DateTime _createStamp;
    /// <summary>
    /// Start of the period being counted: at first the construction time, afterwards the previous
    /// minute-aligned period end.
    /// </summary>
    private DateTime _periodStart;
    private readonly PcFileRotation _fileNameGenerator;
    /// <summary>
    /// True once a due period's end has been fixed in _periodEnd and Update is waiting for the
    /// extra minute.
    /// </summary>
    private bool _tracking;
    private DateTime _periodEnd;
    /// <summary>
    /// Cumulative In/Out counters of the last end reading, used as the baseline for the next
    /// difference; a Time of DateTime.MinValue means no baseline yet.
    /// </summary>
    private PcData _lastReadResult;

    /// <summary>
    /// Wait after the period end before reading, checked by IsIntervalElapsed.
    /// </summary>
    private static readonly TimeSpan MinInterval = new TimeSpan(0, 0, 1, 0);
    public static readonly Guid PeopleCountingEventTypeId = typeof(PeopleCountingEvent).GUID;
    /// <summary>
    /// Widens each archive search by one second past the period edge.
    /// </summary>
    public static readonly TimeSpan SearchMargin = TimeSpan.FromSeconds(1d);

    #endregion

    #region ctor

    public PeopleCountingRecorder(ChannelSettings channelSettings, Guid channelId)
    {
        //Предпологается что активирован только один из алертов
        var alert = channelSettings == null || channelSettings.Alerts.Count == 0 ? null : channelSettings.Alerts[0];
        // No settings or no alerts leaves recording off and every other field at its default.
        if (alert == null)
        {
            _isRecording = false;
        }
        else
        {
            _isRecording = alert.IsSavePCData;
            if(!_isRecording)  return; // если записи результатов в файл не стоит, не создаем писателя
            string path = alert.PathToSavedPCData;
            _timePeriod = alert.SavePCDataDuration;
            _unloadPeriod = alert.SavePCDataUnloadFrequency;
            _createStamp = DateTime.UtcNow;
            _periodStart = _createStamp;
            _channelId = channelId;
            var pcVariant = alert.PCVariant;
            _writer = new PcDataWriter(channelId, pcVariant);
            _tracking = false;
            _periodEnd = DateTime.UtcNow;
            // MinValue marks that no baseline has been read, so the first ReadDataFromDb fetches
            // one.
            _lastReadResult.Time = DateTime.MinValue;
            try
            {
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                // If the folder cannot be created, recording is turned off and no file-name
                // rotation is built.
                _isRecording = false;
                ErrorLogger.LogException(ex, String.Format("Ошибка при попытке создать каталог {0} для сохранения результатов подсчета", path));
                return;
            }
            _fileNameGenerator = new PcFileRotation(_unloadPeriod, _writer.GetCameraId(), path);
        }
    }
    #endregion

    #region Properies
    /// <summary>
    /// Ведется запись
    /// </summary>
    public bool IsRecording { get { return _isRecording; } set { _isRecording = value; } }
    #endregion

    #region Methods
    /// <summary>
    /// Проверяет, истек ли очередной период, и записывает его результаты в файл
    /// </summary>
    public void Update()
    {
        DateTime now = DateTime.UtcNow;
        // Local times are compared, so boundaries follow the local clock; nothing happens until
        // _timePeriod has passed since _periodStart.
        if (!PcFileRotation.IsTimeExceeded(now.ToLocalTime(), _periodStart.ToLocalTime(), _timePeriod)) return;
        if (!_tracking)
        {
            _tracking = true;
            now = now.ToLocalTime();
            // The end is the current local minute with the seconds dropped: a period detected at
            // 10:15:40 local ends at 10:15:00.
            _periodEnd = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Local).ToUniversalTime();
        }
        // Reads only once a full minute has passed since the fixed end (10:16:00 in the example),
        // so the archive holds events past the boundary.
        if (!IsIntervalElapsed(_periodEnd, now.ToUniversalTime())) return;
        if (string.IsNullOrEmpty(_fileName)) _fileName = _fileNameGenerator.GetFileName(_createStamp);
        List<PcData> data = ReadDataFromDb(_channelId, _periodStart, _periodEnd, _timePeriod);
        // An empty result writes nothing, but the period still advances below and is not retried.
        if (data != null && data.Count > 0) SaveData(data, _fileName);
        _periodStart = _periodEnd;
        _tracking = false;
        // Rotation is tested against the period end, so the new file starts exactly where the last
        // written period ended.
        if (!PcFileRotation.IsTimeExceeded(_periodEnd.ToLocalTime(), _createStamp.ToLocalTime(), _unloadPeriod)) return;
        _createStamp = _periodEnd;
        _fileName = _fileNameGenerator.GetNextFileName(_createStamp);
    }

    /// <summary>
    /// True when at least one minute lies between start and end; a negative gap gives false.
    /// </summary>
    private static bool IsIntervalElapsed(DateTime start, DateTime end)
    {
        return end - start >= MinInterval;
    }

    /// <summary>
    /// Чтение из архива числа вошедших и вышедших за интервал
    /// </summary>
    /// <param name="channelID">Идентификатор канала</param>
    /// <param name="startTime">Начало интервала</param>
    /// <param name="finishTime">Конец интервала</param>
    /// <param name="timePeriod">Период интервала</param>
    /// <returns>Результат за интервал или пустой список, если значения прочитать не удалось</returns>
    private List<PcData> ReadDataFromDb(Guid channelID, DateTime startTime, DateTime finishTime, PeopleCountingReportPeriodDuration timePeriod)
    {
        List<PcData> result = new List<PcData>();
        var channelIDs = new List<Guid>() { channelID };
        DateTime fromQ = startTime;
        DateTime toQ = finishTime;
        using (var reader = AppHost.OpenEventsReader())
        {
            // A baseline is fetched only when none exists; afterwards the previous end reading
            // serves, so consecutive periods chain without gaps.
            if (_lastReadResult.Time == DateTime.MinValue)
            {

                DateTime fromL = fromQ - SearchMargin;
                DateTime toL = toQ;
                // One event, searched in reverse order, from one second before the start up to the
                // end.
                var paramsL = new SpecialEventsSearchParams(
                        channelIDs.ToSelectedItemsStrict(),
                        PeopleCountingEventTypeId,
                        SelectedItems<EventCategories>.CreateAll(),
                        fromL,
                        toL,
                        isReverse: true,
                        fromId: 0,
                        limit: 1
                        );
                var resL = reader.FindSpecialEvents(paramsL);
                if (resL != null && resL.Events != null && resL.Events.Count() > 0)
                {
                    IArchiveEvent aE = resL.Events[0];
                    PeopleCountingEvent pc = (PeopleCountingEvent)aE.RawEvent;
                    _lastReadResult.In = pc.InCount;
                    _lastReadResult.Out = pc.OutCount;
                    _lastReadResult.Time = fromQ;
                }
                else
                {
                    ErrorLogger.Log("PcCount: не удалось прочитать значения для начала интервала; fromQ:" + fromQ + "," + fromQ.ToBinary() + "; toQ:" + toQ + "," + toQ.ToBinary());
                    // Without a baseline no difference can be formed, so an empty list is returned
                    // and the baseline stays unset for the next call.
                    return result;
                }
            }
            {
                DateTime fromL = fromQ;
                DateTime toL = toQ + SearchMargin;
                // End reading: one event searched forward from the end to one second after it.
                var paramsL = new SpecialEventsSearchParams(
                        channelIDs.ToSelectedItemsStrict(),
                        PeopleCountingEventTypeId,
                        SelectedItems<EventCategories>.CreateAll(),
                        fromL,
                        toL,
                        isReverse: false,
                        fromId: 0,
                        limit: 1
                        );
                var resL = reader.FindSpecialEvents(paramsL);
                PcData readResult = new PcData();
                readResult.Time = DateTime.MinValue;
                if (resL != null && resL.Events != null && resL.Events.Count() > 0)
                {
                    IArchiveEvent aE = resL.Events[0];
                    PeopleCountingEvent pc = (PeopleCountingEvent)aE.RawEvent;
                    readResult.In = pc.InCount;
                    readResult.Out = pc.OutCount;
                    readResult.Time = toQ;
                    ErrorLogger.LogMessage("request done. from:" + fromQ + " to:" + toQ);
                }
                else
                {
                    readResult.Time = DateTime.MinValue;
                    ErrorLogger.Log("PcCount: не удалось прочитать значения для конца интервала; fromQ:" + fromQ + "," + fromQ.ToBinary() + "; toQ:" + toQ + "," + toQ.ToBinary());
                    // On failure the old baseline is kept, so the next successful period's
                    // difference covers both periods.
                    return result;
                }
                // The counters are cumulative, so the difference is the period's traffic: baseline
                // 120/100 and end 150/125 give In 30, Out 25 and Inside 5, stamped with the period
                // start.
                Int64 nIn = readResult.In - _lastReadResult.In;
                Int64 nOut = readResult.Out - _lastReadResult.Out;
                result.Add(new PcData() { In = nIn, Out = nOut, Inside = nIn - nOut, Time = fromQ });
                ErrorLogger.LogMessage("result; in:" + nIn + " out:" + nOut);
                // The end reading, stamped with the period end, becomes the next baseline.
                if (readResult.Time != DateTime.MinValue) _lastReadResult = readResult;
            }

        }
        return result;
    }
    /// <summary>
    /// Сохранение в файл
    /// </summary>
    /// <param name="data">Результаты подсчета</param>
    /// <param name="fileName">Имя файла для записи</param>
    public void SaveData(List<PcData> data, string fileName)
    {
        StringBuilder mainSb = new StringBuilder();
        // The header is written only when the file does not exist yet, so periods appended later
        // share one header.
        if (!System.IO.File.Exists(fileName))
            _writer.AppendHeader(mainSb);
        _writer.AppendData(mainSb, data);
        try
        {
            // Opens the file in append mode with UTF-8; an IOException is ignored, so that batch
            // is dropped without a log entry.
            using (var fileWriter = new System.IO.StreamWriter(fileName, true, Encoding.UTF8))// append
            {
                fileWriter.Write(mainSb.ToString());
                fileWriter.Close();
            }
        }
        catch (System.IO.IOException)
        {
        }
    }
    #endregion

}
