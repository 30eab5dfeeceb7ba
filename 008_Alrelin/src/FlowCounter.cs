using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

/// <summary>
/// Класс вычисления оптического потока (методом "Множителей")
/// </summary>
public class FlowCounter
{

    //Карта магнитуд
    private double[,] _magnitudeMap;

    //Карта направлений
    private double[,] _directionMap;

    //Карта значений меток кластеров объектов 
    private long[,] _labelMap;

    private readonly DateTime[] _frameTimes;
    private readonly double[] _frameIntervals;

    //Размер исследуемой области (= количеству сэмплов по каждому измерению карты)
    private readonly int _sampleCount;

    //Счетчик форвардов
    private int _frameCount;

    //Метки кластеров объектов (для положительных и отрицательных значений Карты магнитуд)
    private long _positiveLabel, _negativeLabel;

    //Количество временных отсчетов в модели [0..gT(=30)-1]
    private const int TimeDepth = 30; //gT

    //Значения параметров модели
    //Параметр регуляризации по гладкости
    private const double SmoothnessWeight = 1.0;
    //Параметр регуляризации по энтропии
    private const double EntropyWeight = 1.0;
    //Радиус поиска соседних точек кластера
    private const double NeighbourRadius = 4.0;

    //Минимальное количество соседних точек для создания кластера
    private readonly int _minClusterPoints;

    //Минимальное количество точек кластера для подсчёта
    private readonly int _minClusterArea;

    //Счетчик неизменяемого временного периода "прошлого" спустя сверхкритический интервал
    private readonly int _historyLag;


    //Размер изображения
    private Size _frameSize;

    //Флаг направления вращения (true - против часовой стрелки)
    private readonly bool _counterClockwise;

    //Основная линия инициирования детекции
    private readonly Point[] _mainLine;
    private readonly Size _targetSize;

    //Коррекция опорных линий
    private const int LineCorrection = 1; // Delta

    private const int MinThresholdBase = 3;

    private const int RotationLineCount = 8;

    //Счетчик точек пересечения
    private int _intersectionCount;

    //Минимальная длительность прохождения кластера, мс
    private const double MinDurationMs = 1000;


    //Линия, смещенная относительно основной по направлению движения объектов
    private readonly Point[] _forwardLine;
    //Линия, смещенная относительно основной в противоположном направлению движения объектов
    private readonly Point[] _backwardLine;

    private const double ConsistencyThreshold = 0.001;

    //Точность для BackgroundImage и коэффициент размера объекта
    private double _backgroundPrecision, _sizeFactor;

    private int _frameOffset = 1;


    /// <summary>
    /// Конфигуриование основных статических параметров оптического потока
    /// </summary>
    /// <param name="maxSamples">Maximum number of samples along the line</param>
    /// <param name="lineStart">Start point of the main line</param>
    /// <param name="lineEnd">End point of the main line</param>
    /// <param name="targetSize">Size of the target</param>
    /// <param name="counterClockwise">Rotate true counterclockwise</param>
    /// <param name="backgroundPrecision"></param>
    /// <param name="sizeFactor"></param>
    public FlowCounter(int maxSamples,
                                        Point lineStart,
                                        Point lineEnd,
                                        Size targetSize,
                                        bool counterClockwise,
                                        double backgroundPrecision,
                                        double sizeFactor)
    {
        double lineLength = LineGeometry.Distance(lineStart, lineEnd);
        double targetMinSize = Measure(targetSize, MeasureType.Min);

        // Aims for about eight samples per smallest target side; a line ten target sizes long
        // gives 80. It is clamped to between a third of maxSamples and maxSamples.
        int samples = (int)(8.0 * lineLength / targetMinSize);
        _sampleCount = Math.Max(maxSamples / 3, Math.Min(maxSamples, samples));

        _magnitudeMap = new double[TimeDepth, _sampleCount];  // Карта магнитуд
        _directionMap = new double[TimeDepth, _sampleCount];  // Карта направлений
        _labelMap = new long[TimeDepth, _sampleCount]; // Карта меток кластеров объектов

        _frameTimes = new DateTime[TimeDepth];
        _frameIntervals = new double[TimeDepth];

        _frameCount = 0;
        _positiveLabel = _negativeLabel = 0;

        _backgroundPrecision = backgroundPrecision; //BackgroundImage
        _sizeFactor = sizeFactor;

        _minClusterPoints = 8;
        _minClusterArea = 24;
        // TimeDepth / 7 is 4, so the newest four rows are treated as still in progress and cluster
        // decisions look at older rows only.
        _historyLag = Math.Min(TimeDepth - 1, TimeDepth / 7); //седьмина из 0-29, =4

        _targetSize = targetSize;
        _frameSize = new Size();
        _mainLine = LineGeometry.SampleLine(lineStart, lineEnd, _sampleCount);
        // The shift of the side lines is clamped to the range 0.02 to 0.05.
        double shift = Math.Max(Math.Min(targetMinSize / 10, 0.05), 0.02);
        double backShift = shift * -1;

        _forwardLine = LineGeometry.SampleShiftedLine(lineStart, lineEnd, _sampleCount, shift);
        _backwardLine = LineGeometry.SampleShiftedLine(lineStart, lineEnd, _sampleCount, backShift);

        _counterClockwise = counterClockwise;
        _intersectionCount = 7;
    }

