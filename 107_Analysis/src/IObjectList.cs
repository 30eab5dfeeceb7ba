using System.Drawing;

// ReSharper disable once CheckNamespace
public interface IObjectList
{
    /// <summary>
    /// Ordered list of tracked objects addressed by position.
    /// </summary>
    void Swap(int first, int second);

    /// <summary>
    /// The index overload places the item at a position; the other form lets the list choose.
    /// </summary>
    void Insert(TrackedObject item, int index);

    void Insert(TrackedObject item);

    void Remove(TrackedObject item);

    void Replace(
        TrackedObject oldItem,
        TrackedObject newItem,
        int index);

    void Replace(
        TrackedObject oldItem,
        TrackedObject newItem);

    TrackedObject GetLast();

    int GetCount();

    TrackedObject GetAt(int index);

    void Detach(TrackedObject item);

    bool Contains(TrackedObject item);

    /// <summary>
    /// Area overload restricts the membership check to a rectangle.
    /// </summary>
    bool Contains(
        TrackedObject item,
        Rectangle area);
}
