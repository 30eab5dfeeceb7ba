/// <summary>
/// Keeps the size of each sample, either as one FixedSize shared by all samples or, when FixedSize
/// is 0, as a table with one uint per sample. The reading constructor takes FixedSize and a count
/// from the stream and fills Entries only in the table case; in the fixed case it keeps the count
/// aside. GetSampleSize answers 1-based lookups from whichever form is held, and WriteContent and
/// Size lay out the same two forms.
/// </summary>
public class SampleSizeBox : Box
{
    private System.Collections.Generic.List<uint> _entries;

    private uint _fixedSize;

    private uint _fixedSampleCount;

    public SampleSizeBox() :
            base(20u, BoxType._iYb6iO1FD94kmUAHdC0dF93aRnD)
    {
        Entries = new System.Collections.Generic.List<uint>();
    }

    public SampleSizeBox(uint size, BoxStream stream) :
            base(size, BoxType._iYb6iO1FD94kmUAHdC0dF93aRnD, 0, stream)
    {
        FixedSize = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();

        uint count = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();
        _fixedSampleCount = count;

        if (FixedSize == 0)
        {
            // Besides requiring a size of at least 20 with 4 bytes per entry fitting after it,
            // count * 4 must fit in an int, because it becomes the buffer length through the casts
            // below.
            if (size < 20u || (ulong)count * 4 > size - 20u || (ulong)count * 4 > int.MaxValue)
            {
                throw new System.Exception("ERROR_OUT_OF_RANGE");
            }

            Entries = new System.Collections.Generic.List<uint>((int)count);
            byte[] buffer = new byte[(int)count * 4];

            stream._RuUaDtlB0GFjrCBKv9XkuvsQHgYA(buffer, (int)count * 4);
            for (uint index = 0; index < count; index++)
            {
                // Each entry is decoded by BigEndianBytes from the buffer at offset index * 4.
                Entries.Add(BigEndianBytes._SMdg630wAxTec30Ats6VPMyONPe(buffer, (int)(index * 4)));
            }
        }
        else
        {
            // In the fixed case no table is read and Entries stays empty.
            Entries = new System.Collections.Generic.List<uint>();
        }
    }

    public uint GetSampleSize(uint sample)
    {
        // Samples are numbered from 1, so sample 1 reads Entries[0]; 0 or any value above
        // SampleCount throws.
        if (sample > SampleCount || sample == 0)
        {
            throw new System.Exception("ERROR_OUT_OF_RANGE");
        }

        if (FixedSize != 0)
        {
            return FixedSize;
        }
        return Entries[(int)(sample - 1)];
    }

    public override void WriteContent(BoxStream stream)
    {
        stream._I076KBrT346P2N4s8mUEkQbRgmh(FixedSize);
        stream._I076KBrT346P2N4s8mUEkQbRgmh(SampleCount);

        if (FixedSize == 0)
        {
            for (int index = 0; index < SampleCount; index++)
            {
                stream._I076KBrT346P2N4s8mUEkQbRgmh(Entries[index]);
            }
        }
    }

    public System.Collections.Generic.List<uint> Entries
    {
        get
        {
            return _entries;
        }

        private set
        {
            _entries = value;
        }
    }

    public uint SampleCount
    {
        get
        {
            // With FixedSize set, Entries is empty, so the count taken from the stream is used
            // instead.
            return FixedSize != 0 ? _fixedSampleCount : (uint)Entries.Count;
        }
    }

    public uint FixedSize
    {
        get
        {
            return _fixedSize;
        }

        private set
        {
            _fixedSize = value;
        }
    }

    public override uint Size
    {
        get
        {
            // Only a box still at the default size of 20 grows with its entries, so 3 entries give
            // 32; a size taken from the stream is returned unchanged.
            if (base.Size == 20 && Entries != null && Entries.Count > 0)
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