    /// <summary>
    /// Вычисление оптического потока (Кадр N - Кадр N-1) и фильтрация слабых магнитуд
    /// </summary>
    /// <param name="flow"></param>
    /// <param name="forwardFlow"></param>
    /// <param name="backwardFlow"></param>
    /// <returns></returns>
    public double[] MaskConsistentFlow(double[] flow, double[] forwardFlow, double[] backwardFlow)
    {
        if (flow.Length != forwardFlow.Length || flow.Length != backwardFlow.Length)
            throw new Exception("Размеры массовов-буферов для оптического потока не совпадают");

        double[] result = new double[flow.Length];
        for (int i = 0; i < flow.Length; i++)
        {
            // A sample is kept only when the main line and both shifted lines agree in sign and
            // the products clear the threshold. Zero or opposite motion on either shifted line
            // drops it.
            bool consistent = flow[i] * forwardFlow[i] > ConsistencyThreshold && flow[i] * backwardFlow[i] > ConsistencyThreshold;
            result[i] = consistent ? flow[i] : 0.0;
        }
        return result;
    }

    /// <summary>
    /// Нахождение проекции оптического потока на противоположное пересечению линии 
    /// </summary>
    /// <param name="map"></param>
    /// <returns></returns>
    private double[] FilterOpposingFlow(double[,] map)
    {
        int width = map.GetLength(1);   // Ширина матрицы оптического потока
        double[] filtered = new double[width];         // В ней содержится был ли оптический поток в противоположном направлении
        // The filtered row lags the newest row by _frameOffset, so the row after it exists; with
        // offset 1 and row 29, the centre is 28 and its neighbours are 27 and 29.
        int row = _frameCount;       // Номер обрабатываемого потока-матрицы
        if (row == map.GetLength(0)) row -= 1;
        int center = row - _frameOffset;
        // Too few rows for a neighbour on each side, so an all-zero row is returned.
        if (center < _frameOffset)
        {
            return filtered;
        }

        for (int i = 0; i < width; i++)
        {
            double sum = 0.0;
            for (int j = -_frameOffset; j <= _frameOffset; j++)
            {
                if (j != 0) sum += map[center + j, i];
            }
            // A sample is zeroed when the surrounding rows sum to the opposite sign, so a single
            // reversed reading does not survive.
            if (sum * map[center, i] < 0)
                filtered[i] = 0;
            else
                filtered[i] = map[center, i];
        }
        return filtered;
    }

    /// <summary>
    /// Добавление нового кадра потока в карты
    /// </summary>
    /// <param name="flow"></param>
    /// <param name="time"></param>
    /// <param name="image"></param>
    public void PushFrame(double[] flow, DateTime time, Gardalor.ImageData image)
    {
        StoreFrameTime(time);
        UpdateFrameIntervals();
        if (_frameCount == TimeDepth) // Если буфер заполнен
        {
            // Сдвиг строк вверх и запись в последнюю строку
            ShiftRows(ref _directionMap);
            SetRow(_directionMap, _frameCount - 1, flow);
        }
        else SetRow(_directionMap, _frameCount, flow);  // Запись в текущую строку

        // The direction map must already hold the new row before filtering, because the filter
        // reads rows on both sides of the centre row.
        flow = FilterOpposingFlow(_directionMap);   // Фильтрация по указанному направлению
        // The magnitude and label maps shift only after filtering and before the write, so that
        // with a full buffer _frameCount drops to 29 and the new magnitude row lands in the last
        // slot.
        if (_frameCount == TimeDepth) ShiftWindow();

        SetRow(_magnitudeMap, _frameCount, flow);

        // After the window is full this always returns to TimeDepth, so the next frame shifts
        // again.
        _frameCount++;
    }

