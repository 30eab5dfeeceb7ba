/*
 * Keeps a rolling window of the last 30 frames of per-vector optical flow. AddFrame records the
 * frame's timestamp and its gap to the previous frame, appends the raw flow to one buffer, smooths
 * a recent raw row by sign against its neighbours, and appends the smoothed row to Grid. Once 30
 * rows are held, both buffers are passed to ShiftUp and the new row is written into row 29.
 * DrawHeatmap renders Grid beneath a scaled copy of an image and saves it as a bitmap.
 */
using System;
using CommonTools.Algorithms;
using CommonTools.Algorithms.Extensions;

public class FlowHistory
{
    /// <summary>
    /// _grid holds smoothed rows and _rawFlow the unsmoothed input. Both are 30 rows by
    /// _vectorCount columns, and after AddFrame returns, row _count - 1 is the newest.
    /// </summary>
    private double[,] _grid;
    double[,] _rawFlow;
    private readonly DateTime[] _timestamps;
    private readonly double[] _timeDeltas;
    private readonly int _vectorCount;
    private int _count;

    public double[,] Grid { get { return _grid; } }
    public int Count { get { return _count; } }

    public int HistoryLength { get { return 30; } }

    public FlowHistory(int vectorCount)
    {
        _vectorCount = vectorCount;
        _grid = new double[30, _vectorCount];
        _rawFlow = new double[30, _vectorCount];
        _timestamps = new DateTime[30];
        _timeDeltas = new double[30];

        _count = 0;
    }

    /// <summary>
    /// Returns the number of rows now held: 1 on the first call, rising to 30 and staying there.
    /// StoreTimestamp must run before UpdateTimeDeltas, which reads the timestamp just stored. flow
    /// needs at least _vectorCount entries, or the block copy throws.
    /// </summary>
    public int AddFrame(double[] flow, DateTime timestamp, Gardalor.ImageData image)
    {
        StoreTimestamp(timestamp);
        UpdateTimeDeltas();

        if (_count == 30)
        {
            ImageProcessing.ShiftUp(ref _rawFlow, _vectorCount, 30);

            // -- Shift previous optical flow data
            CopyRow(_rawFlow, _count - 1, flow);
        }
        else
            CopyRow(_rawFlow, _count, flow);

        // -- Smoothing of optical flow
        flow = SmoothFlow(_rawFlow);

        // -- Array of optical flow
        if (_count == 30)
            ShiftGrid();

        // When the buffers are full, ShiftGrid has already dropped _count to 29, so this writes
        // row 29 and the increment brings the count back to 30.
        CopyRow(_grid, _count, flow);
        _count++;
        return _count;
    }

    /// <summary>
    /// Delta i is the gap in milliseconds between timestamps i and i-1. When full, the deltas shift
    /// left with the timestamps, so index 29 pairs with the newest frame. Example: stamps at 0, 40
    /// and 100 ms give deltas 0, 40 and 60.
    /// </summary>
    private void UpdateTimeDeltas()
    {
        // -- If this is the first counting array, 
        // then it fills it with zero-differences.
        if (_count == 0)
            _timeDeltas[0] = 0;
        // -- If counting sample overflows, then it is shifted.
        else if (_count == 30)
        {
            Array.Copy(_timeDeltas, 1, _timeDeltas, 0, 29);
            _timeDeltas[29] = GetMilliseconds(_timestamps[29], _timestamps[28]);
        }
        else
            _timeDeltas[_count] = GetMilliseconds(_timestamps[_count], _timestamps[_count - 1]);
    }

    /// <summary>
    /// TotalMilliseconds covers the whole gap, so a gap of 1.2 s gives 1200.
    /// </summary>
    private double GetMilliseconds(DateTime later, DateTime earlier)
    {
        return (later - earlier).TotalMilliseconds;
    }
    private void StoreTimestamp(DateTime timestamp)
    {
        // -- Store while the storage is not yet full.
        if (_count < 30)
        {
            _timestamps[_count] = timestamp;
        }
        // -- And if the storage is full, then it shifts the values to the left.
        else
        {
            Array.Copy(_timestamps, 1, _timestamps, 0, 29);
            _timestamps[29] = timestamp;
        }
    }

