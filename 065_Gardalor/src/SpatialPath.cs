/*
 * Builds a time-indexed movement path of a tracked object across camera plans from time-stamped
 * frame parts. TrajectoryBuilder sorts the parts by time and groups consecutive parts from the
 * same camera channel into tracks. It turns each track and its neighbours into camera and
 * inter-camera segments placed on plans, then cuts the segment list into per-plan point paths held
 * by a PlanPathRecorder. SetFrameParts and a change of SmoothingEnabled both rerun that whole
 * chain, and GetPartAt works only after a build, since it reads both the trajectory and the
 * recorder. TrajectoryGeometry supplies linear and L-shaped time interpolation, TrajectoryPart is
 * the base of the segments, and EventTrajectoryBuilder attaches a tracking request sender to
 * cross-camera search operations.
 */
using Gardalor;
using Gardalor.Config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

/// <summary>
/// Static helpers for distances between plan points and for finding a position at a given time
/// between two timed points, either along a straight line or along an axis-aligned L-shaped path.
/// </summary>
internal static class TrajectoryGeometry { //Helper
	internal static double EuclideanDistance(Point first, Point second)
	{
		return (first - second).Length;
	}
	internal static double ManhattanDistance(Point first, Point second)
	{
		return Math.Abs(first.X - second.X) + Math.Abs(first.Y - second.Y);
	}

	/// <summary>
	/// Linear in time with no clamping, so a time outside the range extrapolates past the
	/// endpoints; e.g. start (0,0), end (10,0) over 0–2000 ms gives (2.5,0) at 500 ms and (15,0) at
	/// 3000 ms.
	/// </summary>
	internal static Point InterpolateByTime(Point start, Point end, DateTime startTime, DateTime endTime, DateTime time)
	{
		Vector offset = end - start;
		TimeSpan duration = endTime - startTime;
		TimeSpan elapsed = time - startTime;
		// A zero duration would divide by zero below; the matching endpoint is returned directly instead.
		if (duration == TimeSpan.FromSeconds(0))
		{
			return elapsed < TimeSpan.Zero ? start : end;
		}
		return start + offset * (elapsed.TotalMilliseconds / duration.TotalMilliseconds);
	}

	private static double Square(double value) {
		return value * value;
	}

	/// <summary>
	/// When start lies right of end the path goes horizontally first (corner at end.X, start.Y),
	/// otherwise vertically first (corner at start.X, end.Y). In both cases ratio is the first
	/// leg's length over the second's, so time is shared in proportion to leg length, which is
	/// constant speed along the Manhattan distance.
	/// </summary>
	internal static TimedPoint GetCornerPoint(Point start, Point end, DateTime startTime, DateTime endTime) {
		double dx = Math.Abs(start.X - end.X);
		double dy = Math.Abs(start.Y - end.Y);
		double ratio;
		Point corner;
		if (start.X - end.X > 0) {
			ratio = dx / dy;
            corner = new Point(end.X, start.Y);
		}
		else {
			ratio = dy / dx;
            corner = new Point(start.X, end.Y);
		}
		DateTime baseTime = startTime;
		double weight = ratio;
		TimeSpan duration = endTime - startTime;
		// Corner time splits the duration by ratio/(ratio+1); e.g. start (0,0), end (3,4) over
		// 7000 ms gives ratio 4/3 and a corner at 4000 ms. The cast to int drops sub-millisecond
		// parts; an infinite ratio puts the corner at the end and a NaN ratio at the start.
		double fraction = double.IsNaN(weight) ? 0 : (double.IsInfinity(weight) ? 1 : weight / (ratio + 1));
		DateTime cornerTime = baseTime + TimeSpan.FromMilliseconds((int)(fraction * duration.TotalMilliseconds));
		return new TimedPoint{
            Position=corner,
            Time=cornerTime
		};
	}

