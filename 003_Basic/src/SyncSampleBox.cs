/// <summary>
/// Stores a list of sample numbers and answers whether a given number is in it. The reading
/// constructor takes a count and then that many uints from the stream after a bounds check, and
/// WriteContent writes the count and the entries back. ContainsEntry scans forward, starting from
/// the last hit kept in _lastIndex when it can, and relies on Entries being in ascending order.
/// </summary>
public class SyncSampleBox : Box
{
    private int _lastIndex;

    private System.Collections.Generic.List<uint> _entries;

    public SyncSampleBox() :
            base(16, BoxType._ZTRkyGEijRNYtchzX6BCzEj5a1C)
    {
        Entries = new System.Collections.Generic.List<uint>();
    }

    public SyncSampleBox(uint size, BoxStream stream) :
            base(size, BoxType._ZTRkyGEijRNYtchzX6BCzEj5a1C, 0, stream)
    {
        _lastIndex = 0;

        uint count = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();
        // At 4 bytes per entry after a 16-byte base, size 36 allows at most 5 entries.
        if (size < 16u || (ulong)count * 4 > size - 16u)
        {
            throw new System.Exception("ERROR_OUT_OF_RANGE");
        }
        Entries = new System.Collections.Generic.List<uint>((int)count);
        for (int index = 0; index < count; index++)
        {
            Entries.Add(stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN());
        }
    }

    public bool ContainsEntry(uint sample)
    {
        int index = 0;

        // Sample 0 and an empty list always give false.
        if (sample != 0 && Entries.Count != 0)
        {
            // The scan resumes at the last hit only if that value is not above sample, and
            // otherwise starts at 0; with [1, 5, 9] and a last hit at index 1, sample 9 starts at
            // 1 and sample 3 starts at 0.
            if (Entries[_lastIndex] <= sample)
            {
                index = _lastIndex;
            }

            // The scan stops at the first value above sample, so with unsorted entries a value
            // that is present can report false.
            for (; index < Entries.Count && Entries[index] <= sample; index++)
            {
                if (Entries[index] == sample)
                {
                    _lastIndex = index;
                    return true;
                }
            }
        }
        return false;
    }

    public override void WriteContent(BoxStream stream)
    {
        uint count = (uint)Entries.Count;
        stream._I076KBrT346P2N4s8mUEkQbRgmh(count);

        for (int index = 0; index < count; index++)
        {
            stream._I076KBrT346P2N4s8mUEkQbRgmh(Entries[index]);
        }
    }

    public System.Collections.Generic.List<uint> Entries
    {
        get
        {
            return _entries;
        }

        set
        {
            _entries = value;
        }
    }

    public int EntryCount
    {
        get
        {
            return Entries.Count;
        }
    }

    public override uint Size
    {
        get
        {
            // Only a box still at the default size of 16 grows, by 4 bytes per entry.
            if (base.Size == 16 && Entries != null && Entries.Count > 0)
            {
                return base.Size + (uint)(Entries.Count * 4);
            }
            return base.Size;
        }

        protected set
        {
            base.Size = value;
        }
    }
}
