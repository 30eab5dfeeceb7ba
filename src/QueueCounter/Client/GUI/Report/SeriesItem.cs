/*
 * Holds one chart point: its plot time, its count and the bin it summarizes. The display text is
 * built once in the constructor from localized labels, and all values stay fixed after
 * construction.
 */
using System;
using System.Diagnostics;
using Localization;
using Strings = Localization.Strings;

namespace QueueCounter.Client.GUI.Report;

/// <summary>
/// /// All public because used in xaml binding
/// </summary>
internal class SeriesItem
{
    public SeriesItem(DateTime x, int y,
        DateTime binStartTime, DateTime binEndTime, string opGuiName, string guids)
    {
        _plotTime = x;
        _count = y;
        _binStartTime = binStartTime;
        _binEndTime = binEndTime;
        var nameLine = string.Empty;
        // The name line is left out only when both texts are empty. If just one is empty, the line
        // still carries the "; " separator, for example "Queue 1; ".
        if (opGuiName!=string.Empty || guids != string.Empty)
        {
            nameLine = $"{opGuiName}; {guids}\n";
        }
        var maximumCount = Strings.Plugins.QueueCounter.GUI.Report.MaximumCount;
        var from = Strings.Plugins.QueueCounter.GUI.Report.From;
        var to = Strings.Plugins.QueueCounter.GUI.Report.To;
        // Bin bounds show the day, full month name and time, formatted with the current culture,
        // for example "05 March 14:00:00".
        _info = $"{nameLine}{maximumCount}: {_count}\n{from} {binStartTime:dd MMMM HH:mm:ss} {to} {binEndTime:dd MMMM HH:mm:ss}";
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int _count;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly String _info;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DateTime _plotTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DateTime _binStartTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DateTime _binEndTime;

    public int Count => _count;
    public String Info => _info;
    public DateTime PlotTime => _plotTime;
    public DateTime BinStartTime => _binStartTime;
    public DateTime BinEndTime => _binEndTime;
}
