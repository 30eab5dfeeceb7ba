/*
 * Builds a weighted graph of camera channels and plan link points from a list of plans, reduces it
 * to shortest weights between every pair of channels, and answers arrival-time and travel-time
 * queries from that table. Initialize must run first. It fills the channel index map, builds the
 * full vertex matrix, runs the shortest-path pass in place, and keeps only the channel-to-channel
 * block in _channelDistances. The query methods read _channelIndexes and _channelDistances and
 * treat each weight as seconds.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;

public class CameraRouteGraph : RouteSolverBase
{
    /// <summary>
    /// Multiplies a link's distance to give the weight of the edge that joins link points of two
    /// different plans.
    /// </summary>
    public const double TransitTimeFactor = 60.0;
    public const double DefaultSpeedFactor = 4.0;
    /// <summary>
    /// Multiplied by a plan's ScaleFactor to turn coordinate distance inside that plan into edge
    /// weight; for example, ScaleFactor 2 gives 0.5 per coordinate unit.
    /// </summary>
    public const double ScaleFactorWeight = 0.25;

    /// <summary>
    /// Starting weight of every off-diagonal matrix cell. A shortest weight still at this value
    /// means there is no path, and PropagateArrivals skips such pairs.
    /// </summary>
    const double Unreachable = 1e+7;

    bool _isInitialized;                 //  Запрет на вызов интерфейса пока система не инициализирована
    SortedList<Guid, int> _channelIndexes;   //  Список каналов с описанием связей
    int _vertexCount;    //  Кол-во вершин графа
    /// <summary>
    /// Symmetric cc-by-cc table of shortest weights, indexed by the values in _channelIndexes; it
    /// stays null when Initialize got a null list.
    /// </summary>
    double[,] _channelDistances;

    /// Поиск всех кратчайших путей между канальными точками с помощью алгоритма Флойда
    private void FindShortestPaths(double[,] a)
    {
        // Only the upper triangle (g > j) is scanned, and each improvement is written to both
        // halves, which relies on the matrix being symmetric. a[j,k] can be read once per row
        // because a[k,k] is 0, so relaxing the pair (j,k) through k never changes it.
        for (int i = _vertexCount, k = 0; k < i; k++)
        {
            for (int j = 0; j < i; j++)
            {
                double v = a[j, k];
                for (int g = j + 1; g < i; g++)
                {
                    double vg = v + a[k, g];
                    if (vg < a[j, g])
                    {
                        a[g, j] = a[j, g] = vg;
                    }
                }
            }
        }
    }

    /// Запись в список каналов и распределение по индексам(каждый канал может встречаться не в одном плане)
    private void FillChannels(List<Plan> planList)
    {
        // The first pass only sizes the list capacity, and it counts every camera, duplicates
        // included.
        int counter = 0;
        if (planList != null)
        {
            foreach (Plan plan in planList)
            {
                counter += plan.cameras.Count;
            }

            _channelIndexes = new SortedList<Guid, int>(counter);
            counter = 0;
            foreach (Plan plan in planList)
            {
                foreach (PlansCamera pc in plan.cameras)
                {
                    // A channel seen again, in the same plan or a later one, keeps the index from
                    // its first appearance, so indexes run from 0 to distinct-1 in order of first
                    // appearance. For example, plans [A,B] and [B,C] give A=0, B=1, C=2.
                    if (_channelIndexes.ContainsKey(pc.channel_id) == false)
                    {
                        _channelIndexes.Add(pc.channel_id, counter++);
                    }
                }
            }
        }
    }

    /// Описание графа(каналы\связки в качестве узлов, координаты каналов - вершины, полученные через связки в планах\связки - ребра)
    private double[,] GetGraph(List<Plan> planList)
    {
        // Marks which of the current plan's cameras own vertex rows. It only grows, and the loops
        // read just the first channels.Count entries.
        bool[] fl = new bool[1];
        int cc = _channelIndexes.Count;
        int lc = 0;

        foreach (Plan plan in planList)
            lc += plan.coord_links.Count;

        // Vertices 0..cc-1 are channels; the rest are link points, laid out plan after plan in
        // list order.
        _vertexCount = cc + lc;

        double[,] graph = new double[_vertexCount, _vertexCount];
        for (int i = 0; i < _vertexCount; ++i)
        {
            for (int j = i + 1; j < _vertexCount; ++j)
            {
                // The diagonal stays 0 from array creation.
                graph[i, j] = graph[j, i] = Unreachable;
            }
        }

        // cci is the first channel vertex that the current plan introduces; cWalk is the first
        // link vertex of the current plan.
        int cci = 0, cWalk = cc;
        foreach (Plan plan in planList)
        {
            var scale = plan.ScaleFactor * ScaleFactorWeight;

            var channels = plan.cameras;
            if (channels.Count > fl.Length)
            {
                fl = new bool[channels.Count];
            }
            int lCCI = cci;
            int wcc;

            /// Проверка каналов на наличие в _channelIndexes 
            /// (те уже имеющихся ранее каналов)
            for (int i = 0; i < channels.Count; ++i)
            {
                int ci;
                // A camera is marked only when its index is the next unused one, that is, when
                // this plan is where the channel first appeared. In the [A,B],[B,C] example the
                // second plan marks only C; B belongs to the first plan and gets no edges here.
                if (_channelIndexes.TryGetValue(channels[i].channel_id, out ci) && ci == lCCI)
                {
                    fl[i] = true;
                    lCCI++;
                }
                else
                {
                    fl[i] = false;
                }
            }
            // wcc becomes cci for the next plan.
            wcc = lCCI;

            var plan_links = plan.coord_links;

            lCCI = cci;
            for (int i = 0; i < channels.Count; ++i)
            {
                if (fl[i])
                {
                    var chi = channels[i];
                    double ax = ((PlansElement)chi).abscissa;
                    double ay = ((PlansElement)chi).ordinata;
                    // Marked cameras hold consecutive indexes, so chCCI walks the vertices of the
                    // marked cameras after i.
                    int chCCI = lCCI + 1;

                    for (int j = i + 1; j < channels.Count; ++j)
					{
						if (!fl[j])
							continue;

                        var chj = channels[j];
                        // Euclidean distance in plan coordinates times scale; for example, cameras
                        // at (0,0) and (30,40) with ScaleFactor 2 give 50 × 0.5 = 25.
                        double dist = Math.Sqrt(Math.Pow((((PlansElement)chj).abscissa - ax),2.0) + Math.Pow(((PlansElement)chj).ordinata - ay,2.0)) * scale;
                        graph[chCCI, lCCI] = graph[lCCI, chCCI] = dist;
						chCCI++;
                    }
                    lCCI++;
                }
            }

            int cWalkIncrement = cWalk + plan_links.Count;
            for (int i = cWalk; i < cWalkIncrement; ++i)
            {
                var plan_link = plan_links[i - cWalk];
                double ax1 = ((PlansElement)plan_link).abscissa;
                double ay1 = ((PlansElement)plan_link).ordinata;

                // Scans only the plans before the current one, stopping at the current plan's Id,
                // and adds each earlier plan's link count to j so that j lands at the target
                // plan's first link vertex. A link that targets a later plan is joined when that
                // later plan is processed and points back. If no link with id id2 is found, no
                // edge is added.
                Guid guid = plan_link.target_plan;
                int j = cc;
                foreach (var target_plan in planList)
                {
                    if (target_plan.Id == plan.Id)
                        break;
                    if (target_plan.Id == guid)
                    {
                        var target_links = target_plan.coord_links;
                        for (int k = 0; k < target_links.Count; k++)
                        {
                            var target_link = target_links[k];
                            if (((PlansElement)target_link).id == plan_link.id2)
                            {
                                j += k;
                                // j += k moves to the matched link's own vertex.
                                graph[i, j] = graph[j, i] = plan_link.distance * TransitTimeFactor;
                                break;
                            }
                        }
                        break;
                    }
                    j += target_plan.coord_links.Count;
                }

                // Links of the same plan are joined pairwise by scaled coordinate distance.
                for (int kch = i + 1; kch < cWalkIncrement; kch++)
                {
                    var pl = plan_links[kch - cWalk];
                    var dx = ((PlansElement)pl).abscissa - ax1;
                    var dy = ((PlansElement)pl).ordinata - ay1;

                    graph[kch, i] = graph[i, kch] = Math.Sqrt(dx * dx + dy * dy) * scale;
                }

                // Each link is joined to each marked camera of the plan; sup follows the marked
                // cameras' consecutive indexes, starting at cci.
                int sup = cci;
                for (int k = 0; k < channels.Count; k++)
                {
                    if (fl[k])
                    {
                        PlansCamera camera = channels[k];

                        var dx = ((PlansElement)camera).abscissa - ax1;
                        var dy = ((PlansElement)camera).ordinata - ay1;

                        graph[sup, i] = graph[i, sup] = Math.Sqrt(dx * dx + dy * dy) * scale;
                        ++sup;
                    }
                }
            }
            cWalk = cWalkIncrement;
            cci = wcc;
        }

        return graph;
    }

    private double[,] ExtractChannelDistances(double[,] legacy_graph)
    {
        // Channel vertices come first, so the top-left cc-by-cc block holds the channel-to-channel
        // shortest weights; the diagonal stays 0.
        int cc = _channelIndexes.Count;
        double[,] Result = new double[cc, cc];
        for (int i = 0; i < cc; ++i)
        {
            for (int j = i + 1; j < cc; ++j)
            {
                double val;
                Result[j, i] = val = legacy_graph[i, j];
				Result[i, j] = val;
            }
        }

        return Result;
    }

    /// <summary>
    /// Must be called before any query. A null list leaves an empty channel map, so every channel
    /// is then unknown to the queries.
    /// </summary>
    public void Initialize(List<Plan> planList)
    {
        if (planList != null)
        {
            FillChannels(planList);
            // The order matters: GetGraph reads the map that FillChannels filled, and
            // ExtractChannelDistances expects the matrix already reduced in place.
            double[,] legacy_graph = GetGraph(planList);
            FindShortestPaths(legacy_graph);
            _channelDistances = ExtractChannelDistances(legacy_graph);
        }
        else
        {
            _channelIndexes = new SortedList<Guid, int>();
        }

        _isInitialized = true;
    }

    /// <summary>
    /// For each known input channel and each known channel, keeps the earliest input time plus the
    /// shortest weight in seconds. tmp is indexed by sorted position i, while y is the matrix
    /// index. Example: A seen at 10:00:00 and B at 10:00:30, with weights A–C 40 and B–C 20, give C
    /// the earlier of 10:00:40 and 10:00:50, which is 10:00:40. Input channels come back too, since
    /// their weight to themselves is 0.
    /// </summary>
    private SortedList<Guid, DateTime> PropagateArrivals(SortedList<Guid, DateTime> guids)
    {
        SortedList<Guid, DateTime> result = new SortedList<Guid, DateTime>(_channelIndexes.Count + guids.Count);
        DateTime[] tmp = new DateTime[_channelIndexes.Count];
        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            tmp[i] = DateTime.MaxValue;
        }

        foreach(Guid channel in guids.Keys)
        {
            int channel_id;
            if (_channelIndexes.TryGetValue(channel, out channel_id))
            {
                for (int i=0; i < _channelIndexes.Count; ++i)
                {
                    int y = _channelIndexes.Values[i];
                    double dist = _channelDistances[y, channel_id];
                    if (dist < Unreachable)
                    {
                        DateTime date = guids[channel].AddSeconds(dist);
                        if (tmp[i] > date)
							tmp[i] = date;
                    }
                }
            }
            else
            {
                // Channels not in the graph are passed through with their own time. They cannot
                // clash with the keys added below, because those all come from _channelIndexes.
                result.Add(channel, guids[channel]);
            }
        }

        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            // Channels that no input reaches stay at MaxValue and are left out.
            if (tmp[i] < DateTime.MaxValue)
            {
                result.Add(_channelIndexes.Keys[i], tmp[i]);
            }
        }
	
        return result;
    }

    /// <summary>
    /// Has no Unreachable check, so an unconnected channel gets time plus 1e7 seconds, about 115.7
    /// days. An unknown start channel returns an empty list. Otherwise every known channel appears,
    /// the start at exactly time, and tmp is indexed by matrix index.
    /// </summary>
    private SortedList<Guid, DateTime> FindArrivalTimes(Guid channel_id, DateTime time)
    {
        SortedList<Guid, DateTime> result = new SortedList<Guid, DateTime>(_channelIndexes.Count);
        DateTime[] tmp = new DateTime[_channelIndexes.Count];
        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            tmp[i] = DateTime.MaxValue;
        }

        int start_number = -1;
        if (!_channelIndexes.TryGetValue(channel_id, out start_number))
        {
			return result;	
		}
        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            int x1 = _channelIndexes.Values[i];
            if (x1 != start_number)
            {
                double dist = _channelDistances[x1, start_number];
                DateTime date = time + TimeSpan.FromSeconds(dist);

                if (date < tmp[x1])
                    tmp[x1] = date;
            }
            else
            {
                tmp[x1] = time;
            }
        }

        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            result.Add(_channelIndexes.Keys[i], tmp[_channelIndexes.Values[i]]);
        }

        return result;
    }

    /// <summary>
    /// Gives the same lookup as FindArrivalTimes, but as TimeSpan weights. The start channel gets
    /// zero, and an unknown channel_id gives an empty list.
    /// </summary>
    private SortedList<Guid, TimeSpan> ComputeTravelTimes(Guid channel_id, DateTime time)
    {
        SortedList<Guid, TimeSpan> result = new SortedList<Guid, TimeSpan>(_channelIndexes.Count);
        TimeSpan[] tmp = new TimeSpan[_channelIndexes.Count];
        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            // The starting 1000 days exceeds the Unreachable weight (1e7 s, about 115.7 days), so
            // every entry is overwritten below.
            tmp[i] = new TimeSpan(1000, 0, 0, 0);
        }

        int start_number = -1;
        if (!_channelIndexes.TryGetValue(channel_id, out start_number))
        {
			return result;	
		}
        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            int x1 = _channelIndexes.Values[i];
            if (x1 != start_number)
            {
                double dist = _channelDistances[x1, start_number];
                TimeSpan value = TimeSpan.FromSeconds(dist);
                if (value < tmp[x1])
                    tmp[x1] = value;
            }
            else
            {
                tmp[x1] = new TimeSpan(0);
            }
        }

        for (int i = 0; i < _channelIndexes.Count; ++i)
        {
            result.Add(_channelIndexes.Keys[i], tmp[_channelIndexes.Values[i]]);
        }

        return result;
    }

    /// <summary>
    /// Collapses duplicate channels to their latest time before propagating; for example, (A,
    /// 10:00) and (A, 10:05) keep A at 10:05.
    /// </summary>
    public SortedList<Guid, DateTime> PropagateArrivals(List<Tuple<Guid, DateTime>> guids)
    {
        SortedList<Guid, DateTime> list = new SortedList<Guid, DateTime>(guids.Count);
        foreach (var tuple in guids)
        {
            Guid channel = tuple.Item1;
            DateTime time = tuple.Item2;
            DateTime value;
            if (list.TryGetValue(channel, out value))
            {
                if (time > value)
                {
                    list.Remove(channel);
                    list.Add(channel, time);
                }
            }
            else
            {
                list.Add(channel, time);
            }
        }
        return PropagateArrivals(list);
    }

    public SortedList<Guid, TimeSpan> GetTravelTimes(Guid channel_id, DateTime time)
    {
        return ComputeTravelTimes(channel_id, time);
    }

}
