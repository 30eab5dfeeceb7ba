using System;
using System.Windows;
using Gardalor;

public partial class ContourOptimizer
{
    /// <summary>
    /// Moves the cell's dividing row (its Column, counted from the top of the response) to the row that parts the
    /// object's pixels (mask value objectMaskIndex) into the two most uniform colour groups above and below, searched
    /// between the head's bottom and the torso's bottom, rows far from the given one costing more.
    /// </summary>
    private unsafe void _optimizeCell(ImageData image, short[,] mask, short objectMaskIndex, ref GridCell cell)
    {
        Rect r = cell.GetBounds();
        int bytes = Math.Max(1, image.BitsPerPixel / 8);
        int top = Math.Max(0, (int)r.Top);
        int bottom = Math.Min(Math.Min(image.Size.Height, mask.GetLength(0)) - 1, (int)r.Bottom);
        int left = Math.Max(0, (int)r.Left);
        int right = Math.Min(Math.Min(image.Size.Width, mask.GetLength(1)) - 1, (int)r.Right);
        if (bottom - top < 2 || right < left)
            return;

        // Running sums down the rows: colour (B, G, R), squared colour, pixel count.
        long[] sum = new long[3], square = new long[3];
        long count = 0;
        for (int y = top; y <= bottom; y++)
        {
            for (int x = left; x <= right; x++)
            {
                if (mask[y, x] != objectMaskIndex)
                    continue;
                int i = y * image.Stride + x * bytes;
                for (int c = 0; c < 3; c++)
                {
                    long v = image.Data[i + Math.Min(c, bytes - 1)];
                    sum[c] += v;
                    square[c] += v * v;
                }
                count++;
            }
            for (int c = 0; c < 3; c++)
            {
                _hFrom[y * 3 + c] = sum[c];
                _sFrom[y * 3 + c] = square[c];
            }
            _hFromCumSum[y] = count;
        }

        int height = bottom - top;
        int expected = top + cell.Column;
        int first = top + (int)Math.Round(_ObjectHumanHeadBottom * height);
        int last = top + (int)Math.Round(_ObjectHumanTorsoBottom * height);
        int divider;
        fixed (long* h = _hFrom, s = _sFrom, n = _hFromCumSum)
            divider = _findOptimalDivider(h, s, n, top, bottom, first, last, expected, height / _FrameSizeCoeff + 1);
        cell = new GridCell(r, cell.Row, divider - top);
    }
}