	/// <summary>
	/// Reversed times are swapped together with their points, so the corner is computed on an
	/// increasing time range. Times before the corner use the first leg and the rest use the
	/// second, each interpolated linearly and therefore extrapolated outside the range.
	/// </summary>
	internal static Point InterpolateViaCorner(Point start, Point end, DateTime startTime, DateTime endTime, DateTime time)
	{
		if (startTime > endTime) {
			Point swapPoint = start;
			start = end;
			end = swapPoint;
			DateTime swapTime = startTime;
			startTime = endTime;
			endTime = swapTime;
		}
		Point result;
		TimedPoint corner = GetCornerPoint(start, end, startTime, endTime);
		if (time < corner.Time) {
			result = InterpolateByTime(start, corner.Position, startTime, corner.Time, time);
		}
		else {
			result = InterpolateByTime(corner.Position, end, corner.Time, endTime, time);
		}
		return result;
	}
}

/// <summary>
/// Base of trajectory segments: a time range, start and end points on a plan, and plan and camera
/// ids that only subclasses can set through the protected fields. Subclasses supply activity at a
/// time, position at a time, the waypoints read by plan-path building, and a kind label for
/// Describe.
/// </summary>
internal abstract class TrajectoryPart {
	protected DateTime StartTimeValue;

	internal DateTime StartTime {
		get {
			return StartTimeValue;
		}
		set {
			StartTimeValue = value;
		}
	}

	protected DateTime EndTimeValue;

	internal DateTime EndTime {
		get {
			return EndTimeValue;
		}
		set {
			EndTimeValue = value;
		}
	}

	protected Point StartPointValue;

	internal Point StartPoint {
		get {
			return StartPointValue;
		}
		set {
			StartPointValue = value;
		}
	}

	protected Point EndPointValue;

	internal Point EndPoint {
		get {
			return EndPointValue;
		}
		set {
			EndPointValue = value;
		}
	}

	protected Guid PlanIdValue;
	
	internal Guid PlanId
	{
		get
		{
			return PlanIdValue;
		}
	}

	protected Guid CameraIdValue;

	internal Guid CameraId {
		get {
			return CameraIdValue;
		}
	}

	internal abstract bool IsActiveAt(DateTime time);

	internal abstract Point PositionAt(DateTime time);

	internal abstract List<TimedPoint> GetWaypoints();

	protected ITimelineCalculator InterpolatorValue;
	protected abstract string GetPartKind();

	/// <summary>
	/// Produces three lines: kind with camera and plan ids, the time range with milliseconds, and
	/// start and end points with one decimal; subclasses can change the last two through FormatTime
	/// and FormatPoints.
	/// </summary>
	internal virtual string Describe() {
		string text = string.Format("{0} Trajectory part: Camera={1} Plan={2}", GetPartKind(), CameraIdValue, PlanIdValue);
		text = text + Environment.NewLine + "Time: " + FormatTime() + Environment.NewLine + "Nodes: " + FormatPoints();
		return text;
	}
	protected virtual string FormatTime() {
		return string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}", StartTime, EndTime);
	}
	protected virtual string FormatPoints() {
		return string.Format("({0:F1};{1:F1})-({2:F1};{3:F1})", new object[] { StartPoint.X, StartPoint.Y, EndPoint.X, EndPoint.Y });
	}
}

/// <summary>
/// Builds the trajectory and plan paths from frame parts. The plan sequence is stored as given and
/// enumerated again on every build, so changes to it show up at the next rebuild.
/// </summary>
public class TrajectoryBuilder : PlanTrajectoryBase {
	private readonly IEnumerable<Plan> _plans;

	/// <summary>
	/// Private copy of the last frame parts given, kept so a smoothing change can rebuild without
	/// new input.
	/// </summary>
	private List<FramePart> _frameParts;

	/// <summary>
	/// Null until the first SetFrameParts; replaced on every rebuild together with _recorder.
	/// </summary>
	private Trajectory _trajectory;

	private PlanPathRecorder _recorder;

	/// <summary>
	/// Passed to every segment created; replacing it alone does not alter segments already built,
	/// which is why a change triggers Rebuild.
	/// </summary>
	private ITimelineCalculator _interpolator;

	private bool _smoothingEnabled;

	public TrajectoryBuilder(IEnumerable<Plan> plans)
	{
		_plans = plans;
	}

	/// <summary>
	/// The list is copied, so later changes to the caller's list have no effect; a null list throws
	/// before any state changes.
	/// </summary>
	public void SetFrameParts(List<FramePart> frameParts)
	{
		_frameParts = new List<FramePart>(frameParts.ToArray());
		_interpolator = CreateInterpolator();
		Rebuild();
	}

