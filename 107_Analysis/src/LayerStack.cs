/*
 * A level with a list of integer rows; the constructors create one zeroed row, deep-copy another
 * stack, copy it with one row swapped for a longer zeroed row, or copy it with a row appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class LayerStack
{
    public Int32 level;
    public List<Int32[]> rows;

    public LayerStack()
    {
    }

    public LayerStack(Int32 startX)
    {
        this.level = 0;
        rows = new List<Int32[]>(1);
        // The single row holds startX zeros.
        this.rows.Add(new Int32[startX]);
    }

    public LayerStack(LayerStack source, Int32 rowIndex, Int32 extraLength)
    {
        this.level = source.level;
        this.rows = new List<Int32[]>(source.rows.Count);

        Int32 i = 0;
        for (; i < rowIndex; ++i)
        {
            Int32 len = source.rows[i].Length;
            this.rows.Add(new Int32[len]);
            Array.Copy(source.rows[i], this.rows[i], len);
        }

        // This row's values are not copied: rows of lengths 3, 5 and 2 with rowIndex 1 and
        // extraLength 2 become 3 copied, 7 zeros and 2 copied; rowIndex must be a valid index into
        // source.rows.
        this.rows.Add(new Int32[source.rows[rowIndex].Length + extraLength]);

        for (i = rowIndex + 1; i < source.rows.Count; ++i)
        {
            Int32 len = source.rows[i].Length;
            this.rows.Add(new Int32[len]);
            Array.Copy(source.rows[i], this.rows[i], len);
        }
    }

    public LayerStack(LayerStack source)
    {
        // A null source leaves level at 0 and rows null.
        if (source == null)
            return;

        this.level = source.level;
        Int32 count = source.rows.Count;
        this.rows = new List<Int32[]>(count);
        for (Int32 i = 0; i < count; i++)
        {
            Int32 len = source.rows[i].Length;
            this.rows.Add(new Int32[len]);
            Array.Copy(source.rows[i], this.rows[i], len);
        }
    }

    public LayerStack(LayerStack source, Int32[] row)
    {
        this.level = source.level;
        this.rows = new List<Int32[]>(source.rows.Count + 1);
        Int32 i = 0;
        for (; i < source.rows.Count; i++)
        {
            this.rows.Add(new Int32[source.rows[i].Length]);
            Array.Copy(source.rows[i], this.rows[i], source.rows[i].Length);
        }
        // The new row is copied, so later changes to the caller's array do not reach this stack.
        this.rows.Add(new Int32[row.Length]);
        Array.Copy(row, this.rows[i], row.Length);
    }
}
