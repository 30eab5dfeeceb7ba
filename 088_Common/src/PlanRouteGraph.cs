/*
 * Models floor plans as a weighted graph of cameras and link points, runs Floyd–Warshall on it and
 * uses the camera-to-camera shortest paths, read as seconds, to predict arrival times and minimum
 * travel times between channels. Initialize must run first: FillChannels numbers each distinct
 * camera, GetGraph builds a symmetric matrix with cameras first and link points after them,
 * FloydWarshall relaxes it in place, and CreateMinPathMatrix keeps the camera block in
 * _shortestDistance. The public BuildArrivalTimes and EstimateDurations then only read _cameraData
 * and _shortestDistance.
 */
using Gardalor.Config;
using System;
using System.Collections.Generic;
using System.Linq;

internal class PlanRouteGraph : ISearchSession
{
    private const double METERS_IN_DEG = 60;
    private const double MIN_DISTANCE_OFFSET_FACTOR = 4;
    /// <summary>
    /// Multiplied by each plan's ScaleFactor to turn plan coordinate distances into edge weights.
    /// </summary>
    private const double MIN_SPEED_FACTOR = 0.25;
    /// <summary>
    /// Weight of a missing edge; sums of two INF values stay finite, and results not below INF are
    /// treated as unreachable.
    /// </summary>
    private const double INF = 1e7;
    private bool _isInitialized;

    //<Id, CellIndex>
    private SortedList<Guid, int> _cameraData;
    /// <summary>
    /// Side length of the full matrix: the distinct cameras plus every link point of every plan.
    /// </summary>
    private int _matrixDim;
    /// <summary>
    /// Shortest camera-to-camera weights, indexed by the cell indexes held in _cameraData.
    /// </summary>
    private double[,] _shortestDistance;

#region floydWarshall
    /// <summary>
    /// Relaxes the matrix in place through every intermediate vertex, updating only the upper
    /// triangle and mirroring each change, which relies on the matrix being symmetric.
    /// </summary>
    private void FloydWarshall(double[,] matrix)
    {
        for (var k = 0; k < _matrixDim; k++)
        {
            for (var i = 0; i < _matrixDim; i++)
            {
                var distanceToK = matrix[i, k];
                for (var j = i + 1; j < _matrixDim; j++)
                {
                    var tempDistance = distanceToK + matrix[k, j];
                    if (tempDistance < matrix[i, j])
                    {
                        matrix[j, i] = matrix[i, j] = tempDistance;
                    }
                }
            }
        }
    }
#endregion

    /// <summary>
    /// Gives each distinct channel a cell index in order of first appearance across plans.
    /// SortedList keeps keys ordered by Guid, so the position of a key in Keys and Values differs
    /// from its cell index.
    /// </summary>
    private void FillChannels(List<Plan> planList)
    {
        var count = 0;
        if (planList==null)
        {
            return;
        }
        // The capacity counts duplicate cameras too, so it may exceed the final number of entries.
        planList.ForEach(pl => count += pl.cameras.Count);
        
        _cameraData = new SortedList<Guid, int>(count);

        count = 0;
        foreach (var plan in planList)
        {
            foreach (var pc in plan.cameras)
            {
                if (!_cameraData.ContainsKey(pc.channel_id))
                {
                    _cameraData.Add(pc.channel_id, count);
                    count++;
                }
            }
        }
    }

