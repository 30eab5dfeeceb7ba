using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Преобразует данные истории объектов в путь. Производит сопоставление точек объектов со смежных кадров, 
/// близких по времени.
/// </summary>
public static class TrackMatching
{
	/// <summary>
	/// Методом Куна-Манкреса находит паросочетание с максимальной суммой весов
	/// </summary>
	/// <param name="matrix">квадратная матрица весов</param> 
	/// <returns>возвращает массив паросочетаний от точек первого множества к точкам второго множества</returns>
	public static int[] SolveAssignment(double[,] matrix)
    {
        // для каждой вершины первой и второй доли алгоритма Куна-Манкреса задаётся потенциал
        var size = matrix.GetLength(0);
        // The matrix must be square; only dimension 0 is read as the size.
        if (size == 0)
            return new int[0];

        var LX = new double[size];
        var LY = new double[size];
        var xy = new int[size];
        var yx = new int[size];
        var prev = new int[size];
        var T = new int[size];
        var q = new int[size];

        //Initialize
        for (var r = 0; r < size; r++)
        {
            // Feasible start: each row potential is that row's maximum and column potentials are
            // 0, so LX[i] + LY[j] >= matrix[i, j] holds everywhere.
            LX[r] = matrix[r, 0];
            for (var k = 0; k < size; k++)
            {
                if (matrix[r, k] > LX[r])
                    LX[r] = matrix[r, k];
            }
            LY[r] = 0;
            xy[r] = yx[r] = -1;
        }

        var matched = 0;
        while (matched < size)
        {
            // свободная вершина первой доли
            var root = 0;
            // matched < size guarantees a free row exists, so this scan stays within bounds.
            while (xy[root] != -1)
                root++;

            for (var j = 0; j < size; j++)
                prev[j] = T[j] = -1;
            prev[root] = root;

            var p = -1;
            q[0] = root;
            var s = 1;
            //
            // alternating tree
            //
            while (s > 0)
            {
                var x = q[--s];

                for (var j = 0; j < size; j++)
                {
                    // An edge is tight when its potentials sum to its weight, compared with a 1e-8
                    // tolerance because of floating-point drift.
                    if ((Math.Abs(LX[x] + LY[j] - matrix[x, j]) < 0.00000001) && (T[j] == -1))
                    {
                        if (yx[j] == -1) //augmented path found
                        {
                            p = j;
                            T[p] = x;
                            s = 0;
                            break;
                        }
                        //augmented path not found
                        T[j] = x;
                        // The row already matched to column j joins the tree and is queued, so the
                        // path can be extended through it.
                        prev[yx[j]] = j;
                        q[s++] = yx[j];
                    }
                }
            }

            if (p != -1)
            {
                //augment path
                while (true)
                {
                    // Walks back from the free column to the root, flipping matched and unmatched
                    // edges. This raises the matching size by one.
                    var t = T[p];
                    xy[t] = p;
                    yx[p] = t;
                    if (t == root)
                        break;
                    p = prev[t];
                }
                matched++;            //augmentation achived
            }
            else
            {
                // No augmenting path: d is the smallest slack between tree rows and non-tree
                // columns. Shifting potentials by d creates at least one new tight edge and keeps
                // feasibility.
                var d = double.MaxValue;

                for (var i = 0; i < size; i++)
                {
                    if (prev[i] != -1)
                    {
                        for (var j = 0; j < size; j++)
                        {
                            if (T[j] == -1)
                            {
                                var m = LX[i] + LY[j] - matrix[i, j];
                                if (m < d)
                                {
                                    d = m;
                                }
                            }
                        }
                    }
                }

                for (var i = 0; i < size; i++)
                {
                    // prev[i] != -1 marks rows in the tree and T[i] != -1 marks columns in the
                    // tree. This reuses the index i for both sides because the matrix is square.
                    if (prev[i] != -1)
                        LX[i] -= d;
                    if (T[i] != -1)
                        LY[i] += d;
                }
            }
        }
        // xy[row] gives the column matched to each row, and every entry is set.
        return xy;
    }

	/// <summary>
	/// создает матрицу расстояний между точками
	/// </summary>
	/// <param name="source">массив точек первого множества</param> 
	/// <param name="destination">массив точек второго множества</param> 
	/// <returns>возвращает матрицу расстояний между точками двух множеств</returns>
	public static double[,] BuildDistanceMatrix(Point[] source, Point[] destination)
	{
		if (source == null || destination == null || source.Length == 0 || destination.Length == 0)
		{
			throw new ArgumentException("Нулевое количество точек");
		}

        int plen = source.Length;
        int qlen = destination.Length;
		
        var matrix = new double[plen,qlen];
        for (var i = 0; i < plen; i++)
		{
			for (var j = 0; j < qlen; j++)
			{
                // Euclidean distance between the two points, taken from the Vector length of their
                // difference.
                matrix[i, j] = (destination[j] - source[i]).Length;
			}
		}
		return matrix;
	}

