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
    void Insert(LayerStack item, int index);

    void Insert(LayerStack item);

    void Remove(LayerStack item);

    void Replace(
        LayerStack oldItem,
        LayerStack newItem,
        int index);

    void Replace(
        LayerStack oldItem,
        LayerStack newItem);

    LayerStack GetLast();

    int GetCount();

    LayerStack GetAt(int index);

    void Detach(LayerStack item);

    bool Contains(LayerStack item);

    /// <summary>
    /// Area overload restricts the membership check to a rectangle.
    /// </summary>
    bool Contains(
        LayerStack item,
        Rectangle area);
}
