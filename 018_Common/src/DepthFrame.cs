// ReSharper disable once CheckNamespace
public class DepthFrame
{
    /// <summary>
    /// Holds a depth frame's size and samples as given; nothing here checks that the data length
    /// equals width times height.
    /// </summary>
    private readonly int _width;
    private readonly int _height;
    private readonly short[] _data;

    public int Width
    {
        get { return _width; }
    }

    public int Height
    {
        get { return _height; }
    }

    public short[] Data
    {
        get { return _data; }
    }

    public DepthFrame(int width, int height, short[] data)
    {
        _width = width;
        _height = height;
        _data = data;
    }
}
