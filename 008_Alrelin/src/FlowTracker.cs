/*
 * Counts people crossing a line by labelling connected blobs of same-sign motion values in the
 * rolling grid held by FlowHistory. Each Update flood-fills the newest row, which may relabel
 * older rows and merge blobs, then examines the row just above a margin of recent rows. Each large
 * enough blob there is sized against the line's HumanSize to give 0 to 3 people, added to FlowY
 * when its sign matches the line direction and to FlowX otherwise. Blobs counted through the
 * height test are erased from both the label grid and the shared history grid. SetFrameSize must
 * come before Update, as pixel sizes scale by the frame size.
 */
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;
using System.Windows.Media;
using Gardalor;
using Gardalor.Framework;
using Gardalor.Drivers;
using Gardalor.Plug.Vidix.Applied;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Core;


public class FlowTracker
{
    readonly ImageDimensions _dimensions;
    OpticalFlowProcessParams _line;
    readonly double _directionScale;

    readonly FlowHistory _history;

    readonly int _columns;
    readonly int _historyLength;
    readonly int _minNeighbours;
    readonly int _minBlobCells;
    readonly int _marginRows;

    int _rowCount;
    /// <summary>
    /// Holds one label per history cell, with rows aligned to _history.Grid; 0 means unlabelled,
    /// and a label's sign matches the sign of the values it covers.
    /// </summary>
    long[,] _labels;

    /// <summary>
    /// These counters only move away from zero and are never reset, so each new blob gets a label
    /// not used before.
    /// </summary>
    long _lastPositiveLabel;
    long _lastNegativeLabel;

    /// <summary>
    /// Both sizes stay zero until set; _objectSize keeps the last relative blob size that passed
    /// the aspect check and is reported with every result, even for frames that accepted none.
    /// </summary>
    System.Windows.Size _frameSize;
    System.Windows.Size _objectSize;
    const double HeightDivider = 1.7;

    int _frameIndex = 0;

    public FlowTracker(ImageDimensions dimensions, int columns, double directionScale, FlowHistory history)
    {
        _dimensions = dimensions;
        _history = history;
        _columns = columns;

        _historyLength = history.HistoryLength;
        _labels = new long[history.HistoryLength, _columns];

        // _rowCount starts at history.Count, so the first Update counts as filling only if its
        // rowCount is larger.
        _rowCount = history.Count;

        _lastPositiveLabel = 0;
        _lastNegativeLabel = 0;
        _directionScale = directionScale;
        _minNeighbours = 8;
        _minBlobCells = 24;
        // At most 4 bottom rows form the margin, and one row of the full history is always left; a
        // history length of 3 gives 2.
        _marginRows = Math.Min(_historyLength - 1, 4);

        _frameSize = new Size();
    }

    public void SetFrameSize(int width, int height)
    {
        _frameSize.Width = width;
        _frameSize.Height = height;
    }

    /// <summary>
    /// Expects rowCount of at least 1, as the cleared row is rowCount - 1; a growing rowCount means
    /// the history is still filling, so the new row is added at the end without a shift.
    /// </summary>
    public OpticalFlowResult Update(OpticalFlowProcessParams line, int rowCount)
    {
        _line = line;
        bool filling = rowCount > _rowCount;
        _rowCount = rowCount;

        // Once the history no longer grows, shifts the older rows up so the newest frame can go
        // in the last filled row, which is then labelled afresh.
        if (!filling)
            ImageProcessing.ShiftUp(ref _labels, _columns, _historyLength);

        ClearLastRow();
        LabelLastRow();

        _frameIndex++;

        OpticalFlowResult result = CountCrossings();
        result.FrameSize = _objectSize;

        return result;
    }

    void ClearLastRow()
    {
        // Array.Clear indexes the 2D array in row-major order, so this range is exactly row
        // rowCount - 1.
        Array.Clear(_labels, (_rowCount-1) * _columns, _columns);
    }

