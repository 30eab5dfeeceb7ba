/*
 * Carries two read-only integers, First and Second, as event data.
 */
using System;

public class PairEventArgs : EventArgs
{
    private readonly int _first;
    private readonly int _second;

    public PairEventArgs(int first, int second)
    {
        _first = first;
        _second = second;
    }

    public int First
    {
        get { return _first; }
    }

    public int Second
    {
        get { return _second; }
    }
}