	/// <summary>
	/// дополнить матрицу до квадратной максимально удаленными значениями
	/// </summary>
	/// <param name="matrix">матрица расстояний</param> 
	/// <returns>дополненная матрица расстояний</returns>
	public static double[,] PadToSquare(double[,] matrix)
    {
        if (matrix == null || matrix.GetLength(0) == 0 || matrix.GetLength(1) == 0)
        {
            throw new ArgumentException("Нулевая матрица");
        }

        int p = matrix.GetLength(0);
        int q = matrix.GetLength(1);
        if (q == p)
        {
            return matrix;
        }
        else
        {
            var max = Math.Max(q,p);
            // Padding is MaxValue / (max + 1), so a sum over up to max cells cannot overflow to
            // infinity. Padded pairs are the most distant choice, so real pairs are matched first.
            double maxPositive = double.MaxValue / (max + 1);
            
            //дополнить матрицу максимальными значениями
            var negMatrix = new double[max, max];
            for (var i = 0; i < p; i++)
            {
                for (var j = 0; j < q; j++)
                {
                    negMatrix[i, j] = matrix[i, j];
                } 
            }
            // Only filler rows or filler columns are needed; the other dimension was already full.
            if (max > p)
            {
                for (var j = p; j < max; j++)
                {
                    for (int k = 0; k < q; k++)
                    {
                        negMatrix[j, k] = maxPositive;
                    }
                }
            }
            else
            {
                for (var i = 0; i < p; i++)
                {
                    for (int k = q; k < max; k++)
                    {
                        negMatrix[i, k] = maxPositive;
                    }
                }
            }
            return negMatrix;

        }

    }

    /// <summary>
    /// заполнить массив значениями -1
    /// </summary>
    /// <param name="size">размер массива</param>
    /// <returns>массив, заполненный значениями -1</returns>
    private static int[] SetMax(int size)
    {
        var matrix = new int[size];

        for (var i = 0; i < size; i++)
        {
            matrix[i] = -1;
        }
        return matrix;
    }

	/// <summary>
	/// изменяет знак на противоположный
	/// </summary>
	/// <param name="matrix">матрица чисел</param>
	/// <returns>матрица с той же размерностью но противоположными знаками</returns>
	private static double[,] ChangeMatrix(double[,] matrix)
    {
        var rows = matrix.GetLength(0);
        var columns = matrix.GetLength(1);
        var slack = new double[rows, columns];

        for (var i = 0; i < rows; i++)
        {
            for (var j = 0; j < columns; j++)
            {
                slack[i, j] = -matrix[i, j];
            }
        }
        return slack;
    }

	/// <summary>
	/// сопоставление точек
	/// </summary>
	/// <param name="source">точки первого множества</param> 
    /// <param name="destination">точки второго множества</param> 
	/// <returns>массив точек сопоставленных точек второго множества с соответствующими точками первого множества</returns>
	public static int[] MatchPoints(Point[] source, Point[] destination)
	{
		if (source == null || destination == null || source.Length == 0 || destination.Length == 0)
		{
			throw new ArgumentException("Нулевое количество точек");
		}
        int plen = source.Length;
        int qlen = destination.Length;
        //направление сопоставления от меньшего множества к большему
        int direction = 0;
        if (plen < qlen)
        {
            direction = 1;
        }
        else if (plen > qlen)
        {
            direction = 2;
        }
	    double[,] matrix = null;
 	    switch (direction)
	    {
	    case 0:
	    case 1:
            //вычисление матрицы расстояний
            matrix = BuildDistanceMatrix(source, destination);
            break;
	    case 2:
            matrix = BuildDistanceMatrix(destination, source);
            break;
	    }
        //дополнить матрицу максимально удаленными значениями если длины массивов не равны
        matrix = PadToSquare(matrix);
        // Negated so that maximum-weight assignment picks the minimum total distance.
        matrix = ChangeMatrix(matrix);
        //поиск сопоставленых точек
        var xyKuhnMunkres = SolveAssignment(matrix);
	    switch (direction)
	    {
	        case 1:
	            // Rows past plen are padding, so truncating leaves one destination index per
	            // source point. Destinations matched only to padding are left out.
	            Array.Resize(ref xyKuhnMunkres, plen);
                break;
	        case 2:
                // сопоставление шло от второго множества к первому - обратить его для точек первого множества
                var arrayMax = SetMax(plen);
                for (var x = 0; x < qlen; x++)
                {
                    arrayMax[xyKuhnMunkres[x]] = x;
                }
                xyKuhnMunkres = arrayMax;
                break;
	    }
	    return xyKuhnMunkres;
	}


