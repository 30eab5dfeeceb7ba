/*
 * Renders the current heat-map search criteria as white text on a black bitmap layer. SetCriteria
 * swaps in new criteria and flags the layer for refresh. Generate builds the text with
 * PrepareInfo, sizes the bitmap from the longest row and the row count, draws the text and clears
 * the flag. Bounds reads the size that Generate stored, so it is empty until Generate has run
 * once.
 */
using System;
using System.Drawing;
using System.Text;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ImagesStreaming;
using Localization;
using Strings = Localization.Strings;

public class HeatMapInfoPanel : ImageLayer
{
    private readonly IPluginsConfigReader _pluginsConfigReader;
    private HeatMapSearchCriteria _state;
    private Size _infoSize;

    public HeatMapInfoPanel(IPluginsConfigReader pluginsConfigReader, ImageLayer parentLayer, HeatMapSearchCriteria state)
    {
        this.parentLayer = parentLayer;
        _pluginsConfigReader = pluginsConfigReader;
        _state = state;
    }

    public void SetCriteria(HeatMapSearchCriteria newSettings)
    {
        // A null argument or the criteria already held is ignored, so no redraw is requested.
        if (newSettings == null || newSettings == _state)
            return;

        _state = newSettings;
        needsRefresh = true;
    }

    protected override Rectangle Bounds
    {
        get
        {
            return new Rectangle(0, 0, _infoSize.Width, _infoSize.Height);
        }
    }

    protected override void Generate()
    {
        string infoStr = PrepareInfo();

        string[] infoStrings = infoStr.Split('\n');

        // Every row is ended by AppendLine, so the split leaves one empty piece at the end; for
        // example, three rows split into four pieces, giving rowsCount 3 and a height of 42
        // pixels.
        int rowsCount = infoStrings.Length - 1;
        int maxWordLength = MaxRowLength(infoStrings);

        // The width allows 7 pixels per character plus 8 pixels of margin, and the height allows
        // 14 pixels per row; a longest row of 20 characters gives a width of 148.
        _infoSize = new Size(maxWordLength * 7 + 8, rowsCount * 14);

        var bitmap = new Bitmap(_infoSize.Width, _infoSize.Height);
        using (Graphics gr = Graphics.FromImage(bitmap))
        {
            gr.Clear(Color.Black);
            using (var font = new Font("Lucida Console", 12, GraphicsUnit.Pixel))
                gr.DrawString(infoStr,
                    font, Brushes.White, 0, 4);
        }
        OutputBitmap = bitmap;
        needsRefresh = false;
    }

    /// <summary>
    /// Returns 0 for an empty array.
    /// </summary>
    private int MaxRowLength(string[] rows)
    {
        int maxWordLength = 0;
        for (int i = 0; i < rows.Length; i++)
            if (rows[i].Length > maxWordLength)
                maxWordLength = rows[i].Length;
        return maxWordLength;
    }

    private string PrepareInfo()
    {
        IChannelDescription channel = _pluginsConfigReader.FindChannel(_state.ChannelId);
        var culture = LocalizationManager.Instance.CurrentLanguage;
        var infoStr = new StringBuilder();

        infoStr.Append(channel.Name);
        infoStr.AppendLine();
        infoStr.Append(Strings.Plugins.HeatMaps.From).Append(" ").Append(_state.FromTime.ToLocalTime());
        infoStr.AppendLine();
        infoStr.Append(Strings.Plugins.HeatMaps.HoursTo).Append(" ").Append(_state.ToTime.ToLocalTime());
        infoStr.AppendLine();
        // The hours row is written only when both hours are set.
        if (_state.StartHour != null && _state.EndHour != null)
        {
            infoStr.Append(Strings.Plugins.HeatMaps.Hours).Append(_state.StartHour).Append(" - ").Append(_state.EndHour);
            infoStr.AppendLine();
        }
        // A null list omits the days row; an empty list writes the label with no days after it.
        if (_state.DaysOfWeek != null)
        {
            infoStr.Append(Strings.Plugins.HeatMaps.DaysOfWeek + ": ");
            foreach (var dayweek in _state.DaysOfWeek)
            {
                // Each entry is cast to int and used as an index into the culture's abbreviated
                // day names, which start at Sunday as index 0.
                infoStr.Append(culture.DateTimeFormat.AbbreviatedDayNames[(int)dayweek]).Append(" ");
            }
            infoStr.AppendLine();
        }
        return infoStr.ToString();
    }
}
