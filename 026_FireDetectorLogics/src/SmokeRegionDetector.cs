/*
 * Finds one smoke rectangle per frame from a motion map. Pixels above 0.001 are counted in 8x8
 * cells, and a cell becomes 1 when its count exceeds thresholdPerGrid. A counter kept across calls
 * blanks the grid until detections persist, and the bounding box of the set cells is scaled back
 * to pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public class SmokeRegionDetector : IRegionLocator
{
    private readonly double _thresholdPerGrid;
    private const double _thresholdPerPixel = 0.001;
    private const int _gridSize = 8;
    private int _quantityIterration;
    private const int _thresholdFrameForNoSmoke = 3;

    private const int _startNoSmokePoints = 10;

    public SmokeRegionDetector(double thresholdPerGrid)
    {
        _thresholdPerGrid = thresholdPerGrid;
        _quantityIterration = 0;
    }

    public List<Int32Rect> FindRegions(DoubleMatrix motions)
    {
        DoubleMatrix grid = GetBinaryFilteredGrid(motions);

        Int32Rect rect = GetRectOfGrid(grid);

        Int32Rect scaledRect = TransformRectToPixels(rect);

        return new List<Int32Rect> { scaledRect };
    }

    private DoubleMatrix GetBinaryFilteredGrid(DoubleMatrix bitmapChannels)
    {
        // The extra cell holds a partial block: a width of 644 gives 81 columns, the last covering
        // pixels 640 to 643. A width of 640 also gives 81, leaving the last column empty.
        int w = bitmapChannels.Width / _gridSize + 1;
        int h = bitmapChannels.Height / _gridSize + 1;

        DoubleMatrix grid = new DoubleMatrix(w, h);

        // суммируем пиксели по сеткам
        for (int i = 0; i < bitmapChannels.Height; i++)
        {
            for (int j = 0; j < bitmapChannels.Width; j++)
            {
                int x = j / _gridSize;
                int y = i / _gridSize;
                if (bitmapChannels.Data[j + i * bitmapChannels.Width] > _thresholdPerPixel)
                {
                    grid.Data[x + y * w]++;
                }
            }
        }

        //делаем пороговую фильтрацию
        for (int i = 0; i < grid.Data.Length; i++)
        {
            // A cell's count runs from 0 to 64, and the comparison is strict.
            grid.Data[i] = grid.Data[i] > _thresholdPerGrid ? 1 : 0;
        }

        // ложно-позитивное срабатывание

        if (grid.Data.Any(t => t > _thresholdPerPixel))
        {
            // Traced from 0, frames with hits give 1, 2 and 3, all blanked; then 4 exceeds 3 and
            // the counter jumps to 10, so the fourth consecutive hit frame is the first reported.
            // While hits continue, it stays at 10.
            _quantityIterration += 1;

            if (_quantityIterration > _thresholdFrameForNoSmoke)
            {
                _quantityIterration = _startNoSmokePoints;
            }
        }
        else
        {
            // After up to 7 frames without hits, a new hit reaches at least 4 and jumps back to
            // 10. After 8 or more, detection must build up again.
            _quantityIterration -= 1;

            if (_quantityIterration < 0)
            {
                _quantityIterration = 0;
            }
        }

        if (_quantityIterration <= _thresholdFrameForNoSmoke)
        {
            for (int i = 0; i < grid.Data.Length; i++)
            {
                grid.Data[i] = 0;

            }
        }


        return grid;
    }

    private Int32Rect GetRectOfGrid(DoubleMatrix grid)
    {
        // The extremes start past opposite edges so the first set cell sets all four. Cells at
        // column 3, row 2 and column 5, row 4 give x 3, y 2, width 3 and height 3.
        int x1 = grid.Width;
        int y1 = grid.Height;

        int x2 = 0;
        int y2 = 0;

        // ищем правую нижнюю крайнюю точку
        for (int i = 0; i < grid.Height; i++)
        {
            for (int j = 0; j < grid.Width; j++)
            {
                int ij = i * grid.Width + j;
                if (Math.Abs(grid.Data[ij]) > _thresholdPerPixel)
                {
                    if (i > y2)
                    {
                        y2 = i;
                    }

                    if (j > x2)
                    {
                        x2 = j;
                    }

                    if (i < y1)
                    {
                        y1 = i;
                    }

                    if (j < x1)
                    {
                        x1 = j;
                    }
                }
            }
        }

        Int32Rect rect = new Int32Rect();

        // Empty Int32Rect (all zero) is returned when nothing was found. A region that lies only
        // in row 0 or only in column 0 still passes this test and gives its rectangle.
        if (x1 != grid.Width && y1 != grid.Height)
        {
            int w = x2 - x1 + 1;
            int h = y2 - y1 + 1;
            rect = new Int32Rect(x1, y1, w, h);
        }

        return rect;
    }

    private Int32Rect TransformRectToPixels(Int32Rect rect)
    {
        // Scaling by 8 turns the rectangle above into 24, 16, 24, 24. A box touching the partial
        // last cell can extend up to 7 pixels beyond the image.
        return new Int32Rect(rect.X * _gridSize, rect.Y * _gridSize, rect.Width * _gridSize, rect.Height * _gridSize);
    }
}