    /// <summary>
    /// Сдвиг окна принятия магнитуд по времени на новый "форвард"
    /// </summary>
    private void ShiftWindow()
    {
        ShiftRows(ref _magnitudeMap);
        ShiftRows(ref _labelMap);
        _frameCount--;
    }

    /// <summary>
    /// Сдвиг строк карты на одну вверх с очисткой последней строки
    /// </summary>
    /// <typeparam name="T0"></typeparam>
    /// <param name="map"></param>
    private void ShiftRows<T0>(ref T0[,] map)
    {
        // Shifts the whole map up one row by flat copy: 29 rows of _sampleCount cells move from
        // row 1 to row 0, then the last row is zeroed. The 29 is TimeDepth - 1, so this holds only
        // while TimeDepth stays 30.
        Array.Copy(map, _sampleCount, map, 0, _sampleCount * 29);
        Array.Clear(map, _sampleCount * 29, _sampleCount);
    }

    //Установка строки на место initCount
    private void SetRow(double[,] map, int row, double[] values)
    {
        // BlockCopy counts bytes, so 8 is the size of a double; row 2 with 100 samples starts at
        // byte 1600. The values array must hold at least _sampleCount doubles, or the copy throws.
        System.Buffer.BlockCopy(values, 0, map,
                                row * _sampleCount * 8, _sampleCount * 8);
    }

    /// <summary>
    /// Вычисление потока вдоль основной и смещённых линий
    /// </summary>
    /// <param name="image"></param>
    /// <returns></returns>
    public List<double[]> ComputeFlowSet(Gardalor.ImageData image,
                                                      Gardalor.ImageData baseImage,
                                                      int frameCount,  // FrmCount
                                                      Gardalor.Analysis.BackgroundImage background)
    {
        ProbeTrace[] mainTraces = TraceBuilder.BuildTraces(baseImage, image, _mainLine, frameCount, background, _backgroundPrecision); // Вычисление оптического потока
        double[] mainFlow = LineGeometry.ProjectFlow(mainTraces, _mainLine);  // Вычисление магнитуд
        ProbeTrace[] forwardTraces = TraceBuilder.BuildTraces(baseImage, image, _forwardLine, frameCount, background, _backgroundPrecision); // Вычисление оптического потока
        double[] forwardFlow = LineGeometry.ProjectFlow(forwardTraces, _forwardLine);  // Вычисление магнитуд

        ProbeTrace[] backwardTraces = TraceBuilder.BuildTraces(baseImage, image, _backwardLine, frameCount, background, _backgroundPrecision); // Вычисление оптического потока
        double[] backwardFlow = LineGeometry.ProjectFlow(backwardTraces, _backwardLine);  // Вычисление магнитуд

        List<double[]> flows = new List<double[]> { mainFlow, forwardFlow, backwardFlow };


        // The frame size is taken from the first image only; after that the height is non-zero and
        // it is never refreshed here.
        if (Math.Abs(_frameSize.Height) < 0.01)
        {
            _frameSize.Height = image.Size.Height;
            _frameSize.Width = image.Size.Width;
        }

        return flows;
    }

    /// <summary>
    /// Для отладки
    /// </summary>
    public double[] ComputeFlowProfile(Gardalor.ImageData image,
                                                Gardalor.ImageData baseImage,

                                                int frameCount,  // FrmCount
                                                Gardalor.Analysis.BackgroundImage background)
    {
        ProbeTrace[] mainTraces = TraceBuilder.BuildTraces(baseImage, image, _mainLine, frameCount, background, _backgroundPrecision); // Вычисление оптического потока
        _frameSize.Height = image.Size.Height;
        _frameSize.Width = image.Size.Width;
        return LineGeometry.ProjectFlow(mainTraces, _mainLine);  // Вычисление магнитуд
    }

    /// <summary>
    /// Посчитать детекции
    /// </summary>
    /// <returns></returns>
    public CrossingCounts GetCounts()
    {
        // The newest row is relabelled from scratch on each call, so labels left in it by an
        // earlier call on the same frame do not carry over.
        ClearLastLabels();

        LabelLastRow();  // Join labelled points into clusters

        // Select different count for movement directions
        CrossingCounts result = CountCrossings();

        return result;
    }