	public PlanPathRecorder GetRecorder()
	{
		return _recorder;
	}

	/// <summary>
	/// Throws MissingDataException before the first SetFrameParts; otherwise the trajectory's part
	/// at that time gets the plan path active at the same time attached.
	/// </summary>
	public PartAtTime GetPartAt(DateTime time)
	{
		if (_trajectory == null || _recorder == null) {
			throw new MissingDataException();
		}
		PartAtTime result = _trajectory.GetPointAt(time);
		result.PlanPath = _recorder.GetPathAt(time);
		return result;
	}

	/// <summary>
	/// Setting the current value does nothing. A new value replaces the interpolator and, once
	/// frame parts exist, rebuilds segments and paths; before that it only affects the first build.
	/// </summary>
	public bool SmoothingEnabled {
		get {
			return _smoothingEnabled;
		}
		set {
			if (value != _smoothingEnabled) {
				_smoothingEnabled = value;
				_interpolator = CreateInterpolator();
				if (_frameParts != null) {
					// Segments are rebuilt with the new interpolator, then the plan paths.
					Rebuild();
				}
			}
		}
	}

	/// <summary>
	/// Groups only consecutive runs: after sorting by time, channels A, A, B, A give three tracks
	/// (A with two parts, then B and A with one each), so a camera seen again later starts a new
	/// track. Empty input gives an empty list.
	/// </summary>
	private List<ObjectTrack> GroupIntoTracks(List<FramePart> frameParts)
	{
		List<FramePart> sorted = new List<FramePart>(frameParts);
		List<ObjectTrack> tracks = new List<ObjectTrack>();
		if (sorted.Count > 0) {
			// List.Sort is not stable, so parts with equal times may come out in any order, which
			// can change how they group.
			sorted.Sort(delegate(FramePart x, FramePart y)
			{
				return x.GetTime().CompareTo(y.GetTime());
			});
			ObjectTrack track = new ObjectTrack(sorted[0].GetChannelId());
			track.Points.Add(sorted[0]);
			tracks.Add(track);
			for (int count = sorted.Count, i = 1; i < count; i++) {
				FramePart part = sorted[i];
				if (part.GetChannelId() == track.ChannelId) {
					track.Points.Add(part);
				}
				else {
					track = new ObjectTrack(part.GetChannelId());
					track.Points.Add(part);
					tracks.Add(track);
				}
			}
		}
		return tracks;
	}

	private bool HasPlans()
	{
		return _plans.Any<Plan>();
	}


	/// <summary>
	/// Пробует получить позицию камеры на плане. При неудаче - координаты перехода между планами. При неудаче - (0, 0)
	/// </summary>
	/// <param name="plan">План, относительно которого нужно рассчитать</param>
	/// <param name="cameraGuid">Guid камеры для анализа</param>
	/// <param name="cameraPlan">План камеры в системе. Обычно this_camera.Plan</param>
	/// <returns>Позиция камеры на плане либо координаты перехода между планами либо (0, 0), если ничего не нашлось</returns>
	private Point GetCameraPosition(Plan plan, Guid cameraGuid, Plan cameraPlan) {
		if (plan == null)
			return new Point(0, 0);

		var cam = plan.GetCameraById(cameraGuid);
		if (cam != null) {
			return new Point(cam.abscissa, cam.ordinata);
		}

		var link = GetPlanLink(plan, cameraPlan);
		if (link != null) {
			return new Point(link.abscissa, link.ordinata);
		}

		return new Point(0, 0);
	}

	/// <summary>
	/// Takes the first plan, in enumeration order, that contains the track's camera; null for a
	/// null track, no plans, or a camera on no plan, which later steps treat as an unknown
	/// location.
	/// </summary>
	private Plan GetNodePlan(ObjectTrack node) {
		if(node == null) { return null; }
		if(!_plans.Any()) {return null;}
		var res = _plans.FirstOrDefault(x => x.GetCameraById(node.ChannelId) != null);

		return res;
	}

