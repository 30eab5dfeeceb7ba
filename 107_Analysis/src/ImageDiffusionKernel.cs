/*
 * Segments an image region by diffusing a stored pattern across it: the pattern's red channel
 * becomes a 0–1 prior and a per-pixel fidelity strength, and colour differences between
 * neighbouring image pixels set how freely values spread between them. Encode rescales the whole
 * image so the region matches the pattern size, calls Diffuse on that window, and scales the
 * resulting 0/1 mask back to region size. Diffuse computes edge weights, seeds the state from the
 * pattern, then runs five alternating-direction steps, each solving tridiagonal systems along
 * every row and then every column with shared scratch buffers, before thresholding.
 */
using System;
using System.Drawing;

public class ImageDiffusionKernel : Gardalor.Analysis.IImageEncoder
{
    public const int UncertainLabel = 2;

    public const int ForegroundLabel = 1;

    public const int BackgroundLabel = 0;

    /// <summary>
    /// These three weights scale the per-channel absolute differences in EdgeWeight; they sum to 1,
    /// so the combined difference of two pixels stays within 0 to 255.
    /// </summary>
    public const float RedLumaWeight = 0.3f;

    public const float GreenLumaWeight = 0.59f;

    public const float BlueLumaWeight = 0.11f;

    /// <summary>
    /// Used twice: the initial state is the pattern times this value, and after diffusion a pixel
    /// is foreground when its state reaches it, so a pattern value of 1 starts exactly at the cut.
    /// </summary>
    private const float Threshold = 0.32f;

    private const float UpperThreshold = 0.6f;

    private const float FidelityCenter = 0.45f;

    private const float FidelityGain = 4f;

    private const float LowerThreshold = 0.3f;

    private const float ForegroundProbability = 0.82f;

    private const float BackgroundProbability = 0.18f;

    /// <summary>
    /// Weight of an edge between two identical pixels, the largest weight EdgeWeight can return.
    /// </summary>
    private const float EdgeWeightScale = 4.5555553f;

    /// <summary>
    /// Diffuse shrinks the step linearly over StepCount steps: 1.3667, 1.0933, 0.82, 0.5467,
    /// 0.2733.
    /// </summary>
    private const float MaxTimeStep = 1.3666667f;

    private const float EdgeContrast = 22f;

    private const float MinEdgeWeight = 0f;

    private const int StepCount = 5;

    private readonly int _width;

    private readonly int _height;

    /// <summary>
    /// Set before each DiffusionStep and read only by ApplyFidelity.
    /// </summary>
    private float _timeStep;

    private readonly float[,] _pattern;

    /// <summary>
    /// Seeded from the pattern, rewritten by each column pass, and thresholded at the end.
    /// </summary>
    private readonly float[,] _state;

    /// <summary>
    /// Output of the row pass and input of the column pass within one step.
    /// </summary>
    private readonly float[,] _intermediate;

    private readonly float[,] _fidelity;

    /// <summary>
    /// Entry [i, j] couples rows i and i+1, hence one row fewer; the horizontal array likewise has
    /// one column fewer.
    /// </summary>
    private readonly float[,] _verticalWeights;

    private readonly float[,] _horizontalWeights;

    /// <summary>
    /// Thomas-algorithm coefficients, indexed so entry i+1 gives unknown i in terms of unknown i+1;
    /// sized for the longer side and shared by row and column passes, so concurrent calls on one
    /// instance would overwrite each other.
    /// </summary>
    private readonly float[] _sweepFactors;

    private readonly float[] _sweepValues;

    private readonly float[] _rightHandSide;

    /// <summary>
    /// All pixel data is copied out here, so the caller may dispose the bitmap afterwards; the
    /// sweeps index the second-to-last weight, so Diffuse needs width and height of at least 2.
    /// </summary>
    public ImageDiffusionKernel(Bitmap pattern)
    {
        _width = pattern.Width;
        _height = pattern.Height;
        _pattern = new float[_height, _width];
        _state = new float[_height, _width];
        _intermediate = new float[_height, _width];
        _fidelity = new float[_height, _width];
        _verticalWeights = new float[_height - 1, _width];
        _horizontalWeights = new float[_height, _width - 1];
        int length = Math.Max(_width, _height);
        _sweepFactors = new float[length];
        _sweepValues = new float[length];
        _rightHandSide = new float[length];
        LoadPattern(pattern);
    }

