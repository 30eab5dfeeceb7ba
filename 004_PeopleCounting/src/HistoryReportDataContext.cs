/*
 * Holds data for report charts. ChartDataSet groups the incoming, outgoing and inside counts, each
 * as both label-keyed and time-keyed point lists. ReportTypeItem pairs a report type with its
 * display text.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using PeopleCounting.Client.GUI.Report;
using PeopleCounting.Common;
using PeopleCounting.Server;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.DB.DAL;
using Gardalor.DB.Interface;
using Gardalor.GUI.Channels.Selector;
using Gardalor.ScheduledReports.Common;
using CommonTools;
using CommonTools.ScheduledReports;
using GUISDK.Validators;
using Gardalor.Video.Common;
using PeopleCounting.Client.GUI;
using PeopleCounting.Server.GUI.Report;
using Task = System.Threading.Tasks.Task;

internal class ChartDataSet {
    public List<DateTime> InSeriesTimestamps { get; set; }
    public List<KeyValuePair<string, int>> InSeries { get; set; }
    public List<KeyValuePair<DateTime, int>> InSeriesDT { get; set; }
    public List<KeyValuePair<string, int>> OutSeries { get; set; }
    public List<KeyValuePair<DateTime, int>> OutSeriesDT { get; set; }
    public List<KeyValuePair<string, int>> InsideSeries { get; set; }
    public List<KeyValuePair<DateTime, int>> InsideSeriesDT { get; set; }

    /// <summary>
    /// Every list starts empty rather than null, so consumers can add points or bind to the series
    /// without null checks.
    /// </summary>
    public ChartDataSet() {
        InSeriesTimestamps = new List<DateTime>();
        InSeries = new List<KeyValuePair<string, int>>();
        InSeriesDT = new List<KeyValuePair<DateTime, int>>();
        OutSeries = new List<KeyValuePair<string, int>>();
        OutSeriesDT = new List<KeyValuePair<DateTime, int>>();
        InsideSeries = new List<KeyValuePair<string, int>>();
        InsideSeriesDT = new List<KeyValuePair<DateTime, int>>();
    }
}

public class ReportTypeItem {
    public string Text { get; set; }
    public PcReportType Value { get; set; }

    /// <summary>
    /// Returning Text lets lists and combo boxes that show items without a template display the
    /// label instead of the type name.
    /// </summary>
    public override string ToString() => Text;
}