	/// <summary>
	/// обрабатывает события с привязкой ко времени и пространству. Разделяет множества по времени его обработки.
	/// </summary>
	/// <typeparam name="T0">тип события</typeparam>
	/// <param name="locations">объекты событий, привязанных к пространству</param> 
	/// <param name="datetimes">отметки времени обнаружения событий</param> 
	/// <param name="timeDistanceScale">масштаб разбиения событий по группам</param> 
	/// <returns>возвращает список групп событий</returns>
	public static List<List<T0>> SplitByTimeGaps<T0>(List<T0> locations, List<DateTime> datetimes, double timeDistanceScale)
	{
		if (locations == null || locations.Count == 0)
		{
			throw new ArgumentException("Нулевое количество объектов");
		}
        int plen = locations.Count;
        if (datetimes.Count != plen)
        {
            throw new ArgumentException("Несоответствие количества объектов и времен");
        }
        
			var locationCluster = new List<List<T0>>();

        // Fewer than 3 items means at most one time gap, which is not enough to compare, so
        // everything forms one group.
        if (plen < 3) // В списке меньше трех объектов, возвращаем их одной группой
        {
            locationCluster.Add(locations);
        }
        else
        {
            // Считаем последовательности временных разностей
            var timeDiffs = new TimeSpan[plen - 1];
            for (int i = 0; i < plen - 1; i++)
            {
                timeDiffs[i] = datetimes[i + 1] - datetimes[i];
            }

            // Сперва находим максимальный и минимальный интервал разности между кадрами
            TimeSpan maxTimeDiff = TimeSpan.Zero, minTimeDiff = TimeSpan.Zero;

            // Every gap, the first one included, is used for min and max. Zero or negative gaps
            // are ignored.
            for (int i = 0; i < plen - 1; i++)
            {
                if (timeDiffs[i] > TimeSpan.Zero)
                {
                    if (minTimeDiff == TimeSpan.Zero)//инициализация
                    {
                        minTimeDiff = timeDiffs[i];
                        maxTimeDiff = minTimeDiff;
                    }
                    else if (timeDiffs[i] < minTimeDiff)
                    {
                        minTimeDiff = timeDiffs[i];
                    }
                    else if (timeDiffs[i] > maxTimeDiff)
                    {
                        maxTimeDiff = timeDiffs[i];
                    }
                }
            }

            if (maxTimeDiff == TimeSpan.Zero)
            {
                // Все кадры имеют одинаковое время, вернем их все
					locationCluster.Add(locations);
                return locationCluster;
            }

            // Если интервал между кадрами резко меняется, считаем, что группа кончилась

            // Доля интервала, которую мы используем для сравнения
            if ((minTimeDiff.TotalMilliseconds/maxTimeDiff.TotalMilliseconds) >= timeDistanceScale)
            {
					locationCluster.Add(locations);
                return locationCluster;
            }
                

            // The limit is just under min / scale. Example: min 40 ms and scale 0.5 give about 80
            // ms; a gap above it starts a new group. Despite the name, the value is in
            // milliseconds.
            double maxAllowedTimeDiffInSeconds = (minTimeDiff - TimeSpan.FromTicks(1)).TotalMilliseconds
                                                 / timeDistanceScale;

            var group = new List<T0>();
            group.Add(locations[0]);
            for (int i = 1; i <= plen; i++)
            {
                // i == plen closes the last group; otherwise a large gap before item i closes the
                // current group.
                if (i == plen || timeDiffs[i - 1].TotalMilliseconds > maxAllowedTimeDiffInSeconds)
                {
                    if (group.Count > 0)
                        locationCluster.Add(group);

                    if (i < plen)
                    {
                        group = new List<T0>();
                        group.Add(locations[i]);
                    }
                }
                else
                {
                    group.Add(locations[i]);
                }
            }
        }
        return locationCluster;
    }

