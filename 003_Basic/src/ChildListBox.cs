/// <summary>
/// Holds a counted list of child boxes and moves it to and from a BoxStream. One constructor builds
/// the list from a source object and grows Size by each child's Size on top of a 16-byte base. The
/// other takes a uint count from the stream, checks it against the declared size, and has the
/// context produce each child between two context calls, one made with this box's Type and one
/// after the loop. WriteContent emits the count and then each child's record, and GetChild gives
/// bounded, typed access to the list.
/// </summary>
public class ChildListBox : Box
{
    private System.Collections.Generic.List<Box2> _children;

    public ChildListBox(_JU8JqP0j3bYfes2iQAfRsE03PQF source) :
            base(12u, BoxType._68gk9dGAO2PffCEPQLxE3zlH0uV)
    {
        Children = new System.Collections.Generic.List<Box2>();
        // The base size of 12 plus 4 gives 16, the room for the count that WriteContent writes
        // first; two children of 24 and 40 bytes bring Size to 80.
        Size += 4                    ;

        int count = source._kx8zQxtVdD4ZzRnI8zhgqejPDdH;
        for (int index = 0; index < count; index++)
        {
            ChildBox child = source._pi1CcLnBi4aaTkKgV3ly4kEl7nC(index);
            Children.Add((Box2)child);
            Size = Size + child.Size;
        }
    }

    public ChildListBox(uint size, BoxStream stream, BoxContext context) :
            base(size, BoxType._68gk9dGAO2PffCEPQLxE3zlH0uV, 0, stream)
    {
        uint count = stream._HylaRGpW1qoVGGYZ0hN4P9LcwoN();
        // This call, made with Type before any child is read, pairs with the context call after
        // the loop; keep both on either side of the loop and in this order.
        context._9E0OHYAZ7BuMbh0rKcRZHnreKBc(Type);

        long remaining = size - 16u;
        // A size under 16 is rejected before anything is subtracted from it, and count * 8 is
        // formed in ulong so it can't overflow; at 8 bytes per child, size 40 leaves 24 bytes, so
        // at most 3 children.
        if (size < 16u || (ulong)count * 8 > size - 16u)
        {
            throw new System.Exception("ERROR_OUT_OF_RANGE");
        }
        Children = new System.Collections.Generic.List<Box2>((int)count);
        for (int index = 0; index < count; index++)
        {
            // remaining goes by ref, so the context may change it from one child to the next; a
            // null child is dropped, so Children can end up shorter than count.
            Box2 child = context._RuUaDtlB0GFjrCBKv9XkuvsQHgYA(stream, ref remaining);
            if (child != null)
            {
                Children.Add(child);
            }
        }
        context._ucVH9zKqccDAq6TnEjUCcBiXqkK();
    }

    public ChildBox GetChild(int index)
    {
        // An index at or past the end gives null, and so does a Box2 that is not a ChildBox,
        // because the cast uses as.
        if (index >= Children.Count)
        {
            return null;
        }
        return Children[index] as ChildBox;
    }

    public override void WriteContent(BoxStream stream)
    {
        stream._I076KBrT346P2N4s8mUEkQbRgmh((uint)Children.Count);

        foreach (Box2 child in Children)
        {
            long start = stream.Position;

            child.WriteRecord(stream);
            // A child that writes more bytes than its own Size throws; writing fewer passes this
            // check.
            if (stream.Position - start > child.Size)
            {
                throw new System.Exception("Internal error");
            }
        }
    }

    public System.Collections.Generic.List<Box2> Children
    {
        get
        {
            return _children;
        }

        private set
        {
            _children = value;
        }
    }

    public override int HeaderSize
    {
        get
        {
            // A Size of 1 adds 8 bytes to the 12-byte header, giving 20.
            return 12 + (Size == 1 ? 8 : 0);
        }
    }
}
