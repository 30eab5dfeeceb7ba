/*
 * Draws date or time labels along a range slider, reading the label strings from the Dates list of
 * the enclosing RangeSliderTrack. OnRender works out the tick count, the spacing between ticks and
 * how many ticks to skip so that about one label fits per 75 pixels, then passes these to
 * DrawLabels. Nothing is drawn without an ancestor track or with fewer than two dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using GUISDK.Helpers;
using GUISDK.Themes;

public class DateTickBar : System.Windows.Controls.Primitives.TickBar
{
    /// <summary>
    /// Pixels of width allowed per label; ActualWidth divided by this gives the number of label
    /// slots.
    /// </summary>
    private const int TickHourOffset = 75;
    protected override void OnRender(DrawingContext dc)
    {
        var parent = AncestorHelper.FindAncestor<RangeSliderTrack>(this);
        if (parent == null) return;

        var dates = parent.Dates;
        // At least two entries are needed because the gap between the first two decides the label
        // format.
        if (dates.Count == 0 || dates.Count == 1)
            return;

        var res1 = dates[0];
        var res2 = dates[1];
        // A failed parse leaves default(DateTime), which can change the format choice below.
        DateTime.TryParse(res1, out var startTime);
        DateTime.TryParse(res2, out var endTime);

        var size = new Size(ActualWidth - 20, ActualHeight);

        var ticksCount = (int)((Maximum - Minimum) / TickFrequency) + 1;
        // Example: Minimum 0, Maximum 24, TickFrequency 1 and ActualWidth 300 give 25 ticks and a
        // step of 280 / 25 = 11.2 pixels.
        var step = size.Width * TickFrequency / ticksCount;

        var tickOffsetLabel = (int) (ActualWidth / TickHourOffset);
        if (tickOffsetLabel <= 0)
            tickOffsetLabel = 1;
        // Ticks skipped between labels: with 25 ticks and 300 / 75 = 4 slots, 25 / 4 - 1 = 5, so
        // every sixth tick is labeled.
        var count = ticksCount / tickOffsetLabel - 1;
        if (count <= 0)
            count = 0;

        // A gap under one day gives short times, otherwise dd.MM.yy dates.
        var isOneRange = (endTime - startTime).TotalDays >= 1;
        DrawLabels(dc, dates, ticksCount, step, count, !isOneRange);
    }

    private void DrawLabels(DrawingContext dc, List<string> dates, int ticksCount, double step, int offset, bool isOneHourRange)
    {
        var offsetLabel = 0;
        DateTime.TryParse(dates[0], out var time1);
        FormattedText formattedText;

        if (isOneHourRange)
        {
            // The label at x = 0 shows one hour, or one day below, before the first entry.
            time1 = time1.AddHours(-1);
            formattedText = new FormattedText(time1.ToShortTimeString(),
                                CultureInfo.GetCultureInfo("en-us"),
                                FlowDirection.LeftToRight,
                                new Typeface(StyleDictionary.RegularFontFamily.ToString()),
                                12,
                                StyleDictionary.DarkGrayBrush);
        }
        else
        {
            time1 = time1.AddDays(-1);
            formattedText = new FormattedText(time1.ToString("dd.MM.yy"),
                                CultureInfo.GetCultureInfo("en-us"),
                                FlowDirection.LeftToRight,
                                new Typeface(StyleDictionary.RegularFontFamily.ToString()),
                                12,
                                StyleDictionary.DarkGrayBrush);
        }
        dc.DrawText(formattedText, new Point(0, 0));

        for (var i = 1; i <= ticksCount; ++i)
        {
            if (offset > 0)
            {
                if (offsetLabel < offset)
                {
                    ++offsetLabel;
                    continue;
                }

                offsetLabel = 0;
            }

            // With Minimum 0 and TickFrequency 1 this is i - 1, so tick 1 reads dates[0]; Dates
            // needs an entry for every index reached.
            var idx = Convert.ToInt32(Minimum + TickFrequency * i - 1);
            DateTime.TryParse(dates[idx], out var time);

            if (isOneHourRange)
            {
                formattedText = new FormattedText(time.ToShortTimeString(),
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(StyleDictionary.RegularFontFamily.ToString()),
                    12,
                    StyleDictionary.DarkGrayBrush);
            }
            else
            {
                formattedText = new FormattedText(time.ToString("dd.MM.yy"),
                    CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight,
                    new Typeface(StyleDictionary.RegularFontFamily.ToString()),
                    12,
                    StyleDictionary.DarkGrayBrush);
            }


            dc.DrawText(formattedText, new Point(step * i, 0));
        }
    }
}