	/// <summary>
	/// Строит линейное перемещение по единственному плану
	/// </summary>
	/// <param name="node"></param>
	private void BuildSingleTrack(ObjectTrack node)
	{
		// A track whose camera is on no plan adds no segment.
		Plan plan = GetNodePlan(node);
		if (plan == null)
			return;

		Point position = GetCameraPosition(plan, node.ChannelId, plan);

		// A lone track becomes one stationary segment at the camera position over its whole span,
		// with LastTime passed as the middle time.
		TrajectoryPart part = new CameraTrajectorySegment(node.FirstTime, node.LastTime, node.LastTime, position, position, position, plan.Id, node.ChannelId, _interpolator);
		_trajectory.Segments.Add(part);
	}

	/// <summary>
	/// Строит линейное перемещение по двум или нескольким планам
	/// </summary>
	/// <param name="previous"></param>
	/// <param name="node"></param>
	/// <param name="next"></param>
	private void BuildTrackWithNeighbours(ObjectTrack previous, ObjectTrack node, ObjectTrack next) {
        Plan nodePlan = GetNodePlan(node);
        Guid planId = Guid.Empty;
		if (nodePlan != null)
		{
			planId = nodePlan.Id;
		}

		// With no plan for this track the position is (0,0) and planId stays Guid.Empty.
		Point nodePosition = GetCameraPosition(nodePlan, node.ChannelId, nodePlan);

		Plan nextPlan = GetNodePlan(next);
		Plan previousPlan = GetNodePlan(previous);

		DateTime firstTime = node.FirstTime;
        DateTime lastTime = node.LastTime;
		DateTime middleTime = node.MiddleTime;

		Point previousPosition = nodePosition;
		Point nextPosition = nodePosition;

		// These defaults keep a missing neighbour's side at this track's own position and first
		// time.
		DateTime previousTime = firstTime, nextTime = firstTime, nextEntryTime = firstTime;

		// A missing neighbour counts as being on this track's plan, so it never causes an entry
		// segment or the half split below.
		if (previous != null) {
			previousPosition = GetCameraPosition(nodePlan, previous.ChannelId, previousPlan);
			// A neighbour on the same plan is anchored at its middle time; one on another plan is
			// anchored at the midpoint of the gap between the tracks.
			previousTime = previousPlan == nodePlan ? previous.MiddleTime : GetTransitionTimeFromPrevious(previous, node);
		}
		else { previousPlan = nodePlan; }
		if (next != null) {
			nextPosition = GetCameraPosition(nodePlan, next.ChannelId, nextPlan);
			// On the same plan the transition ends at the next track's first time, where its own
			// segment begins. On another plan it ends at the gap midpoint, where, when both plans
			// are known, the next track's entry segment begins, so consecutive segments meet in
			// time.
			if (nextPlan == nodePlan) {
				nextEntryTime = next.FirstTime;
				nextTime = next.MiddleTime;
			}
			else {
				nextEntryTime = GetTransitionTimeToNext(node, next);
				nextTime = nextEntryTime;
			}
		}
		else { nextPlan = nodePlan; }

		// The interpolator gets nodePosition at middleTime and the neighbour position at its
		// anchor time, and is evaluated at firstTime for the entry and lastTime for the exit;
		// without a neighbour the point is the camera position itself.
		Point entryPoint = previous == null ? nodePosition : _interpolator.InterpolatePoint(nodePosition, previousPosition, middleTime, previousTime, firstTime);
		Point exitPoint = next == null ? nodePosition : _interpolator.InterpolatePoint(nodePosition, nextPosition, middleTime, nextTime, lastTime);

		// Added only for a previous track on a different known plan: it runs from the link point
		// at the gap midpoint to entryPoint and is tagged with this track's plan.
		if (previous != null && previousPlan != nodePlan && nodePlan != null && previousPlan != null) {
			TrajectoryPart enterSegment = new IntercameraTrajectorySegment(previousTime, firstTime, previousPosition, entryPoint, nodePlan.Id, _interpolator);
			_trajectory.Segments.Add(enterSegment);
		}


		// Both sides known, with missing neighbours counted as this plan: one segment from
		// entryPoint through nodePosition to exitPoint.
		if (nextPlan != null && previousPlan != null) {
			TrajectoryPart segment = new CameraTrajectorySegment(firstTime, lastTime, middleTime, entryPoint, exitPoint, nodePosition, planId, node.ChannelId, _interpolator);
			_trajectory.Segments.Add(segment);
		}
		else if (previousPlan != null) {
			// Only the next camera's plan is unknown: the track moves in during its first half,
			// then stands still at the camera for the second half, with no exit movement.
			TrajectoryPart firstHalf = new CameraTrajectorySegment(firstTime, middleTime, middleTime, entryPoint, nodePosition, nodePosition, planId, node.ChannelId, _interpolator);
			TrajectoryPart secondHalf = new CameraTrajectorySegment(middleTime, lastTime, middleTime, nodePosition, nodePosition, nodePosition, planId, node.ChannelId, _interpolator);
			_trajectory.Segments.Add(firstHalf);
			_trajectory.Segments.Add(secondHalf);
		}
		else {
			// The previous camera's plan is unknown: the track stands still at nodePosition for
			// its whole span.
			TrajectoryPart standing = new CameraTrajectorySegment(firstTime, lastTime, middleTime, nodePosition, nodePosition, nodePosition, planId, node.ChannelId, _interpolator);
			_trajectory.Segments.Add(standing);
		}


		// The transition runs from exitPoint at lastTime to the interpolated point at
		// nextEntryTime. It is tagged with this track's plan, or Guid.Empty when that plan is
		// unknown or when the next camera is on no plan.
		if (next != null) {
			Point transitionPoint = _interpolator.InterpolatePoint(nodePosition, nextPosition, middleTime, nextTime, nextEntryTime);
			TrajectoryPart transition;
			if (nextPlan != null) {
				transition = new IntercameraTrajectorySegment(lastTime, nextEntryTime, exitPoint, transitionPoint, planId, _interpolator);
			}
			else {
				transition = new IntercameraTrajectorySegment(lastTime, nextEntryTime, exitPoint, transitionPoint, Guid.Empty, _interpolator);
			}
			_trajectory.Segments.Add(transition);
		}
	}

