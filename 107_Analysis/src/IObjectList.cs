using System.Drawing;

// ReSharper disable once CheckNamespace
public interface IObjectList
{
    /// <summary>
    /// Ordered list of tracked objects addressed by position; ShiftRange sets the frame size the list works on.
    /// </summary>
    void ShiftRange(int width, int height);

    /// <summary>
    /// The overload with a count limits how many trees are taken; the other form takes them all.
    /// </summary>
    void Expand(LayerStack item, int maxTrees);

    void Expand(LayerStack item);

    void Remove(LayerStack item);

    void MergeAt(
        LayerStack first,
        LayerStack second,
        int maxTrees);

    void Merge(
        LayerStack first,
        LayerStack second);

    LayerStack GetCurrent();

    int GetCount();

    LayerStack GetAt(int index);

    void Store(LayerStack item);

    bool Contains(LayerStack item);

    /// <summary>
    /// Area overload restricts the membership check to a rectangle.
    /// </summary>
    bool ContainsIn(
        LayerStack item,
        Rectangle area);
}
