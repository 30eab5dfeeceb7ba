/*
 * Turns finished trajectories into events for one counting line given by two points. Process hands
 * the trajectory to ProcessCrossing, which gets the net crossing direction from GetCrossingSign
 * and maps it to an in/out pair. Process adds a counter event when a crossing occurred, then adds
 * a track-resolve event with a thinned trajectory for every finished trajectory of two or more
 * nodes.
 */
using System.Linq;

internal class LineCrossingCounter
{
    private readonly System.Windows.Point _lineStart;
    private readonly System.Windows.Point _lineEnd;
    private Tracking.Server.Utils.RequestMode _enterMode;
    public LineCrossingCounter(Gardalor.Analysis.TrackerNS.AlertSettings settings)
    {
        if (!(settings.Points.Count == 2)) throw new System.ArgumentException("settings.Points.Count != 2");

        _lineStart = settings.Points[0];
        _lineEnd = settings.Points[1];

        SetSettings(settings);
    }
    /// <summary>
    /// Only the direction can change later; the line endpoints are fixed at construction.
    /// </summary>
    public void SetSettings(Gardalor.Analysis.TrackerNS.AlertSettings settings)
    {
        _enterMode = settings.IsFirstDirectionEnter_PeopleCounting
                                  ? Tracking.Server.Utils.RequestMode.EnterInside
                                  : Tracking.Server.Utils.RequestMode.EnterOutside;
    }

    public System.Collections.Generic.IEnumerable<Gardalor.RealTimeFrameProviding.RawEvent> Process(CommonTools.Algorithms.Tracking.Trajectory trajectory)
    {
        var res = new System.Collections.Generic.List<Gardalor.RealTimeFrameProviding.RawEvent>();
        
        // Unfinished or too-short trajectories yield an empty list, so no events at all.
        if (!trajectory.IsFinished || trajectory.Nodes.Count < 2) return res;
        
        var lastObjHeight = trajectory.Nodes.Last().ObjRect.Size;
        // The counter event needs a last box with area above 0.001; the resolve event below does
        // not.
        var isObjectSizeGreaterThenNull = lastObjHeight.Height * lastObjHeight.Width > 0.001;

        if (isObjectSizeGreaterThenNull)
        {
            var incOutc = ProcessCrossing(trajectory);

            if (incOutc.Item1 != 0 || incOutc.Item2 != 0) // если нет пересечения линии - не присылаем
            {
                var vCounterUpdated = new Tracking.Common.Events.CountersUpdatedEvent(incOutc.Item1, incOutc.Item2);
                res.Add(vCounterUpdated);
            }
        }
        
        var tr1 = trajectory.GetThinnedOutTrajectoryByPreviousPointRegion().GetThinnedOutTrajectory();
        var vTrackResolveEvent = new Tracking.Common.Events.TrackResolveEvent(tr1);
        res.Add(vTrackResolveEvent);

        return res;
    }
    
	private System.Tuple<int, int> ProcessCrossing(CommonTools.Algorithms.Tracking.Trajectory z) // пересечение одной линии
    {
        if (!z.IsFinished) return new System.Tuple<int, int>(0, 0);

        int nextID;
        var crossing = GetCrossingSign(z, out nextID);
        
        if (crossing == 0) // если нет пересечения
            return new System.Tuple<int, int>(0, 0);
	
        // With EnterInside, a positive sign counts as one in and a negative sign as one out;
        // EnterOutside reverses this.
        if (_enterMode == Tracking.Server.Utils.RequestMode.EnterInside)
            return (crossing > 0) ? new System.Tuple<int, int>(1, 0) : new System.Tuple<int, int>(0, 1);
	
        return (crossing < 0) ? new System.Tuple<int, int>(1, 0) : new System.Tuple<int, int>(0, 1);
    }

    private int GetCrossingSign(CommonTools.Algorithms.Tracking.Trajectory z, out int nextId)
    {
        nextId = 0;

        if (z.Nodes.Count < 2) return 0;

        var intersCounter1 = 0; // вошел
        var intersCounter2 = 0; // вышел
        var oldIorO = 0;
        for (var i = 0; i < (z.Nodes.Count - 1); i++)
        {
            var point1 = z.Nodes[i].ObjPoint;
            var point2 = z.Nodes[i + 1].ObjPoint;
            var currentIorO = GeometryHelper.CheckSegmentIntersection(point1, point2, _lineStart, _lineEnd); // enter или exit
            // A crossing is counted only when its sign differs from the previous segment's, so
            // consecutive segments reporting the same crossing count once.
            if ((currentIorO != 0) && (currentIorO != oldIorO))
            {
                if (currentIorO > 0) intersCounter1++; else intersCounter2++;
                // nextId ends as the index of the node after the last counted crossing.
                nextId = i + 1;
            }
            oldIorO = currentIorO;
        }
	
        // Net direction: crossings +, -, + give 2 against 1 and return 1. Equal counts, such as
        // going over the line and back, return 0.
        if (intersCounter1 == intersCounter2) return 0;
        return (intersCounter1 > intersCounter2) ? 1 : -1;
    }
}
