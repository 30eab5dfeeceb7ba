/*
 * Builds one normalized heat-map vector per camera from archived HeatMapDbDumpEvent records. The
 * constructor does all the work at once. For each camera id in the query it pages through the
 * archive, turns each stored byte field into a per-period rate, sums those rates into a double
 * vector, and tracks the largest cell over all cameras. A second pass then scales each camera's
 * vector either by that shared maximum or by its own count of summed vectors. Callers read the
 * results afterwards through GetMotionActivity and GetChannelsWithActivity, and a camera with no
 * usable data maps to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ActiveDirectory.Exceptions;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.Common;
using Localization;

public class HeatMapBuilder : IMotionActivitySource
{
    /// <summary>
    /// Type.GUID yields the value of the Guid attribute on HeatMapDbDumpEvent, so this is the event
    /// type id the archive is searched by.
    /// </summary>
    public static readonly Guid HeatMapDbDumpEventId = typeof(HeatMapDbDumpEvent).GUID;

    /// <summary>
    /// Tolerance used both to recognise the -1 sentinel passed to NormalizeByCoord and to treat a
    /// maximum near zero as no activity.
    /// </summary>
    private const double Epsilon = 0.001;

    // Максимум по всем векторам
    private double _maxElem = -1;
    /// <summary>
    /// Keyed by camera id. The value is null when a camera returned no vectors, and after
    /// normalization also when its maximum was below Epsilon.
    /// </summary>
    private readonly Dictionary<Guid, MotionActivity<double>> _motionActivityList = new Dictionary<Guid, MotionActivity<double>>();

    public HeatMapBuilder(IArchiveEventsReader archiveEventsReader, EventQuery settings, NormMode normMode)
    {
        // SolveHeatMaps overwrites settings.CameraId while looping over CameraIds, so the caller's
        // value is saved here and put back after it returns.
        var currentChannel = settings.CameraId;
        SolveHeatMaps(archiveEventsReader, settings, normMode);
        settings.CameraId = currentChannel;
    }

    public MotionActivity<double> GetMotionActivity(EventQuery settings)
    {
        // Only cameras listed in CameraIds at construction are keys, and any other id makes the
        // dictionary indexer throw KeyNotFoundException.
        return _motionActivityList[settings.CameraId];
    }

    // По всем каналам решить тепловые карты
    private void SolveHeatMaps(IArchiveEventsReader archiveEventsReader, EventQuery settings, NormMode normMode)
    {
        // По каждому каналу достать данные
        foreach (var channel in settings.CameraIds)
        {
            // GetHeatMapVectors reads the single camera to query from settings.CameraId, so it is
            // set on each iteration.
            settings.CameraId = channel;
            var motionActivities = GetHeatMapVectors(archiveEventsReader, settings, normMode);

            // Агрегировать по каждому каналу
            var aggregateMotionActivityVector = GetAggregateVector(motionActivities);
            // Add throws if CameraIds holds the same id twice.
            _motionActivityList.Add(channel, aggregateMotionActivityVector);

            // Найти максимум
            var maxElem = GetMaxValue(aggregateMotionActivityVector);
            // A null vector yields -1 from GetMaxValue and so never raises the maximum. If no
            // camera has data, _maxElem stays -1.
            if (_maxElem < maxElem)
                _maxElem = maxElem;
        }

        // Нормировать по выбранному режиму
        foreach (var channel in settings.CameraIds)
        {
            // Normalization runs only after the first loop so that Coord mode divides every camera
            // by the maximum over all of them. With any other NormMode value the vectors stay as
            // aggregated.
            var motionActivity = _motionActivityList[channel];

            switch (normMode)
            {
                case NormMode.Coord:
                    // Example: if camera A's largest cell is 8 and camera B's is 4, both are
                    // divided by 8, so A peaks at 1 and B at 0.5.
                    _motionActivityList[channel] = NormalizeByCoord(motionActivity, _maxElem);
                    break;
                case NormMode.Time:
                    _motionActivityList[channel] = NormalizeByTime(motionActivity);
                    break;
            }
        }
    }

    // Достаём все архивные данные из БД
    private List<MotionActivity<byte>> GetHeatMapVectors(IArchiveEventsReader archiveEventsReader, EventQuery settings, NormMode normMode)
    {
        var motionActivities = new List<MotionActivity<byte>>();

        try
        {
            var archiveEvents = archiveEventsReader;
            
            var fromTime = settings.StartTime;
            
            var toTime = settings.EndTime;
            
            var channel = new List<Guid>
            {
                settings.CameraId
            };
            
            var queryOptions = settings.ToRawQueryOptions();

            var endFlag = false;

            while (!endFlag)
            {
                // Results come back in pages of at most 600. A full page means more may follow, so
                // the loop moves fromTime past the last event and queries again.
                var result = archiveEvents
                    .FindSpecialEvents(
                        new SpecialEventsSearchParams(
                            SelectedItemsExtension.ToSelectedItemsStrict(channel),
                            HeatMapDbDumpEventId,
                            SelectedItems<EventCategories>.CreateAll(),
                            fromTime,
                            toTime,
                            true,
                            0,
                            600, // arch server COUNT limit
                            null,
                            queryOptions
                        )
                    );

                if (result != null && result.Events != null)
                {

                    foreach (var archiveEvent in result.Events)
                    {
                        var dbEvent = (HeatMapDbDumpEvent)archiveEvent.RawEvent;

                        if (dbEvent.SerializedAggregator != null)
                        {
                            var currentMotionActivity = new MotionActivity<byte>
                            {
                                Field = dbEvent.SerializedAggregator,
                                Height = dbEvent.Height,
                                Width = dbEvent.Width
                            };

                            // если нужны временные карты, а данных за период не хранилось,
                            // то тогда это значит, что настройки были скудные и
                            // для временных карт недостаточно данных
                            if (normMode == NormMode.Time && dbEvent.Comment == null)
                            {
                                // Only Time mode needs the per-period count, and this exception is
                                // rethrown to the caller rather than logged like other failures.
                                throw new WrongSearchParamsException(Strings.Plugins.HeatMaps.WrongNormMode);
                            }
                            // Convert.ToInt32 turns a null Comment into 0, which
                            // GetAggregateVector later treats as 1. A non-numeric Comment throws
                            // and ends the read through the general catch.
                            currentMotionActivity.Period = Convert.ToInt32(dbEvent.Comment);
                            motionActivities.Add(currentMotionActivity);
                        }
                    }
                    endFlag = result.Events.Count() != 600;
                    if (!endFlag)
                    {
                        // The next page starts 1 ms after the last returned event's time so that
                        // event is not read again.
                        fromTime = result.Events.Last().RawEvent.EventTime + TimeSpan.FromMilliseconds(1);
                    }
                }
                else
                {
                    endFlag = true;
                }

            }
        }
        catch (WrongSearchParamsException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure is only logged, and the vectors collected before it are still
            // returned.
            Logger.TraceError(ex, "");
        }
        

        return motionActivities;
    }

    // агрегируем все MotionActivities в одну
    private MotionActivity<double> GetAggregateVector(List<MotionActivity<byte>> motionActivities)
    {
        // An empty list gives null, which marks the camera as having no activity.
        if (motionActivities.Count == 0)
            return null;

        // The first vector's size fixes the grid. Later vectors of another size are skipped and
        // not counted.
        var width = motionActivities[0].Width;
        var height = motionActivities[0].Height;
        var vector = new double[width * height];

        //Высчитаем количество информации за период и сложим все вектора
        var count = 0;
        foreach (var mA in motionActivities)
        {
            if (mA == null || mA.Width != width || mA.Height != height)
                continue;

            var period = mA.Period;

            // если вдруг оказалось, что период равен нулю, то берем 1. 
            // Этого вряд ли когда-нибудь будет, но для страховки надо
            if (period == 0) period = 1;

            for (var j = 0; j < height; j++)
                for (var i = 0; i < width; i++)
                    vector[j * width + i] += (double)mA.Field[j * width + i] / period;

            count++;
        }

        // Period here is the number of vectors summed, not a time span. NormalizeByTime divides by
        // it, so the cell above becomes 7 / 2 = 3.5.
        return new MotionActivity<double>
        {
            Field = vector,
            Height = height,
            Width = width,
            Period = count
        };
    }

    public static double GetMaxValue(MotionActivity<double> activity)
    {
        // -1 matches the initial _maxElem, so a null vector never counts as a maximum.
        if (activity == null)
            return -1;

        return activity.Field.Max();
    }

    public static MotionActivity<double> NormalizeByCoord(MotionActivity<double> activity, double max)
    {
        if (activity == null)
            return null;

        var width = activity.Width;
        var height = activity.Height;

     
        // A max of -1 means no shared maximum was found, so the vector's own largest cell is used
        // instead.
        max = (Math.Abs(max + 1) < Epsilon) ? activity.Field.Max() : max;

        // A near-zero maximum gives no usable scale, so the camera becomes null and is reported as
        // without activity.
        if (max < Epsilon)
            return null;

        // нормируем - теперь все от 0 до 1
        for (var j = 0; j < height; j++)
            for (var i = 0; i < width; i++)
                activity.Field[j * width + i] /= max;

        // The field is divided in place and the same object is returned.
        return activity; 
    }

    public static MotionActivity<double> NormalizeByTime(MotionActivity<double> activity)
    {
        if (activity == null)
            return null;

        var width = activity.Width;
        var height = activity.Height;

        // Period was set to the count of summed vectors, which is at least 1 for any non-null
        // aggregate, so each cell becomes the average per-period rate.
        var inversePeriod = 1.0 / activity.Period;

        for (var j = 0; j < height; j++)
            for (var i = 0; i < width; i++)
                activity.Field[j * width + i] *= inversePeriod;

        return activity;
    }

    public Dictionary<Guid, bool> GetChannelsWithActivity()
    {
        // True means the camera still has a vector after normalization. False covers both no
        // archived data and a maximum below Epsilon.
        return _motionActivityList.ToDictionary(motionActivity => motionActivity.Key, motionActivity => motionActivity.Value != null);
    }
}
