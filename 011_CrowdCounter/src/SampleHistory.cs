/*
 * Pairs a label and an integer value with a list of timestamped integer samples, which starts
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal class SampleHistory
{
    /// <summary>
    /// The debugger hides this field, so only the Samples property shows there.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<DateTime, int>> _samples;
    public string Label;
    public int Value;

    public List<KeyValuePair<DateTime, int>> Samples
    {
        get => _samples;
        set => _samples = value;
    }

    public SampleHistory()
    {
        Samples = new List<KeyValuePair<DateTime, int>>();
    }
}
