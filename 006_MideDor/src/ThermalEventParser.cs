/*
 * Turns a block of camera event text into deserialized thermal event objects. ParseThermalEvents
 * cuts the text into entries that begin with Code=. It keeps AnatomyTempDetect and HotSpotWarning
 * entries that are not stopped, and deserializes each entry's JSON body into its container type,
 * in input order.
 */
using System;
using Basic.Device.Analysts.ThermalAlarm;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using ThermalEvent = System.Object;
using AnatomyTempDetectEvent = MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses.AnatomyTempDetectDataContainer;
using HotSpotWarningEvent = MideDor.DevCon.Melnonex.Cam.Analysts.ThermalAlarm.JsonClasses.HotSpotWarningDataContainer;

static class ThermalEventParser
{
    public static IEnumerable<ThermalEvent> ParseThermalEvents(string data)
    {
        var events = new List<ThermalEvent>();
        var evenDataEntries = SplitEventEntries(data);
        foreach (var evenDataEntry in evenDataEntries)
        {
            var isThermalEvent = evenDataEntry.StartsWith("Code=AnatomyTempDetect");
            var isHotSpotWarning = evenDataEntry.StartsWith("Code=HotSpotWarning");
            if (isThermalEvent || isHotSpotWarning)
            {
                var eventStatus = Regex.Match(evenDataEntry, @"(?<=action=)\w+").Value;
                // Entries whose action word NumberParser.Contains matches with stop are skipped
                // before any JSON is read.
                if (NumberParser.Contains(eventStatus, "stop")) { continue; }
                var json = ExtractJson(evenDataEntry);
                if (isThermalEvent)
                {
                    events.Add(ParseAnatomyTempDetect(json));
                }
                else
                {
                    events.Add(ParseHotSpotWarning(json));
                }
            }
        }
        return events;
    }

    private static IEnumerable<string> SplitEventEntries(string data)
    {
        var regionsData = new List<string>();
        // The match runs lazily from Code= to the first } followed by a non-comma character, or to
        // a } at the end of the input. (\w|\W) also crosses line breaks. For
        // Code=A;data={"a":{"b":1},"c":2} followed by a newline, the inner } is followed by a
        // comma, so the match runs on to the last } and includes the newline.
        var regex = new Regex(@"(Code=(\w|\W)+?}[^,]|Code=(\w|\W)+?}$)");
        for (var match = regex.Match(data); match.Success; match = match.NextMatch())
        {
            regionsData.Add(match.Value);
        }
        return regionsData;
    }

    private static string ExtractJson(string entry)
    {
        // The greedy match runs from the first { to the last }, so nested objects stay whole.
        return Regex.Match(entry, @"{(\w|\W)+}").Value;
    }

    private static HotSpotWarningEvent ParseHotSpotWarning(string json)
    {
        return JsonConvert.DeserializeObject<HotSpotWarningEvent>(json);
    }

    private static AnatomyTempDetectEvent ParseAnatomyTempDetect(string json)
    {
        return JsonConvert.DeserializeObject<AnatomyTempDetectEvent>(json);
    }
}