    /// <summary>
    /// Соединение групп событий в треки.
    /// </summary>
    /// <typeparam name="T0">Тип события</typeparam>
    /// <param name="groups">Последовательность групп событий</param>
    /// <param name="destlocationGroups">Последовательность групп точек событий с привязкой к пространству</param>
    /// <param name="datetimes">Время каждой группы</param>
    /// <param name="scale">Допустимое отношение скорости к средней скорости трека</param>
    /// <returns>Список треков из событий</returns>
    public static List<List<T0>> ChainGroupMatches<T0>(List<List<T0>> groups,
        List<List<Point>> destlocationGroups, List<DateTime> datetimes, double scale)
	{
		int g = groups.Count;
        if (destlocationGroups.Count != g)
            throw new Exception("Несоответствие количества групп объектов и точек");

        var locationGroups = new List<List<T0>>();
		// Every item in the first group starts its own track; trackings maps each current point to
		// its track index.
		int tlen = groups[0].Count;
        var trackings = new int[tlen];
        var dists = new List<double>(new double[tlen]);
		
		for (var j = 0; j < tlen; j++)
		{
			var locationGroup = new List<T0>();
			locationGroup.Add(groups[0][j]);
			locationGroups.Add(locationGroup);
			trackings[j] = j;
		}
		var roadtempo = new List<Point>();
		var trackingstempo = new List<int>();
		for (var i = 1; i < g; i++)
		{
			if (groups[i].Count != destlocationGroups[i].Count)
            {
				throw new Exception("Несоответствие количества объектов и точек в группе #" + i);
            }
			
			var src = destlocationGroups[i - 1].ToArray();
		    var dest = destlocationGroups[i].ToArray();
            var d = groups[i].ToArray();
			// Points rejected for speed in the last step are appended to the sources, so they can
			// still be matched in this group. Their track ids are appended alongside them.
			if (roadtempo.Count > 0)
			{
				var npl = src.Length;
				var npr = roadtempo.Count;
				Array.Resize(ref src, npl + npr);
				Array.Resize(ref trackings, npl + npr);
				for (var j = 0; j < npr; j++)
				{
					src[npl + j] = roadtempo[j];
					trackings[npl + j] = trackingstempo[j];
				}
			    roadtempo.Clear();
			    trackingstempo.Clear();
			}
			// количество точек откуда
			var plen = src.Length;

			// количество точек куда
            var qlen = dest.Length;

			// получить связи откуда и куда
			var xy = MatchPoints(src, dest);
			// For each destination, the source index that took it (-1 if none) and its track id.
			var anyUsedDest = SetMax(qlen);
			var newTrackings = SetMax(qlen);
		    var timeDiff = (datetimes[i] - datetimes[i - 1]).TotalSeconds;
            if (timeDiff <= 0)
		        throw new Exception("Недопустимое значение разницы времени для группы #" + i);

			// заполнить список отсеяных
			for (var k = 0; k < plen; k++)
			{
				var qTracking = xy[k];
				// -1 means this source got only a padding partner and stays unmatched in this
				// step.
				if (qTracking < 0) continue;
                
                var tracking = trackings[k];
                // dists holds the summed step speeds per track. Dividing by the point count minus
                // 1 gives the mean speed, which is compared against scale.
                var speedTemp = (dest[qTracking] - src[k]).Length / timeDiff;
				var currentSpeed = dists[tracking];
			    var currentPatternCount = locationGroups[tracking].Count;
			    if (currentSpeed != 0 && currentPatternCount > 1)
			    {
			        currentSpeed = currentSpeed / (currentPatternCount - 1);
                    // A track with no speed history or a single point always accepts the match.
                    if (speedTemp/currentSpeed >= scale)
                    {
                        // A rejected destination gets no source here, so below it starts a new
                        // track.
                        roadtempo.Add(src[k]);//точка, которая не вошла в соответствие
                        trackingstempo.Add(tracking);
                        continue;
                    }
			    }
                //добавление новой точки в список точек трека
                locationGroups[tracking].Add(d[qTracking]);
                dists[tracking] += speedTemp;
				anyUsedDest[qTracking] = k;
				newTrackings[qTracking] = tracking;
            }
			
			// Every destination not taken by an existing track starts a new track with zero speed.
			for (var k = 0; k < qlen; k++)
			{
				if (anyUsedDest[k] >= 0) continue;
				var newTrackingKey = locationGroups.Count;
				locationGroups.Add(new List<T0>());
				dists.Add(0);
                locationGroups[newTrackingKey].Add(d[k]);
				newTrackings[k] = newTrackingKey;
			}

			// Only this step's destinations carry track ids into the next step; tracks with
			// nothing matched end here unless they were carried over above.
			trackings = newTrackings;
		}
		return locationGroups;
	}
}