    private void StoreFrameTime(DateTime time)
    {
        if (_frameCount < TimeDepth)
        {
            _frameTimes[_frameCount] = time;
        }
        else
        {
            // The 29 and the index 29 here assume TimeDepth is 30.
            Array.Copy(_frameTimes, 1, _frameTimes, 0, 29);
            _frameTimes[29] = time;
        }
    }
    private void UpdateFrameIntervals()
    {
        if (_frameCount == 0)
            _frameIntervals[0] = 0;
        else
    if (_frameCount == TimeDepth)
        {
            Array.Copy(_frameIntervals, 1, _frameIntervals, 0, 29);
            // Once full, the times are already shifted, so slots 29 and 28 hold the newest pair.
            _frameIntervals[29] = GetIntervalMs(_frameTimes[29], _frameTimes[28]);
        }
        else _frameIntervals[_frameCount] = GetIntervalMs(_frameTimes[_frameCount], _frameTimes[_frameCount - 1]);
    }
    private double GetIntervalMs(DateTime later, DateTime earlier)
    {
        return (later - earlier).TotalMilliseconds;
    }

    /// <summary>
    /// Очистка меток последней строки
    /// </summary>
    private void ClearLastLabels()
    {
        // Assumes at least one frame has been pushed; with _frameCount 0 the start index is
        // negative and Array.Clear throws.
        Array.Clear(_labelMap, (_frameCount - 1) * _sampleCount, _sampleCount);
    }

    /// <summary>
    /// Объединение меток точек (в данный момент формируется кластер объекта)
    /// </summary>
    private void LabelLastRow()
    {
        for (int i = 0; i < _sampleCount; i++)
        {
            var point = new System.Drawing.Point
            {
                X = i,
                Y = _frameCount - 1
            };
            if (_labelMap[point.Y, point.X] == 0)
                GrowCluster(point);
        }
    }

    // start - точка, от которой идем расширяться 
    private void GrowCluster(System.Drawing.Point start)
    {
        // A point's neighbours include the point itself whenever its magnitude is non-zero,
        // because the distance is 0 and the magnitude product is positive.
        List<System.Drawing.Point> pending = GetNeighbours(start);
        // Reuses a label already present in the neighbourhood, so a cluster seen in earlier rows
        // keeps its identity as it continues into the new row.
        long label = FindExistingLabel(pending);

        // Присваиваем номер кластера для данной позиции
        _labelMap[start.Y, start.X] = label;
        // Sparse points only record the inherited label, which may be 0, and do not spread a
        // cluster.
        if (pending.Count < _minClusterPoints)
            return;

        if (label == 0)
            label = CreateLabel(start);
        // Перебираем все точки, лежащие в радиусе достаточном, для присвоения их в список точек одного кластера
        foreach (System.Drawing.Point point in pending)
            _labelMap[point.Y, point.X] = label;

        List<System.Drawing.Point> visited = pending.ToList(); // Список всех точек, вошедших в кластер

        // Далее проходимся повторно у найденной точек, ища дальнейшие смежные точки
        while (pending.Count > 0)
        {
            System.Drawing.Point current = pending[0];

            List<System.Drawing.Point> neighbours = GetNeighbours(current);

            foreach (System.Drawing.Point point in neighbours)
            {
                // The visited list stops points from being queued twice; each point is still
                // relabelled whenever it is reached.
                if (!visited.Contains(point))
                {
                    pending.Add(point);
                    visited.Add(point);
                }
                _labelMap[point.Y, point.X] = label;
            }
            pending.Remove(current);
        }
    }

    /// <summary>
    /// Первая ненулевая метка кластера среди указанных точек
    /// </summary>
    /// <param name="points"></param>
    /// <returns></returns>
    private long FindExistingLabel(List<System.Drawing.Point> points)
    {
        if (points == null)
            return 0;

        foreach (System.Drawing.Point point in points)
        {
            long label = _labelMap[point.Y, point.X];
            if (label != 0)
                return label;
        }
        return 0;
    }