    private void LoadPattern(Bitmap pattern)
    {
        for (int y = 0; y < pattern.Height; y++)
        {
            for (int x = 0; x < pattern.Width; x++)
            {
                Color pixel = pattern.GetPixel(x, y);
                float value = pixel.R / 255f;
                _pattern[y, x] = value;
                float offset = value - FidelityCenter;
                // Pattern values near FidelityCenter get almost no pull back toward the pattern;
                // for example 1 gives 0.55² × 4 = 1.21, 0 gives 0.81 and 0.45 gives 0.
                _fidelity[y, x] = offset * offset * FidelityGain;
            }
        }
    }

    /// <summary>
    /// left and top locate the kernel-sized window in data, whose pixels store blue, green, red at
    /// offsets 0, 1, 2 with rows stride bytes apart; each call starts afresh from the pattern and
    /// returns width × height row-major bytes.
    /// </summary>
    public byte[] Diffuse(int left, int top, int stride, int bytesPerPixel, byte[] data)
    {
        ComputeDiffusivities(left, top, stride, bytesPerPixel, data);
        for (int i = 0; i < _height; i++)
        {
            for (int j = 0; j < _width; j++)
            {
                _state[i, j] = _pattern[i, j] * Threshold;
            }
        }

        // Counting k down makes the first step the largest.
        for (int k = StepCount; k > 0; k--)
        {
            _timeStep = MaxTimeStep * (float)k / StepCount;
            DiffusionStep();
        }

        byte[] mask = new byte[_width * _height];
        ApplyThreshold(mask);
        return mask;
    }

    /// <summary>
    /// Fills the weights in three passes: every pixel but those in the last row and column, then
    /// the last row's horizontal weights, then the last column's vertical weights; the main loop
    /// carries the right neighbour's colour forward as the next current pixel.
    /// </summary>
    private void ComputeDiffusivities(int left, int top, int stride, int bytesPerPixel, byte[] data)
    {
        for (int i = 0; i < _height - 1; i++)
        {
            int offset = (top + i) * stride + left * bytesPerPixel;
            byte red = data[offset + 2];
            byte green = data[offset + 1];
            byte blue = data[offset];
            offset += bytesPerPixel;
            int belowOffset = offset + stride;
            for (int j = 0; j < _width - 1; j++)
            {
                byte rightRed = data[offset + 2];
                byte rightGreen = data[offset + 1];
                byte rightBlue = data[offset];
                byte belowRed = data[belowOffset + 2];
                byte belowGreen = data[belowOffset + 1];
                byte belowBlue = data[belowOffset];
                _horizontalWeights[i, j] = EdgeWeight(red, green, blue, rightRed, rightGreen, rightBlue);
                _verticalWeights[i, j] = EdgeWeight(red, green, blue, belowRed, belowGreen, belowBlue);
                red = rightRed;
                green = rightGreen;
                blue = rightBlue;
                offset += bytesPerPixel;
                belowOffset += bytesPerPixel;
            }
        }

        // The last row has no row below, so only its horizontal weights are computed.
        int edgeOffset = (top + _height - 1) * stride + left * bytesPerPixel;
        for (int k = 0; k < _width - 1; k++)
        {
            byte red = data[edgeOffset + 2];
            byte green = data[edgeOffset + 1];
            byte blue = data[edgeOffset];
            edgeOffset += bytesPerPixel;
            byte rightRed = data[edgeOffset + 2];
            byte rightGreen = data[edgeOffset + 1];
            byte rightBlue = data[edgeOffset];
            _horizontalWeights[_height - 1, k] = EdgeWeight(red, green, blue, rightRed, rightGreen, rightBlue);
        }

        // The last column has no right neighbour, so only vertical weights are filled, starting
        // from the last pixel's x position.
        edgeOffset = top * stride + (left + _width - 1) * bytesPerPixel;
        int belowEdgeOffset = edgeOffset + stride;
        for (int l = 0; l < _height - 1; l++)
        {
            byte red = data[edgeOffset + 2];
            byte green = data[edgeOffset + 1];
            byte blue = data[edgeOffset];
            byte belowRed = data[belowEdgeOffset + 2];
            byte belowGreen = data[belowEdgeOffset + 1];
            byte belowBlue = data[belowEdgeOffset];
            _verticalWeights[l, _width - 1] = EdgeWeight(red, green, blue, belowRed, belowGreen, belowBlue);
            edgeOffset += stride;
            belowEdgeOffset += stride;
        }
    }

