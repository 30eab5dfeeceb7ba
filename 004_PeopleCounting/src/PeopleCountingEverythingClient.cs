/*
 * Turns people-counting events from the archive into per-interval In, Out and Inside rows appended
 * to CSV files, and supplies helpers for the report chart. PcDataArchiver is set up from the first
 * alert of a channel's settings and is driven by repeated Tick calls. Once a save period has
 * passed, Tick fixes an interval end on a whole minute and waits at least one more minute. It then
 * lets ReadDataFromDb subtract cumulative counters at the interval's start and end, writes the row
 * through WriteDataToFile, and switches files after the unload period. _lastData carries the end
 * counters forward as the next start. PcVariantHelper reduces per-channel counting variants to one
 * value, which PcChartBinder uses to clear the In or Out series after binding a PcChartData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI.Tracker;
using Gardalor.RealTimeFrameProviding;
using Alrelin.ZalraRo.GUI.Report;

/// <summary>
/// When the constructor leaves saving disabled, the readers, writer and rotator stay unset, and
/// Tick and WriteDataToFile use them without checking SaveEnabled.
/// </summary>
internal class PcDataArchiver
{
    private bool _saveEnabled;

    private readonly Gardalor.Analysis.TrackerNS.PeopleCountingReportPeriodDuration _timePeriod;

    private readonly Gardalor.Analysis.TrackerNS.PeopleCountingReportPeriodDuration _unloadPeriod;

    private DateTime _fileStartTime;

    private DateTime _lastSaveTime;

    private readonly Gardalor.GUI.Tracker.PcDataWriter _dataWriter;

    private readonly IPluginsConfigReader _configReader;

    private readonly IArchiveEventsReader _archiveEventsReader;

    private readonly Guid _channelId;

    private string _currentFilePath;

    private readonly static TimeSpan _minimumInterval;

    public readonly static Guid PeopleCountingEventTypeId;

    public readonly static TimeSpan ReadMargin;

    private readonly PcFileRotator _fileRotator;

    /// <summary>
    /// True from the Tick that fixes _intervalEndTime until the Tick that reads and writes that
    /// interval, so the end time is not moved while waiting.
    /// </summary>
    private bool _intervalPending;

    private DateTime _intervalEndTime;

    /// <summary>
    /// A Time of DateTime.MinValue means there is no baseline yet, which makes ReadDataFromDb query
    /// the start counters before the end counters.
    /// </summary>
    private PcData _lastData;

    public bool SaveEnabled
    {
        get
        {
            return this._saveEnabled;
        }
        set
        {
            this._saveEnabled = value;
        }
    }

    public PcDataArchiver(IPluginsConfigReader configReader, IArchiveEventsReader archiveEventsReader, ChannelSettings channelSettings, Guid channelId)
    {
        // Null settings or an empty Alerts list disable saving; only Alerts[0] is ever consulted.
        if (channelSettings == null || channelSettings.Alerts.Count == 0)
        {
            this._saveEnabled = false;
        }
        else
        {
            this._saveEnabled = channelSettings.Alerts[0].IsSavePCData;
            if (!this._saveEnabled)
            {
                // Returning here leaves every other instance field at its default value.
                return;
            }
            string pathToSavedPCData = channelSettings.Alerts[0].PathToSavedPCData;
            this._timePeriod = channelSettings.Alerts[0].SavePCDataDuration;
            this._unloadPeriod = channelSettings.Alerts[0].SavePCDataUnloadFrequency;
            // The file start and the last save both begin at construction time, so the first
            // interval is measured from here.
            this._fileStartTime = DateTime.UtcNow;
            this._lastSaveTime = this._fileStartTime;
            this._configReader = configReader;
            this._archiveEventsReader = archiveEventsReader;
            this._channelId = channelId;
            PeopleCountingVariant pCVariant = channelSettings.Alerts[0].PCVariant;
            this._dataWriter = new PcDataWriter(channelId, pCVariant, this._configReader);
            this._intervalPending = false;
            this._intervalEndTime = DateTime.UtcNow;
            // Marks the baseline as missing, so the first read fetches counters at the interval
            // start.
            this._lastData.Time = DateTime.MinValue;
            try
            {
                if (!Directory.Exists(pathToSavedPCData))
                {
                    Directory.CreateDirectory(pathToSavedPCData);
                }
            }
            catch (Exception exception)
            {
                // A directory that cannot be created disables saving, and the return skips
                // creating the rotator.
                this._saveEnabled = false;
                _k2HZLNJbtAMUD1e26BS8Ee0gyoS._xIejkrE2Tq8EypwzMicK49OGFFc(exception, string.Format("Ошибка при попытке создать каталог {0} для сохранения результатов подсчета", pathToSavedPCData));
                return;
            }
            this._fileRotator = new PcFileRotator(this._unloadPeriod, this._dataWriter.GetCameraId(), pathToSavedPCData);
        }
    }

    /// <summary>
    /// True when end is at least _minimumInterval (one minute) after start; for a start of
    /// 10:05:00, an end of 10:05:59 gives false and 10:06:00 gives true.
    /// </summary>
    private static bool IsIntervalElapsed(DateTime start, DateTime end)
    {
        return end - start >= PcDataArchiver._minimumInterval;
    }

    public void Tick()
    {
        DateTime now = DateTime.UtcNow;
        // Both times go to local time before PcFileRotator.IsTimeExceeded checks the save period,
        // so nothing happens until that period has passed since _lastSaveTime.
        if (!PcFileRotator.IsTimeExceeded(now.ToLocalTime(), this._lastSaveTime.ToLocalTime(), this._timePeriod))
        {
            return;
        }
        if (!this._intervalPending)
        {
            this._intervalPending = true;
            now = now.ToLocalTime();
            // Drops the seconds of local now and converts back to UTC; at local 14:37:42 the
            // interval ends at 14:37:00, and the next check only passes from 14:38:00 on.
            this._intervalEndTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Local).ToUniversalTime();
        }
        // now may be local after the branch above, so it is converted back to UTC before being
        // compared with the UTC interval end.
        if (!PcDataArchiver.IsIntervalElapsed(this._intervalEndTime, now.ToUniversalTime()))
        {
            return;
        }
        if (string.IsNullOrEmpty(this._currentFilePath))
        {
            // The first file path comes lazily from the rotator, keyed by _fileStartTime.
            this._currentFilePath = this._fileRotator._1mFc0kxoUTtZ5KfPy2rCrrr22lN(this._fileStartTime);
        }
        // Covers the span from the previous save up to the fixed interval end.
        List<PcData> pcDatum = this.ReadDataFromDb(this._channelId, this._lastSaveTime, this._intervalEndTime, this._timePeriod);
        if (pcDatum != null && pcDatum.Count > 0)
        {
            this.WriteDataToFile(pcDatum, this._currentFilePath);
        }
        // The save time advances even when nothing was read or the write failed, so that span is
        // never requested again.
        this._lastSaveTime = this._intervalEndTime;
        this._intervalPending = false;
        // A new file starts when the unload period has passed between the file start and this
        // interval end; the new file is keyed to the interval end.
        if (!PcFileRotator.IsTimeExceeded(this._intervalEndTime.ToLocalTime(), this._fileStartTime.ToLocalTime(), this._unloadPeriod))
        {
            return;
        }
        this._fileStartTime = this._intervalEndTime;
        this._currentFilePath = this._fileRotator._hErMfgShbADG4EmA9R042HDUVeI(this._fileStartTime);
    }

    /// <summary>
    /// The header goes in only when the file does not exist yet, so repeated appends keep one
    /// header; the whole text is built first and written in one call.
    /// </summary>
    public void WriteDataToFile(List<PcData> pcData, string csvFilePath)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (!File.Exists(csvFilePath))
        {
            this._dataWriter.AppendHeader(stringBuilder);
        }
        this._dataWriter.AppendData(stringBuilder, pcData);
        try
        {
            // The file is opened in append mode with UTF-8. IO errors are logged, and the data
            // for that interval is lost with no retry.
            using (StreamWriter streamWriter = new StreamWriter(csvFilePath, true, Encoding.UTF8))
            {
                streamWriter.Write(stringBuilder.ToString());
                streamWriter.Close();
            }
        }
        catch (IOException exception)
        {
            _k2HZLNJbtAMUD1e26BS8Ee0gyoS._xIejkrE2Tq8EypwzMicK49OGFFc(exception, string.Format("PcCount: write to {0} failed", csvFilePath));
        }
    }

    /// <summary>
    /// The archive counters are cumulative, so the interval's counts are end minus start. Returns
    /// at most one row, or an empty list when either end of the interval cannot be read.
    /// </summary>
    private List<PcData> ReadDataFromDb(Guid channelID, DateTime startTime, DateTime finishTime, PeopleCountingReportPeriodDuration timePeriod)
    {
        List<PcData> pcDatum = new List<PcData>();
        List<Guid> guids = new List<Guid>(new Guid[] { channelID });
        DateTime dateTime = startTime;
        DateTime dateTime1 = finishTime;
        IArchiveEventsReader archiveEventsReader = this._archiveEventsReader;
        PcData endData = new PcData()
        {
            Time = DateTime.MinValue
        };
        // Only the first call, or a call after a failed start read, queries the start counters;
        // later calls reuse the previous end as the baseline.
        if (this._lastData.Time == DateTime.MinValue)
        {
            // The start window is widened by ReadMargin (one second) before the interval start;
            // the first returned event is taken as the starting counters.
            DateTime queryFrom = dateTime - PcDataArchiver.ReadMargin;
            DateTime dateTime2 = dateTime1;
            FindSpecialEventsResult specialEventsResult = archiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(SelectedItemsExtension.ToSelectedItemsStrict<Guid>(guids), PcDataArchiver.PeopleCountingEventTypeId, SelectedItems<EventCategories>.CreateAll(), new DateTime?(queryFrom), new DateTime?(dateTime2), true, 0, 1, null, null));
            if (specialEventsResult != null && specialEventsResult.Events != null && specialEventsResult.Events.Count<IArchiveEvent>() != 0)
            {
                IArchiveEvent events = specialEventsResult.Events[0];
                PeopleCountingEvent rawEvent = (PeopleCountingEvent)events.RawEvent;
                this._lastData.In = rawEvent.InCount;
                this._lastData.Out = rawEvent.OutCount;
                // The baseline is stamped with the interval start, not with the event's own time.
                this._lastData.Time = dateTime;
            }
            else
            {
                _k2HZLNJbtAMUD1e26BS8Ee0gyoS._BwgBxTLLnAGAvSmbVcOO7dFbK6bA(string.Concat(new object[] { "PcCount: не удалось прочитать значения для начала интервала; fromQ:", dateTime, ",", dateTime.ToBinary(), "; toQ:", dateTime1, ",", dateTime1.ToBinary() }));
                // _lastData stays marked as missing, so the next call tries the start query again.
                return pcDatum;
            }
        }
        DateTime endQueryFrom = dateTime;
        // The end window runs from the interval start to one ReadMargin past the interval end, and
        // its first returned event gives the end counters.
        DateTime dateTime3 = dateTime1 + PcDataArchiver.ReadMargin;
        FindSpecialEventsResult specialEventsResult1 = archiveEventsReader.FindSpecialEvents(new SpecialEventsSearchParams(SelectedItemsExtension.ToSelectedItemsStrict<Guid>(guids), PcDataArchiver.PeopleCountingEventTypeId, SelectedItems<EventCategories>.CreateAll(), new DateTime?(endQueryFrom), new DateTime?(dateTime3), false, 0, 1, null, null));
        if (specialEventsResult1 != null && specialEventsResult1.Events != null && specialEventsResult1.Events.Count<IArchiveEvent>() != 0)
        {
            IArchiveEvent endArchiveEvent = specialEventsResult1.Events[0];
            PeopleCountingEvent endEvent = (PeopleCountingEvent)endArchiveEvent.RawEvent;
            endData.In = endEvent.InCount;
            endData.Out = endEvent.OutCount;
            // endData is stamped with the interval end, which keeps it from matching the
            // missing-baseline marker when it becomes _lastData.
            endData.Time = dateTime1;
            _k2HZLNJbtAMUD1e26BS8Ee0gyoS._NQUBI8xFyUa1p6d49IY89eqNiAm(string.Concat(new object[] { "request done. from:", dateTime, " to:", dateTime1 }));
        }
        else
        {
            endData.Time = DateTime.MinValue;
            _k2HZLNJbtAMUD1e26BS8Ee0gyoS._BwgBxTLLnAGAvSmbVcOO7dFbK6bA(string.Concat(new object[] { "PcCount: не удалось прочитать значения для конца интервала; fromQ:", dateTime, ",", dateTime.ToBinary(), "; toQ:", dateTime1, ",", dateTime1.ToBinary() }));
            // The old baseline is kept while Tick still advances _lastSaveTime, so the next
            // successful read reports counts from that baseline across both intervals.
            return pcDatum;
        }
        // For a baseline of In 120, Out 95 and end counters of In 150, Out 101, the row holds In
        // 30, Out 6 and Inside 24, stamped with the interval start.
        long num = endData.In - this._lastData.In;
        long num1 = endData.Out - this._lastData.Out;
        pcDatum.Add(new PcData()
        {
            In = num,
            Out = num1,
            Inside = num - num1,
            Time = dateTime
        });
        _k2HZLNJbtAMUD1e26BS8Ee0gyoS._NQUBI8xFyUa1p6d49IY89eqNiAm(string.Concat(new object[] { "result; in:", num, " out:", num1 }));
        if (endData.Time != DateTime.MinValue)
        {
            // The end counters become the baseline for the next interval.
            this._lastData = endData;
        }
        return pcDatum;
    }

    static PcDataArchiver()
    {
        // _minimumInterval is one minute, and ReadMargin is one second; the event type id is the
        // GUID of the PeopleCountingEvent type.
        PcDataArchiver._minimumInterval = new TimeSpan(0, 0, 1, 0);
        PcDataArchiver.PeopleCountingEventTypeId = typeof(PeopleCountingEvent).GUID;
        PcDataArchiver.ReadMargin = TimeSpan.FromSeconds(1);
    }
}

/// <summary>
/// ToString returns Text, so controls that show items through ToString display the text while Value
/// carries the report type.
/// </summary>
public class PcReportTypeOption
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _text;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PcReportType _value;

    public string Text
    {
        get
        {
            return this._text;
        }
        set
        {
            this._text = value;
        }
    }

    public PcReportType Value
    {
        get
        {
            return this._value;
        }
        set
        {
            this._value = value;
        }
    }

    public override string ToString()
    {
        return this.Text;
    }

    public PcReportTypeOption()
    {
    }
}

/// <summary>
/// Holds the In, Out and Inside series in both string-keyed and DateTime-keyed forms plus a Times
/// list; all lists start empty.
/// </summary>
internal class PcChartData
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<DateTime> _times;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<string, int>> _inSeries;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<DateTime, int>> _inSeriesDT;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<string, int>> _outSeries;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<DateTime, int>> _outSeriesDT;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<string, int>> _insideSeries;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<DateTime, int>> _insideSeriesDT;

    public List<DateTime> Times
    {
        get
        {
            return this._times;
        }
        set
        {
            this._times = value;
        }
    }

    public List<KeyValuePair<string, int>> InSeries
    {
        get
        {
            return this._inSeries;
        }
        set
        {
            this._inSeries = value;
        }
    }

    public List<KeyValuePair<DateTime, int>> InSeriesDT
    {
        get
        {
            return this._inSeriesDT;
        }
        set
        {
            this._inSeriesDT = value;
        }
    }

    public List<KeyValuePair<string, int>> OutSeries
    {
        get
        {
            return this._outSeries;
        }
        set
        {
            this._outSeries = value;
        }
    }

    public List<KeyValuePair<DateTime, int>> OutSeriesDT
    {
        get
        {
            return this._outSeriesDT;
        }
        set
        {
            this._outSeriesDT = value;
        }
    }

    public List<KeyValuePair<string, int>> InsideSeries
    {
        get
        {
            return this._insideSeries;
        }
        set
        {
            this._insideSeries = value;
        }
    }

    public List<KeyValuePair<DateTime, int>> InsideSeriesDT
    {
        get
        {
            return this._insideSeriesDT;
        }
        set
        {
            this._insideSeriesDT = value;
        }
    }

    public PcChartData()
    {
        this.Times = new List<DateTime>();
        this.InSeries = new List<KeyValuePair<string, int>>();
        this.InSeriesDT = new List<KeyValuePair<DateTime, int>>();
        this.OutSeries = new List<KeyValuePair<string, int>>();
        this.OutSeriesDT = new List<KeyValuePair<DateTime, int>>();
        this.InsideSeries = new List<KeyValuePair<string, int>>();
        this.InsideSeriesDT = new List<KeyValuePair<DateTime, int>>();
    }
}

internal static class PcVariantHelper
{
    /// <summary>
    /// A null reader throws at once. Any exception inside the loop, including a null channelIds or
    /// a duplicate channel id in Add, is logged, and the channels gathered so far are returned.
    /// </summary>
    public static Dictionary<Guid, PeopleCountingVariant> GetPcVariants(IPluginsConfigReader pluginsConfigReader, List<Guid> channelIds)
    {
        if (pluginsConfigReader == null)
        {
            throw new ArgumentNullException("pluginsConfigReader");
        }
        Dictionary<Guid, PeopleCountingVariant> guids = new Dictionary<Guid, PeopleCountingVariant>();
        try
        {
            Guid pluginId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            foreach (Guid channelId in channelIds)
            {
                PluginSettings fullPluginSettingsForChannel = pluginsConfigReader.GetFullPluginSettingsForChannel(pluginId, channelId);
                // Channels without ChannelSettings, or whose settings have an empty Alerts list,
                // count as Old.
                PeopleCountingVariant pCVariant = (fullPluginSettingsForChannel.channelSpecificSettings as ChannelSettings)?.Alerts.FirstOrDefault()?.PCVariant ?? PeopleCountingVariant.Old;
                guids.Add(channelId, pCVariant);
            }
        }
        catch (Exception exception)
        {
            _k2HZLNJbtAMUD1e26BS8Ee0gyoS._xIejkrE2Tq8EypwzMicK49OGFFc(exception, "Ошибка при определении, используется ли метод подсчета посетителей на основе оптического потока");
        }
        return guids;
    }

    /// <summary>
    /// Returns OpticalFlow only when every channel uses it and WithoutBackGround only when every
    /// channel uses that, and Old otherwise; {OpticalFlow, Old} gives Old. An empty dictionary
    /// leaves both flags true and yields OpticalFlow.
    /// </summary>
    public static PeopleCountingVariant GetPcVariantForAllChannels(Dictionary<Guid, PeopleCountingVariant> pcVariants)
    {
        bool flag = true;
        bool flag1 = true;
        foreach (KeyValuePair<Guid, PeopleCountingVariant> pcVariant in pcVariants)
        {
            if (pcVariant.Value != PeopleCountingVariant.OpticalFlow)
            {
                flag = false;
            }
            if (pcVariant.Value != PeopleCountingVariant.WithoutBackGround)
            {
                flag1 = false;
            }
        }
        if (flag)
        {
            return PeopleCountingVariant.OpticalFlow;
        }
        else if (flag1)
        {
            return PeopleCountingVariant.WithoutBackGround;
        }
        else
        {
            return PeopleCountingVariant.Old;
        }
    }
}

/// <summary>
/// The three column series all receive the same PcChartData as their DataContext.
/// </summary>
internal class PcChartBinder
{
    private readonly ColumnSeries _inSeries;

    private readonly ColumnSeries _outSeries;

    private readonly ColumnSeries _insideSeries;

    public PcChartBinder(ColumnSeries inSeries, ColumnSeries outSeries, ColumnSeries insideSeries)
    {
        this._inSeries = inSeries;
        this._outSeries = outSeries;
        this._insideSeries = insideSeries;
    }

    public void ClearSeriesData()
    {
        this._inSeries.DataContext = null;
        this._outSeries.DataContext = null;
        this._insideSeries.DataContext = null;
    }

    public void BindData(PcChartData chartData)
    {
        // Setting DataContext to null first makes the bindings re-evaluate even when the same
        // PcChartData instance is passed again.
        this.ClearSeriesData();
        this._inSeries.DataContext = chartData;
        this._outSeries.DataContext = chartData;
        this._insideSeries.DataContext = chartData;
    }

    /// <summary>
    /// Intended to run after BindData, since a later BindData sets all three series again;
    /// OpticalFlow clears the Out series, WithoutBackGround clears the In series, and any other
    /// variant leaves all three bound.
    /// </summary>
    public void SetPcVariant(PeopleCountingVariant pcVariantTotal)
    {
        switch (pcVariantTotal)
        {
            case PeopleCountingVariant.OpticalFlow:
            {
                this._outSeries.DataContext = null;
                return;
            }
            case PeopleCountingVariant.WithoutBackGround:
            {
                this._inSeries.DataContext = null;
                return;
            }
            default:
            {
                return;
            }
        }
    }
}