    /// <summary>
    /// Builds the adjacency matrix. For plan A with cameras c1, c2 and one link, and plan B with
    /// cameras c2, c3 and one link, the result is c1 = 0, c2 = 1, c3 = 2, link points 3 and 4, and
    /// a 5 × 5 matrix; in plan B, c2 is skipped because it already has vertex 1 from plan A.
    /// </summary>
    private double[,] GetGraph(List<Plan> planList)
    {
        var points = new bool[1];
        var nCams = _cameraData.Count;
        var nLinks = 0;
        foreach (var pi in planList)
        {
            nLinks += pi.coord_links.Count;
        }
        _matrixDim = nCams + nLinks;
        var res = new double[_matrixDim, _matrixDim];
        // Off-diagonal cells start at INF; the diagonal keeps its default zero.
        for (var i = 0; i < _matrixDim; i++)
        {
            for (var j = i + 1; j < _matrixDim; j++)
            {
                res[j, i] = res[i, j] = INF;
            }
        }
        //
        // linked between in the plan
        //

        #region "Distance between link points in plan"
        var l0 = 0; // current vertex index
        // l0 is the first camera vertex of the current plan and l1 is its first link vertex.
        var l1 = nCams; // remain link points index
        foreach (var plan in planList)
        {
            var scaleFactorSpeed = plan.ScaleFactor * MIN_SPEED_FACTOR;
            var cameras = plan.cameras;
            if (cameras.Count > points.Length)
               points = new bool[cameras.Count]; 
            var l0j = l0; //current vertex index
            #region "Distance between one camera and others"
            for (var pc0 = 0; pc0 < cameras.Count; pc0++)
            {
                // FillChannels numbers cameras in this same traversal order, so a camera belongs
                // to this plan's vertices only when its cell index equals the next expected one;
                // cameras repeated from earlier plans or within the plan get false.
                if (_cameraData.TryGetValue(cameras[pc0].channel_id, out int id) && id == l0j)
                {
                    points[pc0] = true;
                    l0j++;
                }
                else
                {
                    points[pc0] = false;
                }
            }
            // First camera vertex of the next plan, applied to l0 once this plan is done.
            var nextVertices = l0j;
            #endregion
            var links = plan.coord_links;

            l0j = l0;//current vertex index
            #region "Distance between two cameras"
            for (var pc0 = 0; pc0 < cameras.Count; pc0++)
            {
                if (!points[pc0])
                {
                    continue;
                }
                var cam0 = cameras[pc0];
                var x0 = cam0.abscissa;
                var y0 = cam0.ordinata;
                // Vertex of the next active camera after pc0; it advances only over active
                // cameras, so it stays in step with the cell indexes.
                var l0js = l0j + 1;
                for (var pc1 = pc0 + 1; pc1 < cameras.Count; pc1++)
                {
                    if (!points[pc1])
                    {
                        continue;
                    }
                    var cam1 = cameras[pc1];
                    var x1 = cam1.abscissa-x0;
                    var y1 = cam1.ordinata-y0;
                    // The edge weight is the coordinate distance times ScaleFactor × 0.25; for
                    // cameras 100 units apart on a plan with ScaleFactor 2, the weight is 50.
                    res[l0js, l0j] = res[l0j, l0js] = (Math.Sqrt(x1 * x1 + y1 * y1)) *
                            scaleFactorSpeed;

                    l0js++;
                }
                l0j++;
            }
            #endregion

            //
            //Distances between camera and links and links between other links 
            //
            #region "Distances between camera and links and links between other links"
            var l1n = l1 + links.Count;
            for (var m = l1; m < l1n; m++)
            {
                var link0 = links[m - l1];
                var x0 = link0.abscissa;
                var y0 = link0.ordinata;
                var target = link0.target_plan;
                // tId walks the link vertices of earlier plans, starting at the first link vertex.
                int tId = nCams;

                #region "Find point id in other plans"
                foreach (var pl in planList)
                {
                    // Only plans before the current one are searched, so a link to a later plan is
                    // joined only when that plan's own link finds this one.
                    if (pl.Id == plan.Id)
                    {
                        break;
                    }
                    if (pl.Id == target)
                    {
                        for (var k = 0; k < pl.coord_links.Count; k++)
                        {
                            if (pl.coord_links[k].id == link0.id2)
                            {
                                // The target link's vertex is the offset of its plan's links plus
                                // its position k; the weight is the link's stored distance times
                                // METERS_IN_DEG.
                                tId += k;
                                res[tId, m] = res[m, tId] = (link0.distance) *
                                            METERS_IN_DEG;
                                break;
                            }
                        }
                        break;
                    }
                    tId += pl.coord_links.Count;
                }
                #endregion

                #region "Find distances between other link points"
                // Link points of the same plan are joined pairwise with the same scaled coordinate
                // distance as cameras.
                for (var n = m + 1; n < l1n; n++)
                {
                    var link1 = links[n - l1];
                    var x1 = link1.abscissa-x0;
                    var y1 = link1.ordinata-y0;
                    res[n, m] = res[m, n] = (Math.Sqrt(x1 * x1 + y1 * y1)) *
                                scaleFactorSpeed;
                }
                #endregion

                #region "Find distances between camera point"
                // Restarts at the plan's first camera vertex and advances only over active
                // cameras.
                tId = l0;
                for (var camI = 0; camI < cameras.Count; camI++)
                {
                    if (!points[camI])
                    {
                        continue;
                    }
                    var cam = cameras[camI];
                    var x1 = cam.abscissa-x0;
                    var y1 = cam.ordinata-y0;
                    res[tId, m] = res[m, tId] = (Math.Sqrt(x1 * x1 + y1 * y1)) *
                                scaleFactorSpeed;
                    tId++;
                }
                #endregion
            }
            #endregion
            l0 = nextVertices;
            l1 = l1n;
        }
        #endregion
        
        return res;
    }
    /// <summary>
    /// Copies the camera block, which occupies the first rows and columns, and drops the link
    /// vertices; the diagonal stays zero.
    /// </summary>
    private double[,] CreateMinPathMatrix(double[,] shortestDistance)
    {
        var numberOfCamera = _cameraData.Count;
        var graph = new double[numberOfCamera, numberOfCamera];
        
        for (var i = 0; i < numberOfCamera; i++)
        {
            for (var j = i + 1; j < numberOfCamera; j++)
            {
                graph[i, j] = graph[j, i] = shortestDistance[i, j];
            }
        }

        return graph;
    }
    public void Initialize(List<Plan> planList)
    {
        // With no plans, the camera map is empty and _shortestDistance stays unset, so every
        // channel passed in later is treated as unknown.
        if (planList != null)
        {
            FillChannels(planList);

            //
            // Prepare to shortest path search
            //
            var minPathMatrix = GetGraph(planList);
            FloydWarshall(minPathMatrix);
            _shortestDistance = CreateMinPathMatrix(minPathMatrix);
        }
        else
        {
            _cameraData = new SortedList<Guid, int>();
        }
        _isInitialized = true;
    }