    /// <summary>
    /// For identical pixels the difference is 0 and the weight 4.5556; a difference of 11 gives
    /// 4.5556 × (1 − 121/484) = 3.4167.
    /// </summary>
    private static float EdgeWeight(byte red1, byte green1, byte blue1, byte red2, byte green2, byte blue2)
    {
        float redDifference = RedLumaWeight * Math.Abs((int)(red1 - red2));
        float greenDifference = GreenLumaWeight * Math.Abs((int)(green1 - green2));
        float blueDifference = BlueLumaWeight * Math.Abs((int)(blue1 - blue2));
        float difference = redDifference + greenDifference + blueDifference;
        // 484 is 22², so the weight reaches zero at a difference of 22 and the clamp below keeps
        // larger differences at zero, which keeps every weight non-negative for the solvers.
        float weight = EdgeWeightScale * (1f - difference * difference / 484f);
        if (weight < MinEdgeWeight)
        {
            weight = MinEdgeWeight;
        }

        return weight;
    }

    private void ApplyThreshold(byte[] mask)
    {
        for (int i = 0; i < _height; i++)
        {
            for (int j = 0; j < _width; j++)
            {
                // Pixels below the threshold keep the zero the new array starts with.
                if (_state[i, j] >= Threshold)
                {
                    mask[i * _width + j] = 1;
                }
            }
        }
    }

    /// <summary>
    /// Rows are solved implicitly along x with vertical coupling taken explicitly from _state into
    /// _intermediate, then columns implicitly along y with horizontal coupling taken from
    /// _intermediate back into _state; the column pass reads what the row pass wrote, so the order
    /// is fixed.
    /// </summary>
    private void DiffusionStep()
    {
        SolveRows();
        SolveColumns();
    }

    private void SolveRows()
    {
        for (int i = 0; i < _height; i++)
        {
            BuildRowRightHandSide(i);
            ForwardSweepRow(i);
            BackSubstituteRow(i);
        }
    }

    private void SolveColumns()
    {
        for (int i = 0; i < _width; i++)
        {
            BuildColumnRightHandSide(i);
            ForwardSweepColumn(i);
            BackSubstituteColumn(i);
        }
    }

    /// <summary>
    /// Boundary rows have only one vertical neighbour, so only that coupling term is added, giving
    /// zero flux across the image edge.
    /// </summary>
    private void BuildRowRightHandSide(int row)
    {
        float value;
        if (row == 0)
        {
            for (int i = 0; i < _width; i++)
            {
                value = ApplyFidelity(_state, row, i);
                value += _verticalWeights[row, i] * (_state[row + 1, i] - _state[row, i]);
                _rightHandSide[i] = value;
            }
        }
        else if (row == _height - 1)
        {
            for (int j = 0; j < _width; j++)
            {
                value = ApplyFidelity(_state, row, j);
                value += _verticalWeights[row - 1, j] * (_state[row - 1, j] - _state[row, j]);
                _rightHandSide[j] = value;
            }
        }
        else
        {
            for (int k = 0; k < _width; k++)
            {
                value = ApplyFidelity(_state, row, k);
                value += _verticalWeights[row - 1, k] * (_state[row - 1, k] - _state[row, k]);
                value += _verticalWeights[row, k] * (_state[row + 1, k] - _state[row, k]);
                _rightHandSide[k] = value;
            }
        }
    }

    private void BuildColumnRightHandSide(int column)
    {
        float value;
        if (column == 0)
        {
            for (int i = 0; i < _height; i++)
            {
                value = ApplyFidelity(_intermediate, i, column);
                value += _horizontalWeights[i, column] * (_intermediate[i, column + 1] - _intermediate[i, column]);
                _rightHandSide[i] = value;
            }
        }
        else if (column == _width - 1)
        {
            for (int j = 0; j < _height; j++)
            {
                value = ApplyFidelity(_intermediate, j, column);
                value += _horizontalWeights[j, column - 1] * (_intermediate[j, column - 1] - _intermediate[j, column]);
                _rightHandSide[j] = value;
            }
        }
        else
        {
            for (int k = 0; k < _height; k++)
            {
                value = ApplyFidelity(_intermediate, k, column);
                value += _horizontalWeights[k, column - 1] * (_intermediate[k, column - 1] - _intermediate[k, column]);
                value += _horizontalWeights[k, column] * (_intermediate[k, column + 1] - _intermediate[k, column]);
                _rightHandSide[k] = value;
            }
        }
    }

    /// <summary>
    /// Example: pattern 1, fidelity 1.21, state 0.32 and step 1.3667 give 0.32 + 1.3667 × 0.68 ×
    /// 1.21 ≈ 1.44, which overshoots the pattern value.
    /// </summary>
    private float ApplyFidelity(float[,] values, int row, int column)
    {
        return values[row, column] + _timeStep * (_pattern[row, column] - values[row, column]) * _fidelity[row, column];
    }

