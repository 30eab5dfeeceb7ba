/// <summary>
/// Where a described object lies: its bounding rectangle (GetBounds). Kinds of topology (a grid cell,
/// a plain rectangle) derive from it.
/// </summary>
[System.Serializable]
public class ObjectTopology
{
    private readonly System.Windows.Rect _bounds;

    public ObjectTopology(System.Windows.Rect bounds)
    {
        _bounds = bounds;
    }

    public System.Windows.Rect GetBounds()
    {
        return _bounds;
    }
}