    void LabelLastRow()
    {
        for (int x = 0; x < _columns; x++)
        {
            var p = new System.Drawing.Point
            {
                X = x,
                Y = _rowCount - 1,
            };

            // Cells already labelled, for example by a fill seeded at an earlier column, are not
            // seeded again.
            if (_labels[p.Y, p.X] == 0)
                FloodFill(p);
        }
    }

    /// <summary>
    /// The seed takes the first label found among its neighbours, or 0, and starts a fill only with
    /// at least 8 connected cells, itself included when its value is nonzero. A seed with value 0
    /// has no neighbours and stays 0. The fill then spreads breadth-first through every connected
    /// cell in any filled row, overwriting whatever label it held, so a new row can join older
    /// blobs under one label. Only the seed is checked against the neighbour minimum.
    /// </summary>
    void FloodFill(System.Drawing.Point p)
    {
        var queue = GetNeighbours(p);
        var label = FindExistingLabel(queue);
        _labels[p.Y, p.X] = label;

        if (queue.Count < _minNeighbours)
            return;

        // Reached only when the seed's value is nonzero, so that value's sign picks the label's
        // sign.
        if (label == 0)
            label = NewLabel(p);

        foreach (var point in queue)
            _labels[point.Y, point.X] = label;

        // visited is a list, so each Contains scans every cell seen so far.
        var visited = queue.ToList();
        while (queue.Count > 0)
        {
            var point = queue[0];

            var neighbors = GetNeighbours(point);
            foreach (var neighbor in neighbors)
            {
                if (!visited.Contains(neighbor))
                {
                    queue.Add(neighbor);
                    visited.Add(neighbor);
                }

                _labels[neighbor.Y, neighbor.X] = label;
            }

            queue.Remove(point);
        }
    }

    long FindExistingLabel(List<System.Drawing.Point> points)
    {
        if (points == null) return 0;

        // The first nonzero label in list order wins, which for GetNeighbours means row by row
        // from the top-left of the window; an empty or null list gives 0.
        foreach (var point in points)
        {
            long label = _labels[point.Y, point.X];
            if (label != 0)
                return label;
        }

        return 0;
    }

    List<System.Drawing.Point> GetNeighbours(System.Drawing.Point center)
    {
        var result = new List<System.Drawing.Point>();

        // The window spans 4 rows and 4 columns on each side, clipped to the filled rows and the
        // column count; only cells AreConnected accepts are kept, the centre included.
        int rowFrom = Math.Max(0, center.Y - 4);
        int rowTo = Math.Min(_rowCount, center.Y + 4 + 1);

        int columnFrom = Math.Max(0, center.X - 4);
        int columnTo = Math.Min(_columns, center.X + 4 + 1);

        for (int r = rowFrom; r < rowTo; r++)
            for (int c = columnFrom; c < columnTo; c++)
                if (AreConnected(center.Y, center.X, r, c))
                    result.Add(new System.Drawing.Point { Y = r, X = c });

        return result;
    }

    bool AreConnected(int row1, int column1, int row2, int column2)
    {
        double distance = GeometryHelpers.Calc(column1, row1, column2, row2);

        // The product is positive only when both values are nonzero and share a sign, so zero
        // cells never connect.
        return (distance < FlowConstants.MaxDistance) &&
               (_history.Grid[row1, column1] * _history.Grid[row2, column2] > 0);
    }

    long NewLabel(System.Drawing.Point p)
    {
        // Positive values get labels 1, 2, 3 and so on; zero or negative values get -1, -2 and so
        // on.
        if (_history.Grid[p.Y, p.X] > 0)
            return ++_lastPositiveLabel;

        return --_lastNegativeLabel;
    }

