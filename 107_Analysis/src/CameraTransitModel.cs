/*
 * Builds a travel-time model between cameras placed on several plans, then uses it to spread
 * observed arrival times to every camera they can reach. Initialize must run first. It numbers
 * each distinct channel and builds one symmetric weight matrix: the first vertices are the
 * distinct cameras and the rest are the plans' coordinate links. It relaxes that matrix into
 * all-pairs shortest paths and keeps only the camera-by-camera block in cameraDistances, whose
 * weights are later added to times as seconds. With a null plan list there are no cameras, so
 * every distinct input key passes through PropagateArrivals unchanged.
 */
using System;
using System.Collections.Generic;


public class CameraTransitModel : IAnalysisProvider
{
    /// <summary>
    /// Multiplies a coordinate link's distance field when it becomes the edge weight between two
    /// plans.
    /// </summary>
    public const double SecondsPerMinute = (60);
    public const double DefaultSpeed = 4;
    /// <summary>
    /// Plan coordinates are multiplied by ScaleFactor times this factor; with the default of 4, a
    /// coordinate difference of 8 on a plan with ScaleFactor 1 becomes a weight of 2.
    /// </summary>
    public const double DistanceScale = 1.0 / DefaultSpeed;

    private bool isInitialized = false;
    /// <summary>
    /// Maps each distinct channel id to its vertex number, 0 to Count-1, in order of first
    /// appearance across plans; the loops below read its Values by position to get these numbers.
    /// </summary>
    private SortedList<Guid, int> channelIndices;
    /// <summary>
    /// Size of the full matrix built by GetGraph (cameras plus coordinate links);
    /// ComputeAllShortestPaths reads it, so GetGraph must run before it.
    /// </summary>
    private int vertexCount = 0;
    /// <summary>
    /// Shortest weights between distinct cameras, indexed by the channelIndices numbers, symmetric
    /// with a zero diagonal; stays null when Initialize gets no plans.
    /// </summary>
    private double[,] cameraDistances;
    /// <summary>
    /// Weight of a pair with no edge; PropagateArrivals treats any weight at or above it as no
    /// route.
    /// </summary>
    private const double Unreachable = 1e7;

    /// <summary>
    /// Floyd–Warshall relaxation in place, where each pass lets vertex pass be an intermediate
    /// stop. Only pairs with toVertex above fromVertex are checked, and each shorter value is
    /// written to both halves, keeping the matrix symmetric; that symmetry is why graph[fromVertex,
    /// pass] may be read below the diagonal. Example: weights 0–1 of 3 and 1–2 of 4 with 0–2
    /// Unreachable give 0–2 a weight of 7 on pass 1.
    /// </summary>
    private void ComputeAllShortestPaths(double[,] graph)
    {
        for (int numVertices = vertexCount, pass = 0; pass < numVertices; pass++)
        {
            for (int fromVertex = 0; fromVertex < numVertices; fromVertex++)
            {
                double dis1 = graph[fromVertex, pass];

                for (int toVertex = fromVertex + 1; toVertex < numVertices; toVertex++)
                {
                    double dis2 = dis1 + graph[pass, toVertex];
                    if (dis2 < graph[fromVertex, toVertex])
                    {
                        graph[toVertex, fromVertex] = graph[fromVertex, toVertex] = dis2;
                    }
                }
            }
        }
    }