    private List<System.Drawing.Point> GetNeighbours(System.Drawing.Point center)
    {
        List<System.Drawing.Point> neighbours = new List<System.Drawing.Point>();

        int rowFrom = Math.Max(0, center.Y - 4);
        // The row bound is _frameCount, so only filled rows are searched. The ±4 box matches
        // NeighbourRadius, and the strict distance test then trims its corners.
        int rowTo = Math.Min(_frameCount, center.Y + 4 + 1);
        int columnFrom = Math.Max(0, center.X - 4);
        int columnTo = Math.Min(_sampleCount, center.X + 4 + 1);

        for (int row = rowFrom; row < rowTo; row++)
            for (int column = columnFrom; column < columnTo; column++)
            {
                if (IsNeighbour(center.Y, center.X, row, column))
                    neighbours.Add(new System.Drawing.Point { Y = row, X = column });
            }
        return neighbours;
    }

    // Сравнение значения для достаточного расстояния 
    private bool IsNeighbour(int row, int column, int otherRow, int otherColumn)
    {
        double distance = GetDistance(row, column, otherRow, otherColumn);

        // Same sign is required, so positive and negative motion never join one cluster, and zero
        // cells never join any.
        return distance < NeighbourRadius
                && _magnitudeMap[row, column] * _magnitudeMap[otherRow, otherColumn] > 0;
    }

    // Евклидово расстояние между точками карты
    private double GetDistance(int row, int column, int otherRow, int otherColumn)
    {
        return Math.Sqrt(1.0 * Math.Pow(row - otherRow, 2) + 1.0 * Math.Pow(column - otherColumn, 2));
    }

    private long CreateLabel(System.Drawing.Point point)
    {
        // Positive clusters count up from 1 and the rest count down from -1, so the sign of a
        // label encodes the direction.
        if (_magnitudeMap[point.Y, point.X] > 0)
        {
            _positiveLabel++;
            return _positiveLabel;
        }
        else
        {
            _negativeLabel--;
            return _negativeLabel;
        }
    }

    /// <summary>
    /// Представление количеств пересеченний линии по кластерам
    /// </summary>
    /// <returns></returns>
    private CrossingCounts CountCrossings()
    {
        long subCount = 0;
        long posCount = 0;

        // No row is old enough yet to lie outside the recent lag window.
        if (_frameCount <= _historyLag)
            return new CrossingCounts { Negative = subCount, Positive = posCount };

        // Only clusters touching the row just past the lag window are judged, which is the newest
        // settled row.
        List<long> labels = GetRowLabels(_frameCount - _historyLag - 1);

        foreach (long label in labels)
        {
            // The label sign is mapped to a direction by the rotation flag; with _counterClockwise
            // false, negative labels count as positive crossings.
            bool positive = label > 0 == _counterClockwise;
            int count = 0;

            // Point and row counts cover only rows older than the lag window.
            if (CountClusterPoints(label) < _minClusterArea) continue;
            
            // Кластер уже не присутствует в последних строках
            if (IsAbsentInRecent(label))
                count = EstimateObjectCount(label, positive);

            // A cluster that lasts long enough but is still present is counted once and then
            // erased, so it is not counted again. A cluster that has left the line is not erased,
            // so it can be counted again while its old row stays in range.
            if (IsLongEnough(label) && count == 0)
            {
                count = EstimateObjectCount(label, positive);
                RemoveCluster(label);
            }

            if (positive == true)
                posCount += count;
            else
                subCount += count;
        }

        return new CrossingCounts { Negative = subCount, Positive = posCount };
    }

    private bool IsLongEnough(long label)
    {
        int rows = CountClusterRows(label);
        double duration = 0;
        // Sums the intervals of the last rows before the lag window, as many rows as the cluster
        // spans. This assumes those rows are contiguous.
        int startFrm = Math.Max(_frameCount - _historyLag - rows, 0);
        for (int i = startFrm; i < _frameCount - _historyLag; i++)
        {
            duration += _frameIntervals[i];
        }
        return duration > MinDurationMs;
    }

    private int CountClusterRows(long label)
    {
        int rows = 0;
        for (int i = 0; i < _frameCount - _historyLag; i++)
        {
            for (int j = 0; j < _sampleCount; j++)
            {
                if (_labelMap[i, j] == label)
                {
                    rows ++;
                    break;
                }
            }
        }
        return rows;
    }

    // Очистка карточки истории
    private void RemoveCluster(long label)
    {
        for (int i = 0; i < _frameCount; i++)
        {
            for (int j = 0; j < _sampleCount; j++)
            {
                if (_labelMap[i, j] == label)
                {
                    _labelMap[i, j] = 0; // Clear id
                    _magnitudeMap[i, j] = 0; // Clear intensity
                }
            }
        }
    }

