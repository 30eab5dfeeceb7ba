/*
 * Turns archived motion activity for one channel and time range into a normalised heat field of
 * fixed size. The archive search returns activity frame parts whose rectangles are given as
 * fractions of the frame. Each part adds one to every grid cell it covers, and the counts are then
 * divided by the largest count, so the hottest cell becomes 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Archiving;
using System.Windows;
using HeatMaps.Logic;

internal class ArchiveMotionActivitySource : IMotionActivitySource
{
    private readonly int _width;
    private readonly int _height;

    public ArchiveMotionActivitySource(int width, int height)
    {
        _width = width;
        _height = height;
    }

    public MotionActivity<double> GetMotionActivity(HeatMapSearchCriteria value)
    {
        return GetHeatMapDBDump(value.FromTime, value.ToTime,
            value.ChannelId);
    }

    private MotionActivity<double> GetHeatMapDBDump(DateTime start, DateTime end, Guid channelId)
    {
        double[] data = new double[_width * _height];

        var searchParams = CreateSearchParams(start, end, channelId);

        var searching = ArchiveSearchFactory.CreateSearcher();

        List<Guid> videoChannels = new List<Guid> { channelId };

        List<FramePartLink> links;

        searching.FindFrameParts(videoChannels, searchParams, Gardalor.NewArchive.ArchiveTypes.ToScript, out links); 

        // If the range has no activity parts, the result is null rather than an all-zero field.
        if (links.Count == 0)
            return null;

        foreach (var link in links)
        {
            var linkPosition = link.PositionF;

            // Edges are truncated to whole cells. With a 100×50 grid, a part at Left 0.2, Top 0.1,
            // Width 0.5, Height 0.4 covers columns 20 to 69 and rows 5 to 24.
            int startX = (int)(linkPosition.Left * _width);
            int startY = (int)(linkPosition.Top * _height);
            int endX = startX + (int)(linkPosition.Width * _width);
            int endY = startY + (int)(linkPosition.Height * _height);

            for (int h = startY; h < endY; h++)
            {
                for (int w = startX; w < endX; w++)
                {
                    data[h * _width + w]++;
                }
            }
        }

        // For example, if the busiest cell was covered by four parts, a cell covered by two ends
        // up as 0.5.
        double maxValue = data.Max();

        for (int h = 0; h < _height; h++)
        {
            for (int w = 0; w < _width; w++)
            {
                data[h * _width + w] = data[h * _width + w] / maxValue;
            }
        }

        return new MotionActivity<double>
        {
            Field = data,
            Height = _height,
            Width = _width,
        };
    }

    private static InteractiveSearchParams CreateSearchParams(DateTime start, DateTime end, Guid channelId)
    {
        // The analysed area is the whole frame in normalised coordinates, and only activity parts
        // are requested.
        Rect analyzeRectangle = new System.Windows.Rect(0, 0, 1, 1);
        IndexatorSearchParams indexatorSearchParams = null;

        var frameMapFilter = FramePartType.Activity;

        var isync = new InteractiveSearchParams(frameMapFilter, start, end, analyzeRectangle, 0, 1, 0, 1, 10000, null, null, true,  false, null, indexatorSearchParams);

        isync.ChannelParams = new List<InteractiveSearchChannelParams>();

        // The single channel entry repeats the channel and time range given at the top level.
        var csp = new InteractiveSearchChannelParams
        {
            Channel = channelId,
            FromTime = start,
            ToTime = end,
            StartObject = Guid.Empty
        };


        isync.ChannelParams.Add(csp);
        return isync;
    }
}
