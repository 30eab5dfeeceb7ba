/// <summary>
/// Bundles a width, height and short sample array exactly as given, without checking that the
/// sample count equals width times height.
/// </summary>
public class DepthImage
{
    private readonly int _width;
    private readonly int _height;
    private readonly short[] _samples;
    public int Width => _width;
    public int Height => _height;

    public short[] Samples => _samples;

    public DepthImage(int width, int height, short[] samples)
    {
        _width = width;
        _height = height;
        _samples = samples;
    }
}