    OpticalFlowResult CountCrossings()
    {
        var result = new OpticalFlowResult { FlowX = 0, FlowY = 0 };

        // Zero flows are returned until more rows than the margin are filled; after that each
        // distinct label in the row just above the margin is tested, which with 30 rows and a
        // margin of 4 is row 25.
        if (_rowCount <= _marginRows)
            return result;

        var labels = GetRowLabels(_rowCount - _marginRows - 1);
        foreach (var label in labels)
        {
            // Because a label's sign follows its values' sign, a blob counts as forward when that
            // sign agrees with the line's Direction flag.
            bool forward = (label > 0) == _line.Direction;

            int people = 0;

            // Blobs with fewer than 24 cells above the margin add nothing.
            if (CountCells(label) < _minBlobCells)
            {
            }
            else
            {
                // A blob that no longer reaches into the margin rows is counted by its size.
                if (IsOutsideMargin(label))
                    people = EstimatePeople(label, forward);

                // A blob still touching the margin, or counted as 0, is counted again if tall
                // enough and then erased from labels and grid, so that label does not turn up in
                // later frames.
                if (IsTallEnough(label) && (people == 0))
                {
                    people = EstimatePeople(label, forward);
                    RemoveLabel(label);
                }

                if (forward)
                    result.FlowY += people;
                else
                    result.FlowX += people;
            }
        }

        return result;
    }

    double EstimateHeight(long label)
    {
        int rows = CountRows(label);
        double sum = 0;
        // Sums the largest absolute value per row over as many rows as the blob spans, ending just
        // above the margin, then divides by 1.7; rows with maxima 2, 2 and 1.4 give 5.4 / 1.7,
        // about 3.18. Rows in that range without the label add 0.
        int start = Math.Max(_rowCount - _marginRows - rows, 0);
        for (int r = start; r < _rowCount - _marginRows; r++)
        {
            double magnitude = RowMaxMagnitude(label, r);

            sum += magnitude;
        }

        return sum / HeightDivider;
    }

    bool IsTallEnough(long label)
    {
        double limit;
        // The limit uses the smaller HumanSize side scaled by the matching frame side, while
        // EstimatePeople uses the larger one.
        if (_line.HumanSize.Width < _line.HumanSize.Height)
            limit = _line.HumanSize.Width * _frameSize.Width;
        else
            limit = _line.HumanSize.Height * _frameSize.Height;

        double height = EstimateHeight(label);

        return height > limit;
    }

    double RowMaxMagnitude(long label, int r)
    {
        double max = 0;
        for (int c = 0; c < _columns; c++)
        {
            if (_labels[r, c] == label)
                if (Math.Abs(_history.Grid[r, c]) > max)
                    max = Math.Abs(_history.Grid[r, c]);
        }

        return max;
    }

    int CountRows(long label)
    {
        int count = 0;
        // Counts rows above the margin that hold the label at least once; the break stops at the
        // first match in each row.
        for (int r = 0; r < _rowCount - _marginRows; r++)
        {
            for (int c = 0; c < _columns; c++)
            {
                if (_labels[r, c] == label)
                {
                    count++;
                    break;
                }
            }
        }
        return count;
    }

    void RemoveLabel(long label)
    {
        // Every filled row is cleared, margin included, and the shared history values are zeroed
        // too, so those cells can no longer connect to anything.
        for (int r = 0; r < _rowCount; r++)
        {
            for (int c = 0; c < _columns; c++)
            {
                if (_labels[r, c] == label)
                {
                    _labels[r, c] = 0;
                    _history.Grid[r, c] = 0;
                }
            }
        }
    }

    int EstimatePeople(long label, bool forward)
    {
        Size blobSize = MeasureBlob(label);
        Size relativeSize = ToRelativeSize(blobSize);
        Size pixelSize = new Size(relativeSize.Width * _frameSize.Width, relativeSize.Height * _frameSize.Height);
        // The object size is recorded only for a nonempty blob whose pixel sides differ by less
        // than a factor of 2: 30 x 50 qualifies, 20 x 50 does not.
        if ((pixelSize.Width > 0) && (pixelSize.Height > 0))
            if (Math.Max(pixelSize.Width, pixelSize.Height) / Math.Min(pixelSize.Width, pixelSize.Height) < 2)
                _objectSize = relativeSize;

        double humanSize;
        // Uses the larger HumanSize side in frame pixels, then applies directionScale to forward
        // blobs only.
        if (_line.HumanSize.Width > _line.HumanSize.Height)
            humanSize = _line.HumanSize.Width * _frameSize.Width;
        else
            humanSize = _line.HumanSize.Height * _frameSize.Height;

        if (forward)
            humanSize *= _directionScale;

        // Only the blob width is compared; with humanSize 40, widths over 20, 48 and 92 give 1, 2
        // and 3 people, so the count never exceeds 3.
        double ratio = blobSize.Width / humanSize;
        int people = 0;
        
        if (ratio > 0.5)
            people = 1;
        if (ratio > 1.2)
            people = 2;
        if (ratio > 2.3)
            people = 3;   
             
        return people;
    }

