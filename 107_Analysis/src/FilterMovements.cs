/*
 * Builds a track on a floor plan from detected motion objects and their timestamps, and collects
 * scored entries for an object's tracks. MotionTrack's constructor stores plan and camera, turns
 * each object into a timed ground position and sets up the camera homography. It then runs
 * Initialize, which sorts by time, loads the appearance index from the earliest point and derives
 * start and end directions. ObjectTrackSet appends ProbabilityTreeNode entries and refreshes its
 * sum after each one.
 */
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;
using Gardalor.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

public class MotionTrack
{
    protected Plan _Plan;
    protected PlansCamera _Camera;
    protected List<TrackedPosition> TrackedPoints;
    protected PlanDirection StartDir;
    protected PlanDirection EndDir;
    protected AbstractIndex Target;
    protected HomographyTransform Transformer;

    protected void BuildTrackedPoints(List<MotionObject> motionObjects, List<DateTime> timeList)
    {
        // timeList is read in step with motionObjects, so it needs at least as many items or the
        // list indexer throws.
        int count = motionObjects.Count;
        TrackedPoints = new List<TrackedPosition>(count);
        for (int i = 0; i < count; i++)
        {
            Point tempPoint = GetGroundPoint(motionObjects[i]);
            TrackedPosition pos = new TrackedPosition(motionObjects[i], timeList[i], tempPoint);
            TrackedPoints.Add(pos);
        }
    }

    protected virtual Point GetGroundPoint(MotionObject a)
    {
        // Takes the box's bottom centre and flips Y by the plan height before the homography. Left
        // 10, Width 20, Bottom 50 on a plan 100 high becomes (20, 50).
        double tempX = a.GetRect().Left + a.GetRect().Width * 0.5;
        double tempY = a.GetRect().Bottom;
        return Transformer.Transform(new Point(tempX, _Plan.Height - tempY));
    }

    protected virtual void SortByTime()
    {
        // List.Sort is unstable, so points with equal times may swap.
        TrackedPoints.Sort(delegate (TrackedPosition x, TrackedPosition y)
        {
            return x.Time.CompareTo(y.Time);
        });
    }

    protected virtual void ComputeDirections()
    {
        Vector startVector, endVector;
        TrajectoryVectors.EndSegmentVectors(TrackedPoints, out startVector, out endVector);
        StartDir = new PlanDirection(startVector);
        EndDir = new PlanDirection(endVector);
    }

    protected virtual void LoadTargetState()
    {
        if (TrackedPoints.Count > 0)
        {
            // Only the earliest point is read. With no points or a null description, Target stays
            // null, and ComputeTrackSimilarity then returns 0.
            HumanDescription desct = (HumanDescription)TrackedPoints[0].Target.ObjectDescription;
            if (desct != null) Target = (MacroscopIndex)desct.GetHumanIndexing();
        }
    }

    protected void Initialize()
    {
        SortByTime();
        LoadTargetState();
        ComputeDirections();
    }

    protected void InitializeCoordinatesTranformer(PlansCamera camera)
    {
        CameraFieldOfView viewField = camera.CameraFieldOfView;
        Point[] worldPoints = new Point[4];

        // Corners go clockwise from top-left and pair by index with worldPoints.
        Point[] imagePoints = new Point[]
        {
            viewField.TopLeftPoint,
            viewField.TopRightPoint,
            viewField.BottomRightPoint,
            viewField.BottomLeftPoint
        };
        Transformer = new HomographyTransform(worldPoints, imagePoints);
    }

    public AbstractIndex TargetIndex { get { return Target; } }

    /// <summary>
    /// First and Last throw InvalidOperationException on an empty track.
    /// </summary>
    public Point StartPoint { get { return TrackedPoints.First().Position; } }
    public Point EndPoint { get { return TrackedPoints.Last().Position; } }

    public DateTime StartTime { get { return TrackedPoints.First().Time; } }
    public DateTime EndTime { get { return TrackedPoints.Last().Time; } }

    public PlanDirection StartDirection { get { return StartDir; } }
    public PlanDirection EndDirection { get { return EndDir; } }

    public MotionTrack(List<MotionObject> motionObjects, List<DateTime> timeList, Plan plan, PlansCamera camera)
    {
        _Plan = plan;
        _Camera = camera;
        BuildTrackedPoints(motionObjects, timeList);
        InitializeCoordinatesTranformer(camera);
        Initialize();
    }
}


public partial class ObjectTrackSet
{
    protected float ScoreTotal;
    protected List<ProbabilityTreeNode> EntryList;

    public ReadOnlyCollection<ProbabilityTreeNode> Entries
    {
        // Returns null, not an empty collection, until the first AddEntry.
        get { return EntryList != null ? EntryList.AsReadOnly() : null; }
    }

    public float Score { get { return ScoreTotal; } }

    public void AddEntry(ProbabilityTreeNode entry)
    {
        if (EntryList == null) EntryList = new List<ProbabilityTreeNode>();
        EntryList.Add(entry);
        // Runs after each append, with the new entry already in the list.
        RefreshSumIndex();
    }
}