	/// <summary>
	/// Midpoint of the gap between two tracks; e.g. current ends at 10:00:00.000 and next starts at
	/// 10:00:04.000, giving 10:00:02.000.
	/// </summary>
	private static DateTime GetTransitionTimeToNext(ObjectTrack current, ObjectTrack next)
	{
		return current.LastTime + TimeSpan.FromMilliseconds((next.FirstTime - current.LastTime).TotalMilliseconds / 2);
	}

	/// <summary>
	/// The same midpoint measured back from the later track's first time, so an entry segment
	/// starts where the previous track's transition ends.
	/// </summary>
	private static DateTime GetTransitionTimeFromPrevious(ObjectTrack previous, ObjectTrack current)
	{
		return current.FirstTime - TimeSpan.FromMilliseconds((current.FirstTime - previous.LastTime).TotalMilliseconds / 2);
	}

	/// <summary>
	/// Returns the plan's link whose target is otherPlan, or else its first link whatever its
	/// target. Returns null when either plan or either link list is null, or the list is empty.
	/// </summary>
	private PlansCoordLink GetPlanLink(Plan plan, Plan otherPlan) {
		if (plan == null || plan.coord_links == null || otherPlan == null || otherPlan.coord_links == null) { return null; }

		foreach (var link in plan.coord_links) {
			if (link.target_plan == otherPlan.Id) {
				return link;
			}
		}

		if (plan.coord_links.Count > 0) {
			return plan.coord_links[0];
		}

		return null;
	}

	/// <summary>
	/// The trajectory is replaced first, so empty input or an empty plan list leaves an empty
	/// trajectory rather than the previous one. Each track is built with its immediate neighbours
	/// in the list; only a track with no neighbours uses the single-track path.
	/// </summary>
	private void BuildTrajectory(List<ObjectTrack> tracks)
	{
		_trajectory = new Trajectory();
		if (tracks.Count == 0) {
			return;
		}
		if (!HasPlans()) {
			return;
		}
		for (int count = tracks.Count, i = 0; i < count; i++) {
			ObjectTrack track = tracks[i];
			ObjectTrack previous = null;
			if (i > 0) {
				previous = tracks[i - 1];
			}
			ObjectTrack next = null;
			if (i < count - 1) {
				next = tracks[i + 1];
			}
			if (previous == null && next == null) {
				BuildSingleTrack(track);
			}
			else {
				BuildTrackWithNeighbours(previous, track, next);
			}
		}
	}