    Size ToRelativeSize(Size size)
    {
        Size s = new Size();
        // When GeometryHelpers.IsHorizontalDominant returns false, the sides swap: the blob width
        // over the image height is stored as Height, and the blob height over the image width as
        // Width.
        if (GeometryHelpers.IsHorizontalDominant(_line.StartPoint, _line.EndPoint, _dimensions.Width, _dimensions.Height))
        {
            s.Width = size.Width / _dimensions.Width;
            s.Height = size.Height / _dimensions.Height;
        }
        else
        {
            s.Height = size.Width / _dimensions.Height;
            s.Width = size.Height / _dimensions.Width;
        }

        return s;
    }

    Size MeasureBlob(long label)
    {
        // rows is at least 1 here, since CountCrossings measures only when more rows than the
        // margin are filled, so widths.Max() always has input.
        int rows = _rowCount - _marginRows;
        var widths = new int[rows];

        for (int a = 0; a < rows; a++)
        {
            var row = new long[_columns];
            
            // BlockCopy offsets are in bytes, and the 2D array is laid out row by row, so this
            // copies row a.
            Buffer.BlockCopy(
                _labels,
                a * _columns * sizeof(long),
                row, 0,
                _columns * sizeof(long));

            int first = Array.IndexOf(row, label);
            int last = Array.LastIndexOf(row, label);

            // The span counts whole cells, so a label in one column has width 1.
            widths[a] = first != -1 ? last - first + 1 : 0;
        }

        var start = new Point { X = _line.StartPoint.X * _frameSize.Width, Y = _line.StartPoint.Y * _frameSize.Height };
        var end = new Point { X = _line.EndPoint.X * _frameSize.Width, Y = _line.EndPoint.Y * _frameSize.Height };

        double lineLength = GeometryHelpers.Calc(start, end);
        // Each column stands for lineLength / columns pixels of the line; a widest span of 5
        // columns on a 160 pixel line with 20 columns gives 40.
        double width = widths.Max() * lineLength / _columns;

        // The height is the magnitude sum from EstimateHeight, not a pixel count.
        double height = EstimateHeight(label);

        return new Size { Height = height, Width = width };
    }

    bool IsOutsideMargin(long label)
    {
        // Returns false as soon as the label shows up in one of the last marginRows rows.
        for (int r = _rowCount - _marginRows; r < _rowCount; r++)
        {
            for (int c = 0; c < _columns; c++)
            {
                if (_labels[r, c] == label)
                    return false;
            }
        }

        return true;
    }

    int CountCells(long label)
    {
        int count = 0;
        // Cells in the margin rows are not counted.
        for (int r = 0; r < _rowCount - _marginRows; r++)
        {
            for (int c = 0; c < _columns; c++)
            {
                if (_labels[r, c] == label)
                    count++;
            }
        }
        return count;
    }

    List<long> GetRowLabels(int row)
    {
        var result = new List<long>();
        // Out-of-range rows give an empty list; each label is returned once, in order of its first
        // column.
        if ((row < 0) || (row >= _rowCount))
            return result;

        for (int c = 0; c < _columns; c++)
        {
            long label = _labels[row, c];
            if (label != 0)
                if (!result.Contains(label))
                    result.Add(label);
        }
        return result;
    }

    public int AddFrame(double[] flow, DateTime time, ImageData image)
    {
        return 0;
    }
}
