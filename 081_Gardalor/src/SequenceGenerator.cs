/*
 * Keeps a uint counter seeded randomly below int.MaxValue; each NextSequence adds v and returns
 * the new total.
 */
using System;

public class SequenceGenerator
{
    uint _current;

    public SequenceGenerator()
    {
        var rnd = new Random(Guid.NewGuid().GetHashCode());
        _current = (uint)rnd.Next(0, int.MaxValue);
    }

    public uint NextSequence(int v)
    {
        _current += (uint)v;
        return _current;
    }
}
