/*
 * Pairs a public label with a list of time-stamped counts; the list starts empty and can be
 * replaced wholesale through History.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal class CountHistory
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<DateTime, int>> _history;
    public string label;
    public List<KeyValuePair<DateTime, int>> History
    {
        get => _history;
        set => _history = value;
    }
    public CountHistory()
    {
        History = new List<KeyValuePair<DateTime, int>>();
    }
}
