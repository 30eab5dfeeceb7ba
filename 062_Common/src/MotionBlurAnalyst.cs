using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using MotionBlur.Common;

/// <summary>
/// The motion blur analyst of a channel, addressed by the client's analyst client id (MaskRequester): it answers
/// MotionBlurGetMaskAndSettingsCommand with the channel's blur mask for the client's frame size, one cell for each 8x8
/// pixels ([row, column], 1 inside a blur zone), and its blur level. A zone of two points is the rectangle between
/// them (the zone editor's default), one of more points a polygon; points are in fractions of the frame.
/// </summary>
[Guid("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9")]
[PluginGUILocalizedName("Plugins.MotionBlur.PluginName")]
public sealed class MotionBlurAnalyst : VideoAnalyst
{
    private const int CellSize = 8;

    private ChannelSpecificSettings _settings;

    public override void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment pluginEnvironment)
    {
        _settings = pluginEnvironment.pluginSettings.channelSpecificSettings as ChannelSpecificSettings
            ?? ChannelSpecificSettings.GetDefaultSettings();
    }

    public override void ProcessFrame(ImageData imageData, MotionMap motionMap, BackgroundImage backgroundImage)
    {
    }

    public override object ProcessCommand(object command)
    {
        var request = command as MotionBlurGetMaskAndSettingsCommand;
        if (request == null || request.FrameWidth <= 0 || request.FrameHeight <= 0)
            return null;
        int rows = (request.FrameHeight + CellSize - 1) / CellSize, cols = (request.FrameWidth + CellSize - 1) / CellSize;
        var mask = new short[rows, cols];
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < cols; col++)
            {
                var centre = new Point((col + 0.5) * CellSize / request.FrameWidth, (row + 0.5) * CellSize / request.FrameHeight);
                foreach (var zone in _settings.BlurZones)
                {
                    if (Contains(zone.PolygonPoints, centre))
                    {
                        mask[row, col] = 1;
                        break;
                    }
                }
            }
        }
        return new MotionBlurGetMaskAndSettingsCommandResult(mask, _settings.BlurOptions);
    }

    private static bool Contains(Point[] points, Point p)
    {
        if (points == null || points.Length < 2)
            return false;
        if (points.Length == 2)
            return new Rect(points[0], points[1]).Contains(p);
        bool inside = false;
        for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
        {
            if ((points[i].Y > p.Y) != (points[j].Y > p.Y)
                && p.X < (points[j].X - points[i].X) * (p.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X)
                inside = !inside;
        }
        return inside;
    }
}