    /// <summary>
    /// First counts all cameras only to size the list. It then gives each channel id the next
    /// number the first time it appears, in plan order and then camera order; a channel repeated in
    /// the same or a later plan keeps its first number. Example: plans [c1, c2] and [c2, c3] give
    /// c1=0, c2=1, c3=2.
    /// </summary>
    private void FillChannels(List<Gardalor.Config.Plan> planList)
    {
        int numberOfCameras = 0;
        if (planList != null)
        {
            foreach (Gardalor.Config.Plan plan in planList)
            {
                numberOfCameras += plan.cameras.Count;
            }
            channelIndices = new SortedList<Guid, int>(numberOfCameras);
            numberOfCameras = 0;
            foreach (Gardalor.Config.Plan plan in planList)
            {
                foreach (Gardalor.Config.PlansCamera camera in plan.cameras)
                {
                    if (!channelIndices.ContainsKey(camera.channel_id))
                    {
                        channelIndices.Add(camera.channel_id, numberOfCameras);
                        ++numberOfCameras;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the weight matrix: vertices 0 to channelIndices.Count-1 are cameras by their channel
    /// numbers, followed by the coordinate links of each plan in turn. Within a plan, the cameras
    /// first seen there and that plan's links are joined by straight-line distance times
    /// ScaleFactor/DefaultSpeed. A link is joined to its counterpart in an earlier plan by its
    /// distance field times 60. Unset pairs stay Unreachable and the diagonal keeps its default 0;
    /// requires FillChannels to have run, and sets vertexCount.
    /// </summary>
    private double[,] GetGraph(List<Gardalor.Config.Plan> planList)
    {
        // Reused across plans and grown only when a plan has more cameras than it holds; each plan
        // rewrites entries 0 to cams.Count-1 before reading them.
        bool[] isNewCamera = new bool[1];

        int numberOfDiffCams = channelIndices.Count;
        int numberOfCoordLinks = 0;
        foreach (Gardalor.Config.Plan plan in planList)
        {
            numberOfCoordLinks += plan.coord_links.Count;
        }
        vertexCount = numberOfDiffCams + numberOfCoordLinks;

        double[,] graph = new double[vertexCount, vertexCount];


        for (int i = 0; i < vertexCount; ++i)
        {
            for (int j = i + 1; j < vertexCount; ++j)
            {
                graph[j, i] = graph[i, j] = Unreachable;
            }
        }


        int cameraOffset = 0, coordLinkOffset = numberOfDiffCams;
        foreach (Gardalor.Config.Plan plan in planList)
        {
            double alpha = plan.ScaleFactor * DistanceScale;

            List<Gardalor.Config.PlansCamera> cams = plan.cameras;
            if (cams.Count > isNewCamera.Length)
            {
                isNewCamera = new bool[cams.Count];
            }
            int cameraOffsetStart = cameraOffset;
            for (int i = 0; i < cams.Count; ++i)
            {
                int id;
                // A camera is new here only when its number equals the next number expected, which
                // holds exactly at its first appearance, so a plan's new cameras have consecutive
                // numbers from cameraOffsetStart. In the FillChannels example, c2 in the second
                // plan has 1 while 2 is expected, so only c3 is new and c2 gets no edges from that
                // plan.
                if (channelIndices.TryGetValue(cams[i].channel_id, out id) && id == cameraOffset)
                {
                    isNewCamera[i] = true;
                    ++cameraOffset;
                }
                else
                {
                    isNewCamera[i] = false;
                }
            }

            // Rewinds to the plan's first number so the pair loop below walks the same consecutive
            // numbers again; cameraOffsetNext restores the position after the plan.
            int cameraOffsetNext = cameraOffset;
            cameraOffset = cameraOffsetStart;

            List<Gardalor.Config.PlansCoordLink> coordLinks = plan.coord_links;

            for (int i = 0; i < cams.Count; ++i)
            {
                if (isNewCamera[i])
                {
                    Gardalor.Config.PlansCamera cam = cams[i];
                    double abscissaCam = cam.abscissa;
                    double ordinataCam = cam.ordinata;

                    // Advances only on new cameras, so it stays equal to the vertex number of
                    // cams[j].
                    int cameraOffsetInner = cameraOffset + 1;
                    for (int j = i + 1; j < cams.Count; ++j)
                    {
                        if (isNewCamera[j])
                        {
                            Gardalor.Config.PlansCamera otherCam = cams[j];
                            double abscissaDiff = otherCam.abscissa - abscissaCam;
                            double ordinataDiff = otherCam.ordinata - ordinataCam;

                            graph[cameraOffsetInner, cameraOffset] = graph[cameraOffset, cameraOffsetInner] = Math.Sqrt(abscissaDiff * abscissaDiff + ordinataDiff * ordinataDiff) * alpha;

                            ++cameraOffsetInner;
                        }
                    }

                    ++cameraOffset;
                }
            }

            int coordLinkOffsetNext = coordLinkOffset + coordLinks.Count;
            // i is the vertex of the link coordLinks[i - coordLinkOffset].
            for (int i = coordLinkOffset; i < coordLinkOffsetNext; ++i)
            {
                Gardalor.Config.PlansCoordLink coordLink = coordLinks[i - coordLinkOffset];
                double abscissaLink = coordLink.abscissa;
                double ordinataLink = coordLink.ordinata;

                Guid linkedPlan = coordLink.target_plan;
                // Walks the plans before this one, adding each one's link count to offset, to find
                // the vertex of the target plan's link whose id equals id2. The walk stops at the
                // current plan, so a link that targets a later plan sets nothing from its own
                // side; that edge exists only if the later plan has a link pointing back. If no
                // link matches, nothing is set.
                int offset = numberOfDiffCams;
                foreach (Gardalor.Config.Plan planInner in planList)
                {
                    if (planInner.Id == plan.Id)
                    {
                        break;
                    }
                    else if (planInner.Id == linkedPlan)
                    {
                        for (int j = 0; j < planInner.coord_links.Count; ++j)
                        {
                            if (planInner.coord_links[j].id == coordLink.id2)
                            {
                                offset += j;
                                graph[offset, i] = graph[i, offset] = coordLink.distance * SecondsPerMinute;
                                break;
                            }
                        }
                        break;
                    }
                    offset += planInner.coord_links.Count;
                }

                // Joins this link to the plan's later links; earlier links were joined on their
                // own turn.
                for (int j = i + 1; j < coordLinkOffsetNext; ++j)
                {
                    Gardalor.Config.PlansCoordLink otherLink = coordLinks[j - coordLinkOffset];
                    double abscissaDiff = otherLink.abscissa - abscissaLink;
                    double ordinataDiff = otherLink.ordinata - ordinataLink;

                    graph[j, i] = graph[i, j] = Math.Sqrt(abscissaDiff * abscissaDiff + ordinataDiff * ordinataDiff) * alpha;
                }

                // Restarts at the plan's first camera number and advances only on new cameras,
                // matching the numbering above.
                int cameraIndex = cameraOffsetStart;
                for (int j = 0; j < cams.Count; ++j)
                {
                    if (isNewCamera[j])
                    {
                        Gardalor.Config.PlansCamera cam = cams[j];
                        double abscissaDiff = cam.abscissa - abscissaLink;
                        double ordinataDiff = cam.ordinata - ordinataLink;

                        graph[i, cameraIndex] = graph[cameraIndex, i] = Math.Sqrt(abscissaDiff * abscissaDiff + ordinataDiff * ordinataDiff) * alpha;

                        ++cameraIndex;
                    }
                }
            }

            coordLinkOffset = coordLinkOffsetNext;
            cameraOffset = cameraOffsetNext;
        }

        return graph;
    }

    /// <summary>
    /// Cameras hold the lowest vertex numbers, so the camera-to-camera shortest weights are the
    /// top-left block of the relaxed matrix; the copy's diagonal stays 0.
    /// </summary>
    private double[,] CopyCameraSection(double[,] graph)
    {
        int numDiffCams = channelIndices.Count;
        double[,] graphCameraSection = new double[numDiffCams, numDiffCams];

        for (int i = 0; i < numDiffCams; ++i)
        {
            for (int j = i + 1; j < numDiffCams; ++j)
            {
                graphCameraSection[j, i] = graphCameraSection[i, j] = graph[i, j];
            }
        }

        return graphCameraSection;
    }

    /// <summary>
    /// The calls must stay in this order: GetGraph reads channelIndices, ComputeAllShortestPaths
    /// reads the vertexCount that GetGraph sets, and the copy needs the relaxed matrix. Calling it
    /// again with a list rebuilds all of them.
    /// </summary>
    public void Initialize(List<Gardalor.Config.Plan> planList)
    {
        if (planList != null)
        {
            FillChannels(planList);
            double[,] graph = GetGraph(planList);
            ComputeAllShortestPaths(graph);
            cameraDistances = CopyCameraSection(graph);
        }
        else
        {
            // With no plans, the empty index makes every method loop over zero cameras, so
            // cameraDistances is never read.
            channelIndices = new SortedList<Guid, int>();
        }
        isInitialized = true;
    }

    /// <summary>
    /// For each input key that is a known camera, every camera's arrival becomes the earliest of
    /// input time plus shortest weight in seconds, and a camera's own input counts with weight 0.
    /// Keys that are not cameras are copied unchanged, and cameras that no input reaches are left
    /// out. Example: A at 10:00:00 and B at 10:00:10 with an A–B weight of 30 give A 10:00:00 and B
    /// 10:00:10, since B's own time beats 10:00:30.
    /// </summary>
    private SortedList<Guid, DateTime> PropagateArrivals(SortedList<Guid, DateTime> times)
    {
        SortedList<Guid, DateTime> sl = new SortedList<Guid, DateTime>(channelIndices.Count + times.Count);
        DateTime[] dateTimes = new DateTime[channelIndices.Count];
        for (int i = 0; i < channelIndices.Count; ++i)
        {
            dateTimes[i] = DateTime.MaxValue;
        }

        foreach (Guid key in times.Keys)
        {
            int offset;
            if (channelIndices.TryGetValue(key, out offset))
            {
                for (int i = 0; i < channelIndices.Count; ++i)
                {
                    // The camera's number, by which dateTimes is indexed.
                    int id = channelIndices.Values[i];
                    double distance = cameraDistances[id, offset];
                    if (distance < Unreachable)
                    {
                        DateTime currTime = times[key].AddSeconds(distance);
                        if (dateTimes[id] > currTime)
                        {
                            dateTimes[id] = currTime;
                        }
                    }
                }
            }
            else
            {
                // These keys cannot clash with the camera keys added below, since they are not in
                // channelIndices.
                sl.Add(key, times[key]);
            }
        }

        for (int i = 0; i < channelIndices.Count; ++i)
        {
            // MaxValue marks a camera that no input reached.
            if (dateTimes[channelIndices.Values[i]] < DateTime.MaxValue)
            {
                sl.Add(channelIndices.Keys[i], dateTimes[channelIndices.Values[i]]);
            }
        }

        return sl;
    }

    private SortedList<Guid, DateTime> PredictArrivals(Guid key, DateTime time)
    {
        SortedList<Guid, DateTime> sl = new SortedList<Guid, DateTime>(channelIndices.Count);
        DateTime[] dateTimes = new DateTime[channelIndices.Count];
        for (int i = 0; i < channelIndices.Count; ++i)
        {
            dateTimes[i] = DateTime.MaxValue;
        }

        int offset = -1;
        if (!channelIndices.TryGetValue(key, out offset))
        {
            return sl;
        }
        for (int i = 0; i < channelIndices.Count; ++i)
        {
            int id = channelIndices.Values[i];
            if (id != offset)
            {
                double distance = cameraDistances[id, offset];
                DateTime currTime = time + TimeSpan.FromSeconds(distance);
                if (currTime < dateTimes[id])
                {
                    dateTimes[id] = currTime;
                }
            }
            else
            {
                dateTimes[id] = time;
            }
        }

        for (int i = 0; i < channelIndices.Count; ++i)
        {
            sl.Add(channelIndices.Keys[i], dateTimes[channelIndices.Values[i]]);
        }

        return sl;
    }

    /// <summary>
    /// Returns the shortest weight from key's camera to every camera as a TimeSpan in seconds, with
    /// 0 for the camera itself, or an empty list when key is not a camera. Unreachable cameras are
    /// listed with the 1e7-second value (about 115.7 days), since it is below the 1000-day start
    /// value.
    /// </summary>
    private SortedList<Guid, TimeSpan> ComputeTravelTimes(Guid key, DateTime time)
    {
        SortedList<Guid, TimeSpan> sl = new SortedList<Guid, TimeSpan>(channelIndices.Count);
        TimeSpan[] ts = new TimeSpan[channelIndices.Count];
        for (int i = 0; i < channelIndices.Count; ++i)
        {
            ts[i] = new TimeSpan(1000, 0, 0, 0);
        }

        int offset = -1;
        if (!channelIndices.TryGetValue(key, out offset))
        {
            return sl;
        }
        for (int i = 0; i < channelIndices.Count; ++i)
        {
            int id = channelIndices.Values[i];
            if (id != offset)
            {
                TimeSpan time1 = TimeSpan.FromSeconds(cameraDistances[id, offset]);
                if (time1 < ts[id])
                {
                    ts[id] = time1;
                }
            }
            else
            {
                ts[id] = new TimeSpan(0);
            }
        }

        for (int i = 0; i < channelIndices.Count; ++i)
        {
            sl.Add(channelIndices.Keys[i], ts[channelIndices.Values[i]]);
        }

        return sl;
    }

    /// <summary>
    /// Collapses repeated keys to their latest time before propagating; for example, (A, 10:00) and
    /// (A, 10:05) leave A at 10:05.
    /// </summary>
    public SortedList<Guid, DateTime> PropagateArrivals(List<Tuple<Guid, DateTime>> times)
    {
        SortedList<Guid, DateTime> timesDict = new SortedList<Guid, DateTime>(times.Count);
        foreach (Tuple<Guid, DateTime> time in times)
        {
            DateTime dt;
            Guid key = time.Item1;
            if (timesDict.TryGetValue(key, out dt))
            {
                if (time.Item2 > dt)
                {
                    // SortedList.Add throws on an existing key, so the old entry is removed first.
                    timesDict.Remove(key);
                    timesDict.Add(key, time.Item2);
                }
            }
            else
            {
                timesDict.Add(key, time.Item2);
            }
        }
        return PropagateArrivals(timesDict);
    }

    public SortedList<Guid, TimeSpan> GetTravelTimes(Guid key, DateTime time)
    {
        return ComputeTravelTimes(key, time);
    }
}
