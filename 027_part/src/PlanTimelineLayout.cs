/*
 * Turns a list of plan nodes into a trajectory across floor plans, then into per-camera sections
 * used for scaling. SetItems copies the nodes, creates a path builder (curved when smoothing is
 * on, linear otherwise) and runs AnalyzePlans. AnalyzePlans groups the time-sorted nodes into runs
 * of the same camera, builds trajectory parts for each run and for the gaps between runs, then
 * walks those parts to fill a SectionBuilder. GetNodeScaleInfo throws until SetItems has run;
 * changing SmoothingEnabled rebuilds both structures once items exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Config;

public class PlanTimelineLayout : IClientSessionConfig
{
	private readonly IEnumerable<Plan> _plans;
	/// <summary>
	/// Copy of the last node list given to SetItems; it stays null until then, which
	/// SmoothingEnabled checks before rebuilding.
	/// </summary>
	private List<PlanNode> _downloadedRawIdenticalResults;
	/// <summary>
	/// Replaced by RenderPlans on every analysis.
	/// </summary>
	private Trajectory _plansProcessor;
	/// <summary>
	/// Replaced by DoEdgesInitializing on every analysis; it stays null before SetItems.
	/// </summary>
	private SectionBuilder _plansScaler;
	private PathBuilder _pathBuilder;
	private bool _smoothingEnabled;

	public PlanTimelineLayout(IEnumerable<Plan> plans)
	{
		_plans = plans;
	}

	public void SetItems(List<PlanNode> nodes)
	{
		// The copy means later changes to the caller's list do not affect a rebuild.
		_downloadedRawIdenticalResults = new List<PlanNode>(nodes.ToArray());
		
		// The path builder must exist before AnalyzePlans, because every part created there is
		// given it.
		_pathBuilder = CreatePathBuilder();
		
		AnalyzePlans();
	}

	public SectionBuilder GetSectionBuilder()
	{
		return _plansScaler;
	}
	public PointResult GetNodeScaleInfo(DateTime time)
	{
		if (_plansProcessor == null || _plansScaler == null)
		{
			throw new TimelineNotReadyException();
		}
		var result = _plansProcessor.GetNodeScaleInfo(time);
		// The multiplier from the trajectory's result is replaced by the value from the section
		// builder.
		result.PlanConfigMultiplier = _plansScaler.GetTimeStampForScaling(time);
		return result;
	}

	public bool SmoothingEnabled
	{
		get => _smoothingEnabled;
		set
		{
			if (value != _smoothingEnabled)
			{
				_smoothingEnabled = value;
				_pathBuilder = CreatePathBuilder();
				// Before SetItems there is no trajectory to rebuild; afterwards the parts and
				// sections are rebuilt with the new path builder.
				if (_downloadedRawIdenticalResults != null)
				{
					AnalyzePlans();
				}
			}
		}
	}
	/// <summary>
	/// Sorts a copy by start time, then merges each run of consecutive nodes of the same camera
	/// into one PlanTimeline. A camera that reappears later starts a new timeline: A at 0 s, A at 5
	/// s, B at 7 s, A at 9 s gives [A 0,5], [B 7], [A 9]. Empty input returns an empty list.
	/// </summary>
	private List<PlanTimeline> FilterIdenticalObjectNodes(List<PlanNode> planNodes)
	{
		List<PlanNode> nodes = new List<PlanNode>(planNodes);
		List<PlanTimeline> newNodes = new List<PlanTimeline>();

		if (nodes.Count > 0)
		{
			//First of all sort all nodes by start time
			nodes.Sort((PlanNode x, PlanNode y) =>
			{
				return x.GetStartTime().CompareTo(y.GetStartTime());
			});

			//For first node just put it into output collection
			PlanTimeline tail = new PlanTimeline(nodes[0].GetCameraId());
			tail.Nodes.Add(nodes[0]);
			newNodes.Add(tail);

			//Iterate all other sorted nodes and build output collection
			int nCount = nodes.Count;
			for (int i = 1; i < nCount; i++)
			{
				PlanNode node = nodes[i];
				//Node of the same camera is added to current tail
				if (node.GetCameraId() == tail.PlanId)
				{
					tail.Nodes.Add(node);
				}
				else
				{
					//Else add new tail to collection
					tail = new PlanTimeline(node.GetCameraId());
					tail.Nodes.Add(node);
					newNodes.Add(tail);
				}
			}
		}

		return newNodes;
	}

	private bool HasPlans()
	{
		return _plans.Any();
	}


	/// <summary>
	/// Uses the camera's own coordinates when it is on plan, otherwise the coordinate link from
	/// plan to cameraPlan. If neither exists it returns (MinValue, MinValue), which the negative
	/// checks later treat as unresolved; a null plan gives the origin.
	/// </summary>
	private Point GetCameraPosition(Plan plan, Guid cameraGuid, Plan cameraPlan)
	{
		if (plan == null)
			return new Point(0, 0);

		var camera = plan.GetCameraById(cameraGuid);
		if (camera != null)
		{
			var x = camera.abscissa;
			var y = camera.ordinata;
			return new Point(x, y);
		}

		var link = GetPlanLink(plan, cameraPlan);
		if (link != null)
		{
			var x = link.abscissa;
			var y = link.ordinata;
			return new Point(x, y);
		}

		return new Point(Double.MinValue, Double.MinValue);
	}

	private Plan GetNodePlan(PlanTimeline node)
	{
		if (node == null)
			return null;

		if (!_plans.Any())
			return null;

		// The first plan that contains the camera wins; the result is null when no plan contains
		// it.
		return _plans.FirstOrDefault(x => x.GetCameraById(node.PlanId) != null);
	}

	/// <summary>
	/// Used only when there is exactly one timeline: a stationary part at the camera's position, or
	/// at the origin with Guid.Empty when no plan contains the camera.
	/// </summary>
	private void JustOneNodeChannel(PlanTimeline cur)
	{
		var node = GetNodePlan(cur);
		if (node == null)
		{
			var nullPoint = new Point(0, 0);
			TrajectoryPart newNode = new CameraPart(cur.StartTime, cur.EndTime, cur.EndTime, nullPoint, nullPoint, nullPoint, Guid.Empty, cur.PlanId, _pathBuilder);
			_plansProcessor.Parts.Add(newNode);
			return;
		}

		var point = GetCameraPosition(node, cur.PlanId, node);
		TrajectoryPart sitesBaseNode = new CameraPart(cur.StartTime, cur.EndTime, cur.EndTime, point, point, point, node.Id, cur.PlanId, _pathBuilder);
		_plansProcessor.Parts.Add(sitesBaseNode);
	}
	/// <summary>
	/// Adds, in order: an entry part from the left border (only when prev lies on a different known
	/// plan), one or two camera parts for cur, and a bridging part towards next. Borders are
	/// neighbour mid or start times when the neighbour is on the same plan, otherwise the midpoint
	/// of the gap.
	/// </summary>
	private void ProcessPointWithNeighbours(PlanTimeline prev, PlanTimeline cur, PlanTimeline next)
	{
		Plan curNode = GetNodePlan(cur);

		Guid curNodePlanId = Guid.Empty;

		if (curNode != null)
		{
			curNodePlanId = curNode.Id;
		}
		Point point = GetCameraPosition(curNode, cur.PlanId, curNode);
		Plan nextNode = GetNodePlan(next);
		Plan prevNode = GetNodePlan(prev);


		DateTime _continuityFrom = cur.StartTime;
		DateTime _continuityTill = cur.EndTime;
		DateTime _midTime = cur.MidTime;
		DateTime _leftBorder = cur.StartTime;
		Point _leftPoint = point;
		Point _rightPoint = point;
		// Used only when next exists, and reassigned in that case.
		DateTime _rightBorder = _continuityFrom;
		DateTime _psedoContinuityBoundary = _continuityFrom;

		if (prev != null)
		{
			_leftPoint = GetCameraPosition(curNode, prev.PlanId, prevNode);
			_leftBorder = prevNode == curNode ? prev.MidTime : GetLeftBorder(prev, cur);
		}
		else
		{
			prevNode = curNode;
		}

		if (next != null)
		{
			_rightPoint = GetCameraPosition(curNode, next.PlanId, nextNode);
			if (nextNode == curNode)
			{
				_rightBorder = next.StartTime;
				_psedoContinuityBoundary = next.MidTime;
			}
			else
			{
				_rightBorder = GetRightBorder(cur, next);
				_psedoContinuityBoundary = _rightBorder;
			}
		}
		else
		{
			nextNode = curNode;
		}

		// Without a neighbour the edge stays at the camera point; otherwise InterpolatePoint
		// derives it from the camera point, the neighbour position, cur's mid time and the border
		// times.
		Point left = prev == null ? point : _pathBuilder.InterpolatePoint(point, _leftPoint, _midTime, _leftBorder, _continuityFrom);
		Point right = next == null ? point : _pathBuilder.InterpolatePoint(point, _rightPoint, _midTime, _psedoContinuityBoundary, _continuityTill);

		// A negative coordinate marks a neighbour position that could not be resolved. When both
		// neighbours are unresolved, everything collapses to the camera point; when only one is,
		// that side mirrors the other side's edge point.
		bool nextPlanLessZero = _rightPoint.X < 0 || _rightPoint.Y < 0;
		bool prevPlanLessZero = _leftPoint.X < 0 || _leftPoint.Y < 0;

		if (nextPlanLessZero && prevPlanLessZero)
		{
			_rightPoint = point;
			left = point;
			_leftPoint = point;
			right = point;
		}

		if (nextPlanLessZero)
		{
			_rightPoint = left;
			right = left;
		}

		if (prevPlanLessZero)
		{
			_leftPoint = right;
			left = right;
		}

		// Requires a known plan for both sides, so no entry part is built towards an unplaced
		// camera.
		if (prev != null && prevNode != curNode && curNode != null && prevNode != null)
		{
			TrajectoryPart pseudoA = new InterCameraPart(_leftBorder, _continuityFrom, _leftPoint, left, curNode.Id, _pathBuilder);
			_plansProcessor.Parts.Add(pseudoA);
		}

		// nextNode is null only when next exists but its camera is on no plan. In that case cur's
		// part is split at MidTime: it moves from left to the camera point, then stays there.
		if (nextNode != null && prevNode != null)
		{
			TrajectoryPart original = new CameraPart(_continuityFrom, _continuityTill, _midTime, left, right, point, curNodePlanId, cur.PlanId, _pathBuilder);
			_plansProcessor.Parts.Add(original);
		}
		else if (prevNode != null)
		{
			TrajectoryPart original = new CameraPart(_continuityFrom, _midTime, _midTime, left, point, point, curNodePlanId, cur.PlanId, _pathBuilder);
			_plansProcessor.Parts.Add(original);
			TrajectoryPart pseudoB = new CameraPart(_midTime, _continuityTill, _midTime, point, point, point, curNodePlanId, cur.PlanId, _pathBuilder);
			_plansProcessor.Parts.Add(pseudoB);
		}
		else
		{
			TrajectoryPart original = new CameraPart(_continuityFrom, _continuityTill, _midTime, point, point, point, curNodePlanId, cur.PlanId, _pathBuilder);
			_plansProcessor.Parts.Add(original);
		}

		if (next != null)
		{
			// The bridge ends at the right border, using the same interpolation as the right edge
			// but continued as far as _rightBorder; its plan id is Guid.Empty when next's plan is
			// unknown.
			Point next_left = _pathBuilder.InterpolatePoint(point, _rightPoint, _midTime, _psedoContinuityBoundary, _rightBorder);
			TrajectoryPart interonceNode;
			if (nextNode != null)
			{
				interonceNode = new InterCameraPart(_continuityTill, _rightBorder, right, next_left, curNodePlanId, _pathBuilder);
			}
			else
			{
				interonceNode = new InterCameraPart(_continuityTill, _rightBorder, right, next_left, Guid.Empty, _pathBuilder);
			}
			_plansProcessor.Parts.Add(interonceNode);
		}
	}

	/// <summary>
	/// Midpoint of the gap between the first argument's end and the second's start: an end at 10 s
	/// and a start at 14 s give 12 s.
	/// </summary>
	private static DateTime GetRightBorder(PlanTimeline prev, PlanTimeline cur)
	{
		return prev.EndTime + TimeSpan.FromMilliseconds((cur.StartTime - prev.EndTime).TotalMilliseconds / 2);
	}

	/// <summary>
	/// The same midpoint as GetRightBorder, computed backwards from cur's start.
	/// </summary>
	private static DateTime GetLeftBorder(PlanTimeline prev, PlanTimeline cur)
	{
		return cur.StartTime - TimeSpan.FromMilliseconds((cur.StartTime - prev.EndTime).TotalMilliseconds / 2);
	}

	private PlansCoordLink GetPlanLink(Plan plan, Plan otherPlan)
	{
		// Both plans must have coordinate links, although only plan's links are searched.
		if (plan == null || plan.coord_links == null || otherPlan == null || otherPlan.coord_links == null)
		{
			return null;
		}
		foreach (PlansCoordLink link in plan.coord_links)
		{
			if (link.target_plan == otherPlan.Id)
			{
				return link;
			}
		}
		return null;
	}

	/// <summary>
	/// The trajectory is reset first, so empty input or an empty plan set leaves empty parts rather
	/// than stale ones from an earlier call.
	/// </summary>
	private void RenderPlans(List<PlanTimeline> nodesList)
	{
		_plansProcessor = new Trajectory();
		if (nodesList.Count == 0)
		{
			return;
		}

		if (!HasPlans())
		{
			return;
		}
		int nCount = nodesList.Count;
		for (int i = 0; i < nCount; i++)
		{
			PlanTimeline container = nodesList[i];
			PlanTimeline prevContainer = null;
			if (i > 0)
			{
				prevContainer = nodesList[i - 1];
			}
			PlanTimeline nextContainer = null;
			if (i < nCount - 1)
			{
				nextContainer = nodesList[i + 1];
			}
			if (prevContainer == null && nextContainer == null)
			{
				JustOneNodeChannel(container);
			}
			else
			{
				ProcessPointWithNeighbours(prevContainer, container, nextContainer);
			}
		}
	}

	private void AnalyzePlans()
	{
		var filtered = FilterIdenticalObjectNodes(_downloadedRawIdenticalResults);
		RenderPlans(filtered);
		// Must run after RenderPlans, because it reads the parts that RenderPlans just built.
		DoEdgesInitializing();
	}

	private PathBuilder CreatePathBuilder()
	{
		if (_smoothingEnabled)
		{
			return new CurvedPathBuilder();
		}
		return new LinearPathBuilder();
	}

	/// <summary>
	/// Groups consecutive parts with the same CameraId into one section that covers their time
	/// span. Within a group, a position equal to the previous one is skipped. On a change of
	/// camera, the group's last end point is appended, the section is closed, and the next one
	/// starts at the part's start point, so sections join end to start in time.
	/// </summary>
	private void DoEdgesInitializing()
	{
		_plansScaler = new SectionBuilder();
		if (_plansProcessor.Parts.Count == 0)
		{
			return;
		}

		Guid currentPlanId = _plansProcessor.Parts[0].CameraId;
		DateTime currentTime = _plansProcessor.Parts[0].StartTime;
		DateTime prevTime = currentTime;
		List<Point> points = new List<Point>();
		Point lastInnerPoint = new Point(0, 0);
		Point firstPoint = new Point(0, 0);

		for (int i = 0; i < _plansProcessor.Parts.Count; i++)
		{
			TrajectoryPart node = _plansProcessor.Parts[i];
			var curPoints = node.BuildNodes();

			if (node.CameraId == currentPlanId)
			{
				foreach (TimedPoint point in curPoints)
				{
					if ((0 == points.Count) ||
						((0 < points.Count) && (points[points.Count - 1] != point.Position)))
					{
						points.Add(point.Position);
					}
				}
				prevTime = node.EndTime;
				lastInnerPoint = node.EndPoint;
			}
			else
			{
				if (lastInnerPoint != firstPoint)
				{
					points.Add(lastInnerPoint);
				}
				_plansScaler.Add(currentPlanId, points, currentTime, prevTime);
				currentTime = prevTime;
				points.Clear();
				points.Add(node.StartPoint);
				foreach (TimedPoint point in curPoints)
				{
					points.Add(point.Position);
				}
				prevTime = node.EndTime;
				lastInnerPoint = node.EndPoint;
				currentPlanId = node.CameraId;
			}
		}
		// Closes the last group, which the loop never closes itself.
		_plansScaler.Add(currentPlanId, points, currentTime, prevTime);
	}

	public string DescribeTimeline()
	{
		if (_plansProcessor != null)
		{
			return _plansProcessor.Describe();
		}
		// Before SetItems there is no trajectory to describe.
		return "NULL";
	}
}
