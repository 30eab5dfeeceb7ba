/*
 * One chart line for the report: a legend label and a list of time-stamped counts, empty at first.
 */
using System;
using System.Collections.Generic;

class QueueSeriesData
{
    public string Label;

    public List<KeyValuePair<DateTime, int>> Points { get; set; }

    public QueueSeriesData()
    {
        Points = new List<KeyValuePair<DateTime, int>>();
    }
}
