/*
 * Writes shelf fullness events to a semicolon-separated text file. The whole text is built in
 * memory first, in a StringBuilder pre-sized from the event counts. It starts with a localized
 * header row, then has one row per event, grouped by zone in the order of the given list. The text
 * is then written to the named file as UTF-8 in a single call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.GUI;
using System.Text;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor.RangeProvider;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;

internal sealed class ShelfCsvReportExporter
{
    public static void SaveCsv(ShelfEventLog info, List<ZoneDescription> shelfInfo, string fileName)
    {
        string strOut = Write(info, shelfInfo);

        // The false argument overwrites an existing file instead of appending to it.
        using (StreamWriter fwOut = new StreamWriter(fileName, false, Encoding.UTF8))
        {
            fwOut.Write(strOut);
            fwOut.Close();
        }
    }

    private static string Write(ShelfEventLog info, List<ZoneDescription> shelfInfo)
    {
        StringBuilder sb = new StringBuilder(GetBufferSize(info, shelfInfo));

        string t = string.Format("{0};{1};{2};{3}",
            Strings.Plugins.ShelfFullness.Camera,
            Strings.Plugins.ShelfFullness.ShelfName,
            Strings.Plugins.ShelfFullness.Time,
            Strings.Plugins.ShelfFullness.Fullness);
        sb.AppendLine(t);

        foreach (ZoneDescription ci in shelfInfo)
        {
            string strCameraName = ci.Name;

            Guid shelfId = ci.Zone.Id;
            string strShelfName = ci.Zone.Name;

            // Rows for a zone follow the order in which GetEventsFor returns its events, and a
            // zone with no events adds no rows.
            foreach (ShelfStateEvent evt in info.GetEventsFor(shelfId))
            {
                // The UTC event time is converted to local time and printed in the current
                // culture's general date/time format.
                string strTime = string.Format("{0:G}", evt.EventTime.ToLocalTime());
                string strFullness = string.Format("{0}", evt.FullnessPercent);

                string strEvent = string.Format("{0};{1};{2};{3}",
                    strCameraName,
                    strShelfName,
                    strTime, strFullness);

                sb.AppendLine(strEvent);
            }
        }

        return sb.ToString();
    }

    private static int GetBufferSize(ShelfEventLog info, List<ZoneDescription> shelfInfo)
    {
        int res = 0;

        foreach (ZoneDescription item in shelfInfo)
        {
            int eventsCount = info.GetEventsFor(item.Zone.Id).Count;
            // This is only a starting capacity, and the builder grows past it if needed; for
            // example, 3 zones with 10 events each reserve 2550 characters.
            res += eventsCount*85; //около 80 символов на строку
        }

        return res;
    }
}
