/*
 * A batch is an optional Head plus an items array; with Head set and items [a, null, b],
 * FilledCount is 3 and SlotCount is 4.
 */
using System.Linq;

class RecordBatch
{
    public RecordSnapshot[] items = new RecordSnapshot[0];
    public RecordSnapshot Head;
    public int FilledCount
    {
        get
        {
            return (Head == null ? 0 : 1) + items.Count(item => item != null);
        }
    }

    public int SlotCount
    {
        get
        {
            return (Head == null ? 0 : 1) + ItemCount;
        }
    }

    public int ItemCount
    {
        get { return items.Length; }
    }
}