    /// <summary>
    /// Eliminates forward through the system (1 + w[i−1] + w[i]) u[i] − w[i−1] u[i−1] − w[i] u[i+1]
    /// = rhs[i], whose ends drop the missing neighbour; with non-negative weights each factor stays
    /// in [0, 1) and each denominator at least 1.
    /// </summary>
    private void ForwardSweepRow(int row)
    {
        float factor = 1f / (1f + _horizontalWeights[row, 0]);
        _sweepFactors[1] = _horizontalWeights[row, 0] * factor;
        _sweepValues[1] = _rightHandSide[0] * factor;
        for (int i = 1; i < _width - 1; i++)
        {
            factor = 1f / (1f + _horizontalWeights[row, i] + _horizontalWeights[row, i - 1] * (1f - _sweepFactors[i]));
            _sweepFactors[i + 1] = _horizontalWeights[row, i] * factor;
            _sweepValues[i + 1] = (_rightHandSide[i] + _sweepValues[i] * _horizontalWeights[row, i - 1]) * factor;
        }
    }

    /// <summary>
    /// The last unknown comes from the end equation after substituting u[n−2] = a u[n−1] + b; the
    /// loop then fills the rest backwards.
    /// </summary>
    private void BackSubstituteRow(int row)
    {
        float weight = _horizontalWeights[row, _width - 2];
        _intermediate[row, _width - 1] = (_rightHandSide[_width - 1] + weight * _sweepValues[_width - 1]) / (1f + weight * (1f - _sweepFactors[_width - 1]));
        for (int i = _width - 1; i > 0; i--)
        {
            _intermediate[row, i - 1] = _sweepFactors[i] * _intermediate[row, i] + _sweepValues[i];
        }
    }

    /// <summary>
    /// Same elimination as the row version, down a column with the vertical weights.
    /// </summary>
    private void ForwardSweepColumn(int column)
    {
        float factor = 1f / (1f + _verticalWeights[0, column]);
        _sweepFactors[1] = _verticalWeights[0, column] * factor;
        _sweepValues[1] = _rightHandSide[0] * factor;
        for (int i = 1; i < _height - 1; i++)
        {
            factor = 1f / (1f + _verticalWeights[i, column] + _verticalWeights[i - 1, column] * (1f - _sweepFactors[i]));
            _sweepFactors[i + 1] = _verticalWeights[i, column] * factor;
            _sweepValues[i + 1] = (_rightHandSide[i] + _sweepValues[i] * _verticalWeights[i - 1, column]) * factor;
        }
    }

    private void BackSubstituteColumn(int column)
    {
        float weight = _verticalWeights[_height - 2, column];
        // The column result goes into _state, ending the step.
        _state[_height - 1, column] = (_rightHandSide[_height - 1] + weight * _sweepValues[_height - 1]) / (1f + weight * (1f - _sweepFactors[_height - 1]));
        for (int i = _height - 1; i > 0; i--)
        {
            _state[i - 1, column] = _sweepFactors[i] * _state[i, column] + _sweepValues[i];
        }
    }

    public int Width
    {
        get { return _width; }
    }

    public int Height
    {
        get { return _height; }
    }

    /// <summary>
    /// Example: kernel 64×128, region 32×64 at (10, 20) in a 640×480 image gives scale 2, window
    /// origin (20, 40) and a 1280×960 resized image.
    /// </summary>
    public byte[] Encode(Gardalor.ImageData image, Rectangle region, Point[] points)
    {
        int sourceWidth = image.Size.Width;
        int sourceHeight = image.Size.Height;
        byte[] sourceData = image.Data;
        double scaleX = (double)_width / (double)region.Width;
        double scaleY = (double)_height / (double)region.Height;
        int left = (int)((double)region.Left * scaleX);
        int top = (int)((double)region.Top * scaleY);
        int scaledWidth = (int)((double)sourceWidth * scaleX);
        int scaledHeight = (int)((double)sourceHeight * scaleY);
        Gardalor.ImageData buffer = PixelBufferFactory.Create(scaledWidth, scaledHeight, 24);
        int stride = buffer.Stride;
        byte[] scaled = buffer.Data;
        // The source is read as 3 bytes per pixel with rows packed at sourceWidth × 3 bytes; the
        // resized stride comes back through stride.
        ImageResizer.Resize(sourceData, ref scaled, sourceWidth, sourceHeight, 3, sourceWidth * 3, scaledWidth, scaledHeight, ref stride, Gardalor.IppScaleQuality.Fast);
        byte[] mask = Diffuse(left, top, stride, 3, scaled);
        int width = region.Width;
        int height = region.Height;
        byte[] result = new byte[width * height];
        int resultStride = width;
        // The kernel-sized mask is resized back to region size.
        ImageResizer.Resize(mask, ref result, _width, _height, 1, _width, width, height, ref resultStride, Gardalor.IppScaleQuality.Fast);
        return result;
    }
}