    private int EstimateObjectCount(long label, bool positive)
    {
        Size clusterSize = GetClusterSize(label);
        double clusterMaxSize = Measure(clusterSize, MeasureType.Max);

        Size targetSize = ScaleToFrame(_targetSize);
        double targetMinSize = Measure(targetSize, MeasureType.Min);

        // Only for the positive direction is the target scaled by _sizeFactor.
        if (positive)
            targetMinSize *= _sizeFactor;

        double ratio = clusterMaxSize / targetMinSize;
        int count = 0;
        // Size buckets: more than 0.5 target sizes counts one person, more than 1.8 counts two,
        // more than 2.5 counts three. For example, a ratio of 2.0 counts two people.
        if (ratio > 0.5) count = 1;
        if (ratio > 1.8) count = 2;
        if (ratio > 2.5) count = 3;
        return count;
    }

    private Size ScaleToFrame(Size size)
    {
        // _targetSize is a fraction of the frame, and this converts it to pixels.
        return new Size
        {
            Width = size.Width * _frameSize.Width,   // AspectRatio
            Height = size.Height * _frameSize.Height // AspectRatio
        };
    }

    /// <summary>
    /// Ищем различные метрики размеров объекта (отношение ширины к высоте)
    /// </summary>
    /// <param name="size"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    private double Measure(Size size, MeasureType type)
    {
        double height = size.Height;
        double width = size.Width;
        switch (type)
        {
            case MeasureType.Min:
                return Math.Min(height, width);
            case MeasureType.Max:
                return Math.Max(height, width);
            case MeasureType.Average:
                return (height + width) / 2;
            case MeasureType.Euclid:
                return Math.Sqrt(Math.Pow(height, 2) + Math.Pow(width, 2));
            default:
                return (height + width) / 2;
        }
    }
    private enum MeasureType
    {
        Default,
        Min,
        Max,
        Average,
        Euclid
    }
    private Size GetClusterSize(long label)
    {
        int rowCount = _frameCount - _historyLag;
        int[] widths = new int[rowCount];
        for (int i = 0; i < rowCount; i++)
        {
            long[] row = new long[_sampleCount];
            // The label map is long, also 8 bytes per cell, so the same byte arithmetic copies row
            // i out into a flat array.
            System.Buffer.BlockCopy(_labelMap, i * _sampleCount * 8, row,
                                                                                                        0, _sampleCount * 8);
            int first = Array.IndexOf(row, label);
            int last = Array.LastIndexOf(row, label);

            // The width is the span between the first and last sample carrying the label, so a gap
            // inside the row is still counted in it.
            widths[i] = first != -1 ? last - first + 1 : 0;
        }

        Point lineStart = new Point
        {
            X = _mainLine[0].X * _frameSize.Width,
            Y = _mainLine[0].Y * _frameSize.Height
        };
        Point lineEnd = new Point
        {
            X = _mainLine[_mainLine.Length - 1].X * _frameSize.Width,
            Y = _mainLine[_mainLine.Length - 1].Y * _frameSize.Height
        };
        double lineLength = LineGeometry.Distance(lineStart, lineEnd);

        // The widest row, in samples, is converted to pixels along the line; 10 of 100 samples on
        // a 400 px line gives 40. Height is fixed at 1, so Measure Max returns this width whenever
        // it is at least 1.
        double max = widths.Max() * lineLength / _sampleCount;
        return new Size() { Height = 1, Width = max };
    }

    private bool IsAbsentInRecent(long label)
    {
        for (int i = _frameCount - _historyLag; i < _frameCount; i++)
        {
            for (int j = 0; j < _sampleCount; j++)
            {
                if (_labelMap[i, j] == label) return false;
            }
        }
        return true;
    }

    private int CountClusterPoints(long label)
    {
        int points = 0;

        for (int i = 0; i < _frameCount - _historyLag; i++)
        {
            for (int j = 0; j < _sampleCount; j++)
            {
                if (_labelMap[i, j] == label) points++;
            }
        }

        return points;
    }

    private List<long> GetRowLabels(int row)
    {
        List<long> labels = new List<long>();
        // A row outside the filled range yields an empty list.
        if (row < 0 || row >= _frameCount) return labels;

        for (int j = 0; j < _sampleCount; j++)
        {
            long label = _labelMap[row, j];
            if (label != 0)
            {
                if (!labels.Contains(label)) labels.Add(label);
            }
        }
        return labels;
    }
}
