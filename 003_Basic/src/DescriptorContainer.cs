/*
 * Keeps a list of child boxes under one box, reads them through a BoxParser and writes them back
 * padded to each child's declared Size. Each child is linked both ways, in Children and by its own
 * Parent. The Size getter sums the children instead of using the stored size when that stored size
 * is exactly 8.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DescriptorContainer : Mp4Box {
    public const uint MaxPaddingSize = 1024;

    public DescriptorContainer(UInt32 size, UInt32 type)
        : this(size, type, 0U) { }


    public DescriptorContainer(UInt32 size, UInt32 type, UInt64 flags)
        : base(size, type, flags) {

        Children = new List<Mp4Box>();
    }


    public DescriptorContainer(uint size, uint type, ulong flags, BoxStream file, BoxParser reader)
        : base(size, type, flags) {
        // With a 12-byte header, 4 more bytes are skipped so that child parsing starts at the
        // first child, and the size passed on excludes the whole header.
        if(HeaderSize == 12)
            file.Position += 4; // skip 4 reserved bytes

        ReadChildren(file, reader, size - HeaderSize);
    }


    public void AddChild(Mp4Box box) {
        AddChild(box, -1);
    }


    /// <summary>
    /// A box that already has a Parent is rejected, so no box is listed under two containers; index
    /// -1 appends, any other index goes to List.Insert.
    /// </summary>
    public void AddChild(Mp4Box box, int index) {
        if (box.Parent != null)
            throw new Exception("INVALID_PARAMETERS");

        if (index == -1) {
            Children.Add(box);
        } else {
            Children.Insert(index, box);
        }

        box.Parent = this;
    }


    /// <summary>
    /// The path is four-character types joined by '/', e.g. "abcd/efgh" returns the first efgh
    /// child of the first abcd child. A path shorter than four characters, a fifth character other
    /// than '/', a trailing '/', a missing child or a non-container on the way all give null.
    /// </summary>
    public T FindByPath<T>(string path) where T : Mp4Box {
        DescriptorContainer box = this;

        while (path.Length >= 4) {
            string subPath;
            if (path.Length == 4) {
                subPath = null;
            } else if (path[4] == '/') {
                subPath = path.Substring(5);
            } else {
                return null;
            }

            UInt32 type = ByteConverter.CharsToUInt32(path[0], path[1], path[2], path[3]);
            var child = box.FindChildByTag<Mp4Box>(type);
            if (child == null) return null;

            if (subPath != null) {
                path = subPath;
                box = child as DescriptorContainer;
                if (box == null) return null;
            } else {
                return (T)child;
            }
        }

        return null;
    }


    public T FindChildByTag<T>(UInt32 type) where T : Mp4Box {
        return (T)Children.FirstOrDefault(box => box.Type == type);
    }


    /// <summary>
    /// Replaces any existing children; the loop stops once remaining, which ParseBox receives by
    /// ref, reaches zero or ParseBox returns null.
    /// </summary>
    public void ReadChildren(BoxStream file, BoxParser reader, long size) {
        Children = new List<Mp4Box>();
        Mp4Box child = null;
        long remaining = size;

        reader.PushParent(Type);
        while (remaining > 0 && (child = reader.ParseBox(file, ref remaining)) != null) {
            child.Parent = this;
            Children.Add(child);
        }
        reader.PopParent();
    }


    public override void WriteBody(BoxStream writer) {
        WriteHeader2(writer);
        // A child that writes more than its Size throws; one that writes fewer is padded with zero
        // bytes, e.g. Size 100 with 96 bytes written adds 4, and a gap above MaxPaddingSize
        // throws.
        foreach (var child in Children) {
            var pos = writer.Position;
            child.Write(writer);
            var length = writer.Position - pos;
            if(length > child.Size) throw new Exception("Internal error");
            if(length < child.Size) {
                var pad = child.Size - length;
                if(pad > MaxPaddingSize) throw new Exception("WARNING: padding would be too large.");
                for(uint i=0; i<pad; i++) writer.WriteByte(0);
            }
        }
    }


    protected virtual void WriteHeader2(BoxStream writer) {
    }


    public List<Mp4Box> Children { get; private set; }

    public override uint Size {
        get {
            // For children of 16 and 24 bytes this returns 8 + 40 = 48.
            if (base.Size != 8 || Children == null || Children.Count <= 0)
                return base.Size;

            uint childrenSize = 0;
            foreach (var child in Children) {
                childrenSize += child.Size;
            }
            return 8 + childrenSize;
        }
        protected set {
            base.Size = value;
        }
    }
}
