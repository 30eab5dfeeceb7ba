using System;

/// <summary>
/// The fire detector's temporal map: flames flicker, so a fire pixel's brightness keeps turning from rising to falling.
/// Each pixel's turns over the last frames are counted; the map is 1 - 2^(-turns / threshold), 0.5 at threshold turns.
/// </summary>
public class SignChangeAnalyzer : IFireFrameConverter
{
    private const int History = 10;
    private const double MinStep = 4;

    private readonly int _width;
    private readonly int _height;
    private readonly double _threshold;
    private readonly double[] _previous;
    private readonly int[] _lastSign;
    private readonly byte[,] _turns;
    private int _frame;

    public SignChangeAnalyzer(int width, int height, double threshold)
    {
        _width = width;
        _height = height;
        _threshold = threshold;
        _previous = new double[width * height];
        _lastSign = new int[width * height];
        _turns = new byte[History, width * height];
    }

    public unsafe DoubleMatrix ConvertFrame(PixelBufferDescriptor frame)
    {
        var result = new DoubleMatrix(_width, _height);
        var slot = _frame % History;
        for (int row = 0; row < _height && row < frame.Height; row++)
        {
            for (int col = 0; col < _width && col < frame.Width; col++)
            {
                var p = frame.Data + row * frame.Stride + col * 3;
                double luma = 0.114 * p[0] + 0.587 * p[1] + 0.299 * p[2];
                int i = col + row * _width;
                var step = luma - _previous[i];
                var sign = _frame == 0 || Math.Abs(step) < MinStep ? 0 : Math.Sign(step);
                _turns[slot, i] = (byte)(sign != 0 && _lastSign[i] != 0 && sign != _lastSign[i] ? 1 : 0);
                if (sign != 0)
                    _lastSign[i] = sign;
                _previous[i] = luma;
                int turns = 0;
                for (int k = 0; k < History; k++)
                    turns += _turns[k, i];
                result.Data[i] = 1 - Math.Pow(2, -turns / _threshold);
            }
        }
        _frame++;
        return result;
    }
}
