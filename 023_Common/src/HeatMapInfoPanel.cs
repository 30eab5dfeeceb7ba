/*
 * Renders a text summary of an event query as a white-on-black bitmap layer stacked on a parent
 * layer. SetQuery swaps in a new query and flags a redraw. Render builds the text, sizes the
 * bitmap from its line count and longest line, draws it and clears the flag. Bounds reports that
 * size, so it is empty until Render has run once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Gardalor;

public class HeatMapInfoPanel: HeatMapLayer
{
    private readonly IPluginsConfigReader _configReader;
    private EventQuery _settings;
    private Size _textSize;

    public HeatMapInfoPanel(IPluginsConfigReader configReader, HeatMapLayer parent, EventQuery settings)
    {
        previousLayer = parent;
        _configReader = configReader;
        _settings = settings;
    }

    public void SetQuery(EventQuery settings)
    {
        // The reference comparison skips the redraw when the same query object is passed again,
        // and a null query is ignored so the old one stays.
        if (settings != null && (object)settings != (object)_settings)
        {
            _settings = settings;
            needsRedraw = true;
        }
    }

    protected override Rectangle Bounds
    {
        get { return new Rectangle(0, 0, _textSize.Width, _textSize.Height); }
    }

    protected override void Render()
    {
        string text = _TextForShow();
        string[] lines = text.Split('\n');
        // Every line ends with AppendLine, so Split leaves a trailing empty part that must not
        // count as a line.
        int count = lines.Length - 1;
        int maxSymbCount = _FindMaxLineLength(lines);
        // The size allows 7 pixels per character plus an 8 pixel margin, and 14 pixels per line. A
        // 30-character longest line over 4 lines gives 218 by 56.
        _textSize = new Size(maxSymbCount * 7 + 8, count * 14);

        var bitmap = new Bitmap(_textSize.Width, _textSize.Height);

        using (var graph = Graphics.FromImage(bitmap))
        using (var font = new Font("Lucida Console", 12, GraphicsUnit.Pixel))
        {
            graph.Clear(Color.Black);
            graph.DrawString(text,
                font,
                Brushes.White, 0, 4);
        }

        _backgroundImage = bitmap;
        needsRedraw = false;
    }

    private int _FindMaxLineLength(string[] lines)
    {
        int maxCount = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].Length > maxCount)
            {
                maxCount = lines[i].Length;
            }
        }
        return maxCount;
    }
        
    private String _TextForShow()
    {
        IChannelDescription cameraCh = _configReader.FindChannel(_settings.CameraId);
        var cur = Localization.LocalizationManager.Instance.CurrentLanguage;

        var builder = new System.Text.StringBuilder();
        // An unknown channel leaves its line blank rather than dropping it, so the line count
        // stays the same.
        if (cameraCh != null)
            builder.Append(cameraCh.Name);
        builder.AppendLine();
        builder.Append(Localization.Strings.Plugins.HeatMaps.From);
        builder.Append(" ");
        builder.Append(_settings.StartTime.ToLocalTime());
        builder.AppendLine();
        builder.Append(Localization.Strings.Plugins.HeatMaps.HoursTo);
        builder.Append(" ");
        builder.Append(_settings.EndTime.ToLocalTime());
        builder.AppendLine();
        int startTime = _settings.Offset;
        int endTime = _settings.PageSize;
        builder.Append(Localization.Strings.Plugins.HeatMaps.Hours);
        builder.Append(startTime);
        builder.Append(" - ");
        builder.Append(endTime);
        builder.AppendLine();
        if (_settings.Filters != null)
        {
            builder.Append(Localization.Strings.Plugins.HeatMaps.DaysOfWeek + ": ");
            foreach (var day in _settings.Filters)
            {
                // Each filter value is cast to an index into the current culture's abbreviated day
                // names, which start with Sunday.
                builder.Append(cur.DateTimeFormat.AbbreviatedDayNames[(int)day]);
                builder.Append(" ");
            }
            builder.AppendLine();
        }
        return builder.ToString();
    }
}