    /// <summary>
    /// Turns the latest time per channel into the earliest predicted time per known channel. Each
    /// event on a known camera adds its shortest-path weight, as seconds, to every reachable
    /// camera, and the minimum is kept, while events on unknown channels pass through unchanged.
    /// For events at 10:00:00 on A and 10:00:30 on B with a weight of 60 between them, A gets
    /// 10:00:00 and B gets 10:00:30.
    /// </summary>
    private SortedList<Guid, DateTime> BuildArrivalTimes(SortedList<Guid, DateTime> eventList)
    {
        var res = new SortedList<Guid, DateTime>(_cameraData.Count + eventList.Count);
        // Indexed by position j in the sorted list, while the matrix is indexed by cell index; the
        // two are paired through Values[j].
        var nearest = new DateTime[_cameraData.Count];
        for (var i = 0; i < _cameraData.Count; i++)
        {
            nearest[i] = DateTime.MaxValue;
        }
        foreach (var ev in eventList.Keys)
        {
            if (_cameraData.TryGetValue(ev, out int ind))
            {
                for (var j = 0; j < _cameraData.Count; j++)
                {
                    var to = _cameraData.Values[j];
                    var min = _shortestDistance[to, ind];
                    if (!(min < INF))
                    {
                        continue;
                    }
                    var departureTime = eventList[ev].AddSeconds(min);
                    // An earlier prediction from another event wins.
                    if (nearest[j] <= departureTime)
                    {
                        continue;
                    }
                    nearest[j] = departureTime;
                }
            }
            else
            {
                res.Add(ev, eventList[ev]);
            }
        }

        for (var i = 0; i < _cameraData.Count; i++)
        {
            if (nearest[i] < DateTime.MaxValue)
            {
                res.Add(_cameraData.Keys[i], nearest[i]);
            }
        }

        return res;
    }
    /// <summary>
    /// Returns, for every known channel, the shortest travel time from the given camera: zero for
    /// the camera itself and the shortest weight in seconds otherwise. An unknown camera gives an
    /// empty list.
    /// </summary>
    private SortedList<Guid, TimeSpan> GetPossibleTimespans(Guid interestCamera)
    {
        var res = new SortedList<Guid, TimeSpan>(_cameraData.Count);
        var minLife = new TimeSpan[_cameraData.Count];
        for (var i = 0; i < _cameraData.Count; i++)
        {
            // Default of 1000 days; every known entry is overwritten below, and an unreachable
            // camera ends up at INF seconds, about 115.7 days.
            minLife[i] = new TimeSpan(1000, 0, 0, 0);
        }
        var fromIndex = -1;
        if (!_cameraData.TryGetValue(interestCamera, out fromIndex))
        {
            return res;
        }
        for (var i = 0; i < _cameraData.Count; i++)
        {
            var tIndex = _cameraData.Values[i];
            if (tIndex != fromIndex)
            {
                var tMin = TimeSpan.FromSeconds(_shortestDistance[tIndex, fromIndex]);
                if (tMin < minLife[tIndex])
                {
                    minLife[tIndex] = tMin;
                }
            }
            else
            {
                minLife[tIndex] = new TimeSpan(0);
            }
        }

        for (var i = 0; i < _cameraData.Count; i++)
        {
            res.Add(_cameraData.Keys[i], minLife[_cameraData.Values[i]]);
        }
        return res;
    }


    /// <summary>
    /// Keeps only the latest time for each channel before predicting; for (A, 10:00) and (A,
    /// 10:05), only 10:05 is used.
    /// </summary>
    public SortedList<Guid, DateTime> BuildArrivalTimes(List<Tuple<Guid, DateTime>> eventList)
    {
        var eventSortedList = new SortedList<Guid, DateTime>(eventList.Count);
        foreach (var @event in eventList)
        {
            var lastTime = @event.Item1;
            var currentTime = @event.Item2;
            if (eventSortedList.TryGetValue(lastTime, out var selectedTime))
            {
                if (currentTime > selectedTime)
                {
                    eventSortedList.Remove(lastTime);
                    eventSortedList.Add(lastTime, currentTime);
                }
            }
            else
            {
                eventSortedList.Add(lastTime, currentTime);
            }
        }
        return BuildArrivalTimes(eventSortedList);
    }

    /// <summary>
    /// The date is not used; the result depends only on the channel.
    /// </summary>
    public SortedList<Guid, TimeSpan> EstimateDurations(Guid firstChannel, DateTime date)
    {
        return GetPossibleTimespans(firstChannel);
    }
}
