/*
 * Counts objects crossing a sampled line, using per-frame optical-flow samples taken along that
 * line. ProcessFrame adds each frame's column samples to a 30-row rolling history, along with
 * frame times and the intervals between them. Before storing a value, it zeroes it when its sign
 * disagrees with its neighbours in time. LocateCell then groups same-signed cells of the newest
 * row into signed clusters by flood fill. It counts clusters five rows back that have left the
 * four newest rows or have lasted over a second, turning each cluster's width along the line into
 * one to three people. ProcessFrame must precede LocateCell for each frame, and SetFrameSize needs
 * a nonzero size before counting.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Size = System.Windows.Size;
using Gardalor;
using Alrelin.ZalraRo.OpticalFlow;
using Alrelin.ZalraRo.OpticalFlow.Logic;

public class FlowFieldAnalyzer : IFlowAnalyzer {
    private readonly LineGridParameters _parameters;
    /// <summary>
    /// Smoothed flow, one row per frame with the oldest at row 0, and one column per sample point;
    /// the sign gives the direction of motion.
    /// </summary>
    private double[,] _flow;
    /// <summary>
    /// Unsmoothed samples in the same layout; SuppressOutliers reads a row and its two neighbours
    /// from here.
    /// </summary>
    private double[,] _rawFlow;
    /// <summary>
    /// Cluster id per flow cell: 0 for none, positive ids for positive flow, negative ids for
    /// negative flow.
    /// </summary>
    private long[,] _labels;
    private readonly DateTime[] _timestamps;
    /// <summary>
    /// Milliseconds between each frame and the one before it, aligned with _timestamps; the first
    /// entry is 0.
    /// </summary>
    private readonly double[] _intervals;
    private readonly int _columns;
    /// <summary>
    /// Number of filled rows, from 0 up to HistoryLength; once full, each new frame shifts every
    /// history down one row.
    /// </summary>
    private int _rowCount;
    /// <summary>
    /// Id counters: positive ids count up from 1, negative ids count down from -1, and neither is
    /// reused.
    /// </summary>
    private long _positiveLabel;
    private long _negativeLabel;
    private const int HistoryLength = 30;
    private const double RowWeight = 1.0;
    private const double ColumnWeight = 1.0;
    private const double NeighbourRadius = 4.0;
    private readonly int _minClusterSize;
    private readonly int _minObjectSize;
    private readonly int _lag;
    private Size _frameSize;
    private const int SmoothingRadius = 1;
    private const int ObjectSizeFactor = 3;
    private const double MinDurationMs = 1000.0;
    private const double Epsilon = 0.001;
    private double _directionScale;
    public event CountChangedHandler FrameReady;
    public int Columns {
        get {
            return _columns;
        }
    }
    private int _smoothingRadius = 1;
    private int _frameIndex = 0;
    public FlowFieldAnalyzer(LineGridParameters parameters, double directionScale) {
        _parameters = parameters;
        _columns = parameters.SampleCount;
        _flow = new double[HistoryLength, _columns];
        _rawFlow = new double[HistoryLength, _columns];
        _labels = new long[HistoryLength, _columns];
        _timestamps = new DateTime[HistoryLength];
        _intervals = new double[HistoryLength];
        _rowCount = 0;
        _positiveLabel = 0;
        _negativeLabel = 0;
        _directionScale = directionScale;
        _minClusterSize = parameters.Spacing;
        _minObjectSize = 3 * parameters.Spacing;
        // Math.Min(29, 4) is 4: the four newest rows are treated as still in progress, so clusters
        // are judged at row _rowCount - 5.
        _lag = Math.Min(30 - 1, 4);
        _frameSize = new Size();
    }
    public void SetFrameSize(int width, int height) {
        _frameSize.Width = width;
        _frameSize.Height = height;
    }
    /// <summary>
    /// Returns a filtered copy of the second-newest raw row: a value is zeroed when the sum of the
    /// rows on either side has the opposite sign, else kept. For example, neighbours 2 and 1 (sum
    /// 3) with centre -0.5 give a negative product, so -0.5 becomes 0. With fewer than three raw
    /// rows the result is all zeros.
    /// </summary>
    private double[] SuppressOutliers(double[,] history) {
        int columns = history.GetLength(1);
        double[] result = new double[columns];
        int rows = _rowCount;
        // Makes rows the index of the newest raw row in both cases: before the history fills it
        // was written at _rowCount, once full at _rowCount - 1.
        if (rows == history.GetLength(0)) rows--;
        int centre = rows - _smoothingRadius;
        if (centre >= _smoothingRadius) {
            for (int column = 0; column < columns; column++) {
                double sum = 0;
                for (int offset = -_smoothingRadius; offset <= _smoothingRadius; offset++) {
                    if (offset != 0) sum += history[centre + offset, column];
                }
                if (sum * history[centre, column] < 0) result[column] = 0; else result[column] = history[centre, column];
            }
        }
        return result;
    }
    /// <summary>
    /// The raw row goes in first so the filter can use it as the later neighbour; the filtered row,
    /// which therefore lags the input by one frame, then goes into _flow. Returns the new row
    /// count. samples must hold at least Columns values.
    /// </summary>
    public int ProcessFrame(double[] samples, DateTime time, ImageData image) {
        StoreTimestamp(time);
        UpdateInterval();
        if (_rowCount == HistoryLength) {
            ShiftRows(ref _rawFlow);
            WriteRow(_rawFlow, _rowCount - 1, samples);
        }
        else WriteRow(_rawFlow, _rowCount, samples);
        samples = SuppressOutliers(_rawFlow);
        // _flow and _labels shift only after the filter has read _rawFlow, and the shift lowers
        // _rowCount by one so the write below lands on the freed last row.
        if (_rowCount == HistoryLength) ShiftHistory();
        WriteRow(_flow, _rowCount, samples);
        _rowCount++;
        return _rowCount;
    }
    public void Subscribe(CountChangedHandler handler) {

    }
    private void ShiftHistory() {
        ShiftRows(ref _flow);
        ShiftRows(ref _labels);
        _rowCount--;
    }
    /// <summary>
    /// Treats the 2-D array as flat row-major data: moves rows 1 to 29 up one and zeroes the last
    /// row.
    /// </summary>
    private void ShiftRows<T>(ref T[,] rows) {
        Array.Copy(rows, _columns, rows, 0, _columns * (30 - 1));
        Array.Clear(rows, _columns * (30 - 1), _columns);
    }
    private void WriteRow(double[,] target, int row, double[] values) {
        // Offsets are in bytes, 8 per double.
        Buffer.BlockCopy(values, 0, target, row * _columns * 8, _columns * 8);
    }
    /// <summary>
    /// Labels the newest row and returns this frame's crossings: labels whose sign matches
    /// _parameters.Direction (positive when it is true) go in Y, the rest in X. It needs at least
    /// one row, so ProcessFrame must come first.
    /// </summary>
    public GridCell LocateCell(FlowTrackerSettings settings, int index) {
        ClearLastLabelRow();
        LabelLastRow();
        GridCell result = CountCrossings();
        _frameIndex++;
        return result;
    }
    
    private void StoreTimestamp(DateTime time) {
        if (_rowCount < HistoryLength) {
            _timestamps[_rowCount] = time;
        }
        else
        {
            // Once full, the oldest time is dropped and the new one goes last, so index i keeps
            // matching row i of the flow history.
            Array.Copy(_timestamps, 1, _timestamps, 0, 30 - 1);
            _timestamps[30 - 1] = time;
        }
    }

    private void UpdateInterval() {
        if (_rowCount == 0) _intervals[0] = 0;
        else
        {
            if (_rowCount == HistoryLength)
            {
                Array.Copy(_intervals, 1, _intervals, 0, 30 - 1);
                // StoreTimestamp has already shifted the times, so the last two entries are the
                // new and previous frames.
                _intervals[30 - 1] = GetInterval(_timestamps[30 - 1], _timestamps[30 - 2]);
            }
            else _intervals[_rowCount] = GetInterval(_timestamps[_rowCount], _timestamps[_rowCount - 1]);
        }
    }
    private double GetInterval(DateTime later, DateTime earlier) {
        return (later - earlier).TotalMilliseconds;
    }
    private void ClearLastLabelRow() {
        // Clearing the newest row lets LabelLastRow label it from scratch.
        Array.Clear(_labels, (_rowCount - 1) * _columns, _columns);
    }
    private void LabelLastRow()
    {
        for (int column = 0; column < _columns; column++)
        {
            Point cell = new Point { X = column, Y = _rowCount - 1 };
            // Cells already reached by an earlier fill in this pass are skipped.
            if (_labels[cell.Y, cell.X] == 0) FloodFill(cell);
        }
    }
    /// <summary>
    /// Gives start the first nonzero label among its connected cells, or 0. A new id is made when
    /// none was found, but only if it has at least _minClusterSize connected cells, itself included
    /// when its flow is nonzero. A breadth-first walk then writes that label onto the whole
    /// same-signed region across the history, overwriting other ids so touching clusters merge.
    /// </summary>
    private void FloodFill(Point start)
    {
        List<Point> queue = GetNeighbours(start);
        long label = FindExistingLabel(queue);
        _labels[start.Y, start.X] = label;
        // Too few neighbours: the cell keeps the found label or 0 and nothing spreads.
        if (queue.Count < _minClusterSize) return;
        if (label == 0) label = NewLabel(start);
        foreach (Point cell in queue) _labels[cell.Y, cell.X] = label;
        List<Point> visited = queue.ToList();
        while (queue.Count > 0)
        {
            Point current = queue[0];
            List<Point> neighbours = GetNeighbours(current);
            foreach (Point neighbour in neighbours)
            {
                if (!visited.Contains(neighbour))
                {
                    queue.Add(neighbour);
                    visited.Add(neighbour);
                }
                _labels[neighbour.Y, neighbour.X] = label;
            }
            // The front item is removed by value; visited keeps any cell from being queued twice.
            queue.Remove(current);
        }
    }
    private long FindExistingLabel(List<Point> cells)
    {
        if (cells == null) return 0;
        foreach (Point cell in cells)
        {
            long label = _labels[cell.Y, cell.X];
            if (label != 0) return label;

        }
        return 0;

    }
    /// <summary>
    /// Scans up to 4 rows and columns either side, clipped to filled rows and real columns. It
    /// keeps cells at distance under 4, so an offset of (0, 4) is left out while (2, 3), at about
    /// 3.6, is kept.
    /// </summary>
    private List<Point> GetNeighbours(Point cell)
    {
        List<Point> neighbours = new List<Point>();
        int rowStart = Math.Max(0, cell.Y - 4);
        for (int rowEnd = Math.Min(_rowCount, cell.Y + 4 + 1), columnStart = Math.Max(0, cell.X - 4), columnEnd = Math.Min(_columns, cell.X + 4 + 1), row = rowStart; row < rowEnd; row++) {
            for (int column = columnStart; column < columnEnd; column++) {
                if (AreConnected(cell.Y, cell.X, row, column)) neighbours.Add(new Point {
                    Y = row,
                    X = column
                });
            }
        }
        return neighbours;
    }
    private bool AreConnected(int row1, int column1, int row2, int column2)
    {
        double distance = CellDistance(row1, column1, row2, column2);
        // The product is positive only when both flows are nonzero with the same sign, so
        // zero-flow cells never join a cluster.
        return distance < 4.0 && _flow[row1, column1] * _flow[row2, column2] > 0;
    }
    private double CellDistance(int row1, int column1, int row2, int column2)
    {
        return Math.Sqrt(1.0 * Math.Pow(row1 - row2, 2.0) + 1.0 * Math.Pow(column1 - column2, 2.0));
    }
    private long NewLabel(Point cell)
    {
        long label;
        // Zero flow takes the negative branch.
        if (_flow[cell.Y, cell.X] > 0)
        {
            _positiveLabel++;
            label = _positiveLabel;
        }
        else
        {
            _negativeLabel--;
            label = _negativeLabel;
        }
        return label;
    }
    /// <summary>
    /// Checks each distinct label in row _rowCount - 5, just above the four in-progress rows.
    /// Labels covering fewer than _minObjectSize cells in the settled rows add nothing. A larger
    /// label is counted once it is absent from the last four rows. If that gives 0 and it has
    /// spanned over 1000 ms, it is counted anyway and erased from history.
    /// </summary>
    private GridCell CountCrossings()
    {
        long forward = 0;
        long backward = 0;
        if (_rowCount <= _lag) return new GridCell { X = forward, Y = backward };
        List<long> labels = GetLabelsInRow(_rowCount - 4 - 1);
        foreach (long label in labels)
        {
            bool inDirection = label > 0 == _parameters.Direction;
            int people = 0;
            if (CountCellsWithLabel(label) < _minObjectSize)
            {
            }
            else
            {
                if (HasLeft(label)) people = EstimatePeopleCount(label, inDirection);
                if (IsStale(label) && people == 0)
                {
                    people = EstimatePeopleCount(label, inDirection);
                    RemoveLabel(label);
                }
                if (inDirection)
                {
                    backward += people;
                }
                else
                {
                    forward += people;
                }
            }
        }
        return new GridCell { X = forward, Y = backward };
    }
    /// <summary>
    /// Approximates the label's duration by summing the intervals of as many rows as it occupies,
    /// taken backwards from the row just above the in-progress window. For example, 12 rows at 100
    /// ms sum to 1200 ms, which is stale.
    /// </summary>
    private bool IsStale(long label)
    {
        int rows = CountRowsWithLabel(label);
        double duration = 0.0;
        for (int row = Math.Max(_rowCount - 4 - rows, 0); row < _rowCount - 4; row++)
        {
            duration += _intervals[row];
        }
        return duration > 1000.0;
    }
    private int CountRowsWithLabel(long label)
    {
        int count = 0;
        // Only settled rows are scanned, and the break makes each row add at most one.
        for (int row = 0; row < _rowCount - 4; row++)
        {
            for (int column = 0; column < _columns; column++)
            {
                if (_labels[row, column] == label)
                {
                    count++;
                    break;
                }
            }
        }
        return count;
    }
    private void RemoveLabel(long label)
    {
        // Zeroing the flow as well as the label keeps these cells out of any later fill.
        for (int row = 0; row < _rowCount; row++)
        {
            for (int column = 0; column < _columns; column++)
            {
                if (_labels[row, column] == label)
                {
                    _labels[row, column] = 0;
                    _flow[row, column] = 0;
                }
            }
        }
    }
    /// <summary>
    /// Divides the object's size, relative to the frame, by the expected person size, which is
    /// enlarged by _directionScale for in-direction motion. The ratio is then bucketed: above 0.5
    /// is one person, above 1.8 two, above 2.5 three. For example, 2.0 gives 2 and 0.4 gives 0.
    /// </summary>
    private int EstimatePeopleCount(long label, bool inDirection)
    {
        Size objectSize = MeasureObject(label);
        // A zero frame size makes these divisions infinite or NaN, so SetFrameSize must run first.
        Size relativeSize = new Size {
            Width = objectSize.Width / _frameSize.Width,
            Height = objectSize.Height / _frameSize.Height
        };
        double measure = GeometryUtils.Measure(relativeSize, MeasureType.Max);
        double personSize = _parameters.MinDimension;
        if (inDirection) personSize *= _directionScale;
        double ratio = measure / personSize;
        int people = 0;
        if (ratio > 0.5) people = 1;
        if (ratio > 1.8) people = 2;
        if (ratio > 2.5) people = 3;
        return people;
    }
    /// <summary>
    /// Width is the label's widest span in any settled row, first to last column inclusive, times
    /// the line's pixel length per column. For example, 5 columns on a 400 px line with 40 columns
    /// gives 50. Height is fixed at 1.0. StartPoint and EndPoint are scaled by the frame size, so
    /// they are fractions of it.
    /// </summary>
    private Size MeasureObject(long label)
    {
        int rows = _rowCount - 4;
        int[] widths = new int[rows];
        for (int row = 0; row < rows; row++)
        {
            long[] rowLabels = new long[_columns];
            // Copies one row of labels, 8 bytes per long.
            Buffer.BlockCopy(_labels, row * _columns * 8, rowLabels, 0, _columns * 8);
            int first = Array.IndexOf(rowLabels, label);
            int last = Array.LastIndexOf(rowLabels, label);
            widths[row] = first != -1 ? last - first + 1 : 0;
        }
        System.Windows.Point start = new System.Windows.Point
        {
            X = _parameters.StartPoint.X * _frameSize.Width,
            Y = _parameters.StartPoint.Y * _frameSize.Height
        };
        System.Windows.Point end = new System.Windows.Point
        {
            X = _parameters.EndPoint.X * _frameSize.Width,
            Y = _parameters.EndPoint.Y * _frameSize.Height
        };
        double lineLength = GeometryUtils.Distance(start, end);
        double width = widths.Max() * lineLength / _columns;
        return new Size
        {
            Height = 1.0,
            Width = width
        };
    }
    /// <summary>
    /// True when the label is absent from the four newest rows.
    /// </summary>
    private bool HasLeft(long label)
    {
        for (int row = _rowCount - 4; row < _rowCount; row++)
        {
            for (int column = 0; column < _columns; column++)
            {
                if (_labels[row, column] == label) return false;
            }
        }
        return true;
    }
    private int CountCellsWithLabel(long label)
    {
        int count = 0;
        for (int row = 0; row < _rowCount - 4; row++)
        {
            for (int column = 0; column < _columns; column++)
            {
                if (_labels[row, column] == label) count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Distinct nonzero labels in order of first appearance; a row outside the history gives an
    /// empty list.
    /// </summary>
    private List<long> GetLabelsInRow(int row)
    {
        List<long> labels = new List<long>();
        if (row < 0 || row >= _rowCount) return labels;
        for (int column = 0; column < _columns; column++)
        {
            long label = _labels[row, column];
            if (label != 0 && !labels.Contains(label)) labels.Add(label);
        }
        return labels;
    }
}
