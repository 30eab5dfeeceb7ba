/*
 * Loads and normalises heat-map data for several channels at construction. For each id in the
 * criteria's ChannelIds, it reads dump events from the archive in pages of 600, sums their byte
 * grids into a double grid, and tracks the largest cell across all channels. A second pass divides
 * every channel by that shared maximum, so values can be compared across channels. A channel with
 * no usable data maps to null, which GetActivityPresence reports as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.Logic;

public class MotionActivityCache : IMotionActivitySource
{
    /// <summary>
    /// The event type id is the GUID of the dump event type.
    /// </summary>
    public static readonly Guid HeatMapEventTypeId = typeof(HeatMapDbDumpEvent).GUID;
    private const double Accuracy = 0.001;
    /// <summary>
    /// The value -1 means no channel has produced a summed grid yet.
    /// </summary>
    private double MaxValue = -1;
    private readonly Dictionary<Guid, MotionActivity<double>> _heatMapByChannelId = new Dictionary<Guid, MotionActivity<double>>();

    public MotionActivityCache(IArchiveEventsReader reader, HeatMapSearchCriteria state)
    {
        var requestChannelId = state.ChannelId;
        FillDictionariesNormalized(reader, state);
        // Loading overwrites ChannelId once per channel, so the caller's value is put back
        // afterwards.
        state.ChannelId = requestChannelId;
    }

    public MotionActivity<double> GetMotionActivity(HeatMapSearchCriteria request)
    {
        // Returns null for a channel without data and throws KeyNotFoundException for an id that
        // was not in ChannelIds.
        return _heatMapByChannelId[request.ChannelId];
    }

    private void FillDictionariesNormalized(IArchiveEventsReader reader, HeatMapSearchCriteria state)
    {
        foreach (Guid channelId in state.ChannelIds)
        {
            state.ChannelId = channelId;
            var rawHeatMaps = RequestRawHeatMap(reader, state);
            MotionActivity<double> motionActivity = SumMotionActivity(rawHeatMaps);
            // A duplicate id in ChannelIds makes Add throw an ArgumentException.
            _heatMapByChannelId.Add(channelId, motionActivity);

            double currentMaxValue = GetMaxValue(motionActivity);
            // A null grid reports -1 and so never raises the maximum.
            if (MaxValue < currentMaxValue) MaxValue = currentMaxValue;
        }

        // This second pass is needed because the shared maximum is known only after every channel
        // has been summed.
        foreach (Guid channelId in state.ChannelIds)
        {
            var motionActivity = _heatMapByChannelId[channelId];
            _heatMapByChannelId[channelId] = NormalizeActivity(motionActivity, MaxValue);
        }
    }

    private List<MotionActivity<byte>> RequestRawHeatMap(
        IArchiveEventsReader reader, HeatMapSearchCriteria state)
    {
        var rawHeatMaps = new List<MotionActivity<byte>>();
        try
        {
            var from = state.FromTime;
            var lastEventTime = state.ToTime;

            var channelList = new List<Guid> { state.ChannelId };
            var rawQueryOptions = state.ToRawQueryOptions();
            bool isFinished = false;

            // A full page of 600 events means more may follow, so the next query starts 1 ms after
            // the last event; a last event at 10:00:00.500 restarts the query at 10:00:00.501.
            while (!isFinished)
            {
                FindSpecialEventsResult specialEventsResult =
                    reader.FindSpecialEvents(new SpecialEventsSearchParams(
                        channelList.ToSelectedItemsStrict(),
                        HeatMapEventTypeId,
                        SelectedItems<EventCategories>.CreateAll(),
                        from, lastEventTime, true, 0, 600, null, rawQueryOptions));

                // A null result or a null event list ends the paging.
                if (specialEventsResult?.Events != null)
                {
                    foreach (var eventData in specialEventsResult.Events)
                    {
                        var dbDumpEvent = (HeatMapDbDumpEvent)eventData.RawEvent;
                        // Events without a serialized grid are skipped.
                        if (dbDumpEvent.SerializedAggregator != null)
                        {
                            MotionActivity<byte> motionActivity = new MotionActivity<byte>
                                {
                                    Field = dbDumpEvent.SerializedAggregator,
                                    Height = dbDumpEvent.Height,
                                    Width = dbDumpEvent.Width
                                };
                            rawHeatMaps.Add(motionActivity);
                        }
                    }

                    isFinished = specialEventsResult.Events.Count() != 600;
                    if (!isFinished)
                        from = specialEventsResult.Events.Last().RawEvent.EventTime + new TimeSpan(0, 0, 0, 0, 1);
                }
                else
                {
                    isFinished = true;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and the grids read up to that point are still returned.
            ErrorLogger.LogException(ex, "");
        }
        return rawHeatMaps;
    }

    private MotionActivity<double> SumMotionActivity(List<MotionActivity<byte>> rawHeatMaps)
    {
        // No grids gives null, which marks the channel as having no activity.
        if (rawHeatMaps.Count == 0) return null;
        int width = rawHeatMaps[0].Width;
        int height = rawHeatMaps[0].Height;
        double[] sumMotions = new double[width * height];
        foreach (MotionActivity<byte> rawMotion in rawHeatMaps)
        {
            // The first grid sets the size, and any grid of another size is skipped.
            if (rawMotion == null || rawMotion.Width != width || rawMotion.Height != height)
                continue;
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    sumMotions[j * width + i] += rawMotion.Field[j * width + i];
        }
        return new MotionActivity<double>
        {
            Field = sumMotions,
            Height = height,
            Width = width
        };
    }

    public static double GetMaxValue(MotionActivity<double> motionActivity)
    {
        return motionActivity == null ? -1 : motionActivity.Field.Max();
    }

    public static MotionActivity<double> NormalizeActivity(MotionActivity<double> motionActivity, double maxValue)
    {
        if (motionActivity == null) return null;
        int width = motionActivity.Width;
        int height = motionActivity.Height;
        // A maxValue of about -1 means the grid's own maximum is used: a field [0, 5, 10] becomes
        // [0, 0.5, 1].
        maxValue = Math.Abs(maxValue + 1) < Accuracy ? motionActivity.Field.Max() : maxValue;
        // A maximum near zero returns null, so an all-zero grid counts as no activity and is never
        // divided by zero.
        if (maxValue < Accuracy) return null;
        for (int j = 0; j < height; j++)
        {
            for (int i = 0; i < width; i++)
            {
                // The grid is divided in place, and the same object is returned.
                motionActivity.Field[j * width + i] /= maxValue;
            }
        }
        return motionActivity;
    }

    public Dictionary<Guid, bool> GetActivityPresence()
    {
        return _heatMapByChannelId.ToDictionary(motionActivity => motionActivity.Key,
            motionActivity => motionActivity.Value != null);
    }
}
