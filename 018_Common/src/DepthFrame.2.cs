/// <summary>
/// Holds one depth image as width, height and short samples; Data returns the very array given to
/// the constructor, so callers share it.
/// </summary>
public class DepthFrame
{
private readonly int _width;
private readonly int _height;
private readonly short[] _data;

public int Width { get { return _width; } }
public int Height { get { return _height; } }
public short[] Data { get { return _data; } }

public DepthFrame(int width, int height, short[] data)
{
_width = width;
_height = height;
_data = data;
}
}