    private void ShiftGrid()
    {
        ImageProcessing.ShiftUp(ref _grid, _vectorCount, 30);
        _count--;
    }

    private void CopyRow(double[,] target, int row, double[] values)
    {
        Buffer.BlockCopy(values, 0, target, row * _vectorCount * sizeof(double), _vectorCount * sizeof(double));
    }

    /// <summary>
    /// Smooths row last - 1, where last is _count capped at 29, using the rows above and below it;
    /// the row below is the frame just written. A column is zeroed when the sum of its two
    /// neighbours has the opposite sign to its own value. For example, 3 with neighbours -2 and 1
    /// (sum -1) becomes 0, but 3 with neighbours 2 and -1 (sum 1) stays 3. On the first two frames
    /// row is below 1, so an all-zero row is returned.
    /// </summary>
    private double[] SmoothFlow(double[,] source)
    {
        int columns = source.GetLength(1);
        double[] result = new double[columns];
        int last = _count;
        if (last == source.GetLength(0))
            last--;

        int row = last - 1;
        if (row >= 1)
        {
            for (int column = 0; column < columns; column++)
            {
                double neighbourSum = 0;
                for (int offset = -1; offset <= 1; offset++)
                    if (offset != 0)
                        neighbourSum += source[row + offset, column];

                if (neighbourSum * source[row, column] < 0)
                    result[column] = 0;
                else
                    result[column] = source[row, column];
            }
        }
        return result;
    }
    /// <summary>
    /// Draws Grid as 2-pixel cells beneath the image, which is scaled to Grid's width with its
    /// aspect ratio kept. It then writes FlowX / FlowY in the corner and saves the bitmap under a
    /// name built from frameIndex as four digits. For a 160x120 image and 40 vectors, width is 80
    /// and imageHeight is 60.
    /// </summary>
    public void DrawHeatmap(Gardalor.ImageData image, int frameIndex, OpticalFlowResult result)
    {
        var cellSize = 2;
        var width = Grid.GetLength(1) * cellSize;
        var height = Grid.GetLength(0) * cellSize;
        var imageHeight = (int)((double)(image.Height * width) / image.Width);

        var resized = ImageResizerProvider.GetResizer().Resize(image, new System.Drawing.Size(width, imageHeight), Gardalor.IppScaleQuality.Linear);
        var bitmap = ImageConversion.ToBitmap(resized.Width, resized.Height, resized.Data, 1, height);
        var graphics = System.Drawing.Graphics.FromImage(bitmap);

        for (int row = 0; row < Grid.GetLength(0); row++)
        {
            for (int column = 0; column < Grid.GetLength(1); column++)
            {
                // Values are clamped to ±10. Negatives shade toward blue and positives toward red,
                // so 5 gives (255, 128, 128) and -10 gives pure blue.
                double value = Grid[row, column];
                if (value > 10) value = 10;
                if (value < -10) value = -10;

                System.Drawing.Color color = System.Drawing.Color.White;
                if (value < 0)
                    color = System.Drawing.Color.FromArgb(255, 255 + (int)(value * 255 / 10), 255 + (int)(value * 255 / 10), 255);

                if (value >= 0)
                    color = System.Drawing.Color.FromArgb(255, 255, 255 - (int)(value * 255 / 10), 255 - (int)(value * 255 / 10));

                using (var brush = new System.Drawing.SolidBrush(color))
                    graphics.FillRectangle(brush, column * cellSize, row * cellSize + imageHeight, cellSize, cellSize);
            }
        }

        using (var font = new System.Drawing.Font("Arial", 7))
        using (var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red))
            graphics.DrawString(result.FlowX.ToString() + " / " + result.FlowY.ToString(), font, textBrush, 1, 1);
        graphics.Dispose();
        try
        {
            bitmap.Save(string.Format(@"c:\temp\2\{0:D4}p.bmp", frameIndex));
        }
        finally
        {
            bitmap.Dispose();
        }
    }
}