	/// <summary>
	/// RebuildPlanPaths reads the freshly built segments, so it must run after BuildTrajectory.
	/// </summary>
	private void Rebuild()
	{
		List<ObjectTrack> tracks = this.GroupIntoTracks(this._frameParts);
		this.BuildTrajectory(tracks);
		this.RebuildPlanPaths();
	}

	private ITimelineCalculator CreateInterpolator()
	{
		if (_smoothingEnabled)
		{
			return new MidpointPointInterpolator();
		}
		return new LinearPointInterpolator();
	}
	/// <summary>
	/// Splits the segments into runs of consecutive segments with the same PlanId and records one
	/// path per run with its time span; e.g. segments on plans P, P, Q, P give three paths. Each
	/// new run starts at the previous run's end time, so recorded spans touch.
	/// </summary>
	private void RebuildPlanPaths() {
		_recorder = new PlanPathRecorder();
		if (_trajectory.Segments.Count == 0) {
			return;
		}
		Guid planId = _trajectory.Segments[0].PlanId;
		DateTime pathStart = _trajectory.Segments[0].StartTime;
		DateTime pathEnd = pathStart;

		List<Point> points = new List<Point>();
		Point lastPoint = new Point(0, 0);
		Point origin = new Point(0, 0);
		for (int i = 0; i < _trajectory.Segments.Count; i++) {
			TrajectoryPart part = _trajectory.Segments[i];
			List<TimedPoint> waypoints = part.GetWaypoints();
			if (part.PlanId == planId)
			{
				foreach (var waypoint in waypoints)
				{
					// Within a run, a waypoint equal to the last added point is skipped, so a
					// point repeated across adjacent segments appears once.
					if (points.Count == 0 || (points.Count > 0 && points[points.Count - 1] != waypoint.Position))
					{
						points.Add(waypoint.Position);
					}
				}
				pathEnd = part.EndTime;
				lastPoint = part.EndPoint;
			}
			else {
				// The latest end point from the same-plan branch is appended unless it is exactly
				// (0,0), which counts here as no point.
				if (lastPoint != origin) {
					points.Add(lastPoint);
				}
				_recorder.AddPath(planId, points, pathStart, pathEnd);
				pathStart = pathEnd;
				points.Clear();
				// A new run starts with the segment's start point followed by all its waypoints,
				// without the duplicate check used above.
				points.Add(part.StartPoint);
				foreach (TimedPoint waypoint in waypoints) {
					points.Add(waypoint.Position);
				}
				pathEnd = part.EndTime;
				planId = part.PlanId;
			}
		}

		// Records the final run, which has no later plan change to trigger AddPath, and gets no
		// extra end point appended.
		_recorder.AddPath(planId, points, pathStart, pathEnd);
	}

	/// <summary>
	/// Debug text of the current trajectory, or "NULL" before the first build.
	/// </summary>
	public string Describe()
	{
		if (_trajectory != null)
		{
			return _trajectory.ToDebugString();
		}

		return "NULL";
	}
}

/// <summary>
/// For each archive operation created by the base class that is a CrossCameraSearchBase2,
/// subscribes a new NeuroTrackingSender built from the current Credentials to its PartLinksReady
/// event; other operations are returned unchanged.
/// </summary>
public class EventTrajectoryBuilder : CrossCameraTrackingService {
	public EventTrajectoryBuilder(IEnumerable<Plan> plans, SystemFabricAnalyser analyseSystemFabric, FrameDecodingService frameDecodingService, IMultiServerConfigReader multiServerConfigReader, AuthInfo auth) : base(plans, analyseSystemFabric, frameDecodingService, multiServerConfigReader, auth) { }
	/// <summary>
	/// A sender is created on every call, even when no event gets subscribed.
	/// </summary>
	public override AnalysedPart CreateArchiveOperation(Gardalor.Archiving.FramePartLink link, AnalysisContext context, ArchiveFramesReceiverFabric receiverFabric) {
		AnalysedPart part = base.CreateArchiveOperation(link, context, receiverFabric);
		NeuroTrackingSender sender = new NeuroTrackingSender(Credentials);
		CrossCameraSearchBase2 search = part as CrossCameraSearchBase2;
		if (search != null) {
			search.PartLinksReady += new PartChangedHandler(sender.SendNeuroTrackingRequest);
		}
		return part;
	}
}
