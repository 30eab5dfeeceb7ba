/*
 * Stores one tracked object's path as an ordered node list with an id, a missed-frame counter,
 * status flags and an alarm counter. AddNode appends a node or, when tracking is lost, only counts
 * the miss. GetAvgVelocity reads the last few nodes and feeds GetPredictedRect;
 * CheckIfTrajectoryIsStuck compares recent points with the last one, and two thinning methods
 * build reduced copies. Methods reading Nodes.Last() or Nodes[0] need at least one node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;

namespace CommonTools.Algorithms.Tracking
{
	using Rect = System.Windows.Rect;

	[GardalorSerializable]
	[Serializable]
	public class Trajectory
	{
		private readonly List<TrajectoryNode> _nodes;

		/// <summary>
		/// Excluded from binary serialization and not carried over by the copy constructor or the
		/// thinning methods.
		/// </summary>
		[NonSerialized]
		private DateTime _prevDrawTime;

		public IReadOnlyList<TrajectoryNode> Nodes => _nodes;

		public Guid Id { get; private set; }

		public int FramesWithoutUpdate { get; private set; }

		public bool IsFinished { get; set; }

		public bool IsRecovered { get; set; }

		public bool IsStuck { get; set; }

		public bool IsOutOfFrame { get; set; }

		public bool IsCurrentlyAlarm { get; set; }

		public DateTime PrevDrawTime
		{
			get
			{
				return _prevDrawTime;
			}
			set
			{
				_prevDrawTime = value;
			}
		}

		/// <summary>
		/// Zero until set from outside; once positive, each AddNode call increments it.
		/// </summary>
		public int HasTriggeredAlarmBefore { get; set; }

		public Trajectory()
		{
			Id = Guid.NewGuid();
			FramesWithoutUpdate = 0;
			HasTriggeredAlarmBefore = 0;
			_nodes = new List<TrajectoryNode>();
			IsRecovered = false;
			IsStuck = false;
			IsOutOfFrame = false;
		}

		public Trajectory(Guid id)
		{
			Id = id;
			FramesWithoutUpdate = 0;
			HasTriggeredAlarmBefore = 0;
			_nodes = new List<TrajectoryNode>();
		}

		/// <summary>
		/// Copies id, counters and the recovered, stuck and out-of-frame flags, rebuilding each
		/// node from its parts; IsFinished, IsCurrentlyAlarm and PrevDrawTime stay default.
		/// </summary>
		public Trajectory(Trajectory tr)
		{
			Id = tr.Id;
			IsRecovered = tr.IsRecovered;
			IsStuck = tr.IsStuck;
			IsOutOfFrame = tr.IsOutOfFrame;
			FramesWithoutUpdate = tr.FramesWithoutUpdate;
			HasTriggeredAlarmBefore = tr.HasTriggeredAlarmBefore;
			_nodes = new List<TrajectoryNode>();
			foreach (TrajectoryNode node in tr.Nodes)
			{
				_nodes.Add(new TrajectoryNode(node.ObjRect, node.Time, node.Data, node.CreatedByMosse));
			}
		}

		[JsonConstructor]
		private Trajectory(Guid id, int framesWithoutUpdate, List<TrajectoryNode> nodes)
		{
			Id = id;
			FramesWithoutUpdate = framesWithoutUpdate;
			_nodes = nodes;
		}

		/// <summary>
		/// Moves the last rectangle by average velocity times seconds since the last node, keeping
		/// its size. Example: velocity (0.1, 0) and 2 s move Left from 0.2 to 0.4.
		/// </summary>
		public Rect GetPredictedRect(DateTime t)
		{
			Point avgVelocity = GetAvgVelocity();
			Rect objRect = Nodes.Last().ObjRect;
			double elapsedSeconds = (t - Nodes.Last().Time).TotalSeconds;
			return new Rect(objRect.Left + avgVelocity.X * elapsedSeconds, objRect.Top + avgVelocity.Y * elapsedSeconds, objRect.Width, objRect.Height);
		}

		/// <summary>
		/// A lost frame adds no node and bumps FramesWithoutUpdate; a real node resets it.
		/// </summary>
		public void AddNode(TrajectoryNode node, bool trackingLost)
		{
			if (trackingLost)
			{
				FramesWithoutUpdate++;
			}
			else
			{
				_nodes.Add(node);
				FramesWithoutUpdate = 0;
			}
			if (HasTriggeredAlarmBefore > 0)
			{
				HasTriggeredAlarmBefore++;
			}
		}

		/// <summary>
		/// True only with more than nStuckNodes nodes when each of the nStuckNodes before the last
		/// sits exactly on its point; zero or less compares every earlier node.
		/// </summary>
		public bool CheckIfTrajectoryIsStuck(int nStuckNodes)
		{
			if (Nodes.Count > nStuckNodes)
			{
				return GetDistancesBetweenNPrelastPointsAndLastPoint(nStuckNodes).Max() == 0.0;
			}
			return false;
		}

		private IEnumerable<double> GetDistancesBetweenNPrelastPointsAndLastPoint(int nLastPoints = 0)
		{
			TrajectoryNode lastNode = Nodes.Last();
			List<double> distances = new List<double>();
			if (nLastPoints > 0)
			{
				for (int i = Nodes.Count - nLastPoints - 1; i <= Nodes.Count - 2; i++)
				{
					distances.Add(GetDistance(Nodes[i], lastNode));
				}
			}
			else
			{
				for (int i = 0; i <= Nodes.Count - 2; i++)
				{
					distances.Add(GetDistance(Nodes[i], lastNode));
				}
			}
			return distances;
		}

		private static double GetDistance(TrajectoryNode first, TrajectoryNode second)
		{
			double x = first.ObjPoint.X;
			double y = first.ObjPoint.Y;
			double x2 = second.ObjPoint.X;
			double y2 = second.ObjPoint.Y;
			return Math.Sqrt((x - x2) * (x - x2) + (y - y2) * (y - y2));
		}

		/// <summary>
		/// Spans from up to three steps back to the last node, per second; fewer than two nodes or
		/// a non-positive span gives zero. Example: 10 nodes use nodes 6 and 9.
		/// </summary>
		public Point GetAvgVelocity()
		{
			if (Nodes.Count < 2)
			{
				return new Point(0.0, 0.0);
			}
			int startIndex = Math.Max(Nodes.Count - 4, 0);
			int index = Nodes.Count - 1;
			double totalSeconds = (Nodes[index].Time - Nodes[startIndex].Time).TotalSeconds;
			if (!(totalSeconds > 0.0))
			{
				return new Point(0.0, 0.0);
			}
			double x = (Nodes[index].ObjPoint.X - Nodes[startIndex].ObjPoint.X) / totalSeconds;
			double y = (Nodes[index].ObjPoint.Y - Nodes[startIndex].ObjPoint.Y) / totalSeconds;
			return new Point(x, y);
		}

		/// <summary>
		/// Within the last 500 nodes, each absolute index divisible by 5 with a node five later
		/// adds both when both points lie in the unit square, so a node in two kept pairs appears
		/// twice. Example: 12 nodes give 0, 5, 5, 10.
		/// </summary>
		public Trajectory GetThinnedOutTrajectory()
		{
			Rect rect = new Rect(0.0, 0.0, 1.0, 1.0);
			Trajectory trajectory = new Trajectory
			{
				Id = Id,
				FramesWithoutUpdate = FramesWithoutUpdate,
				HasTriggeredAlarmBefore = HasTriggeredAlarmBefore,
				IsFinished = IsFinished,
				IsRecovered = IsRecovered,
				IsStuck = IsStuck,
				IsOutOfFrame = IsOutOfFrame
			};
			int firstIndex = 0;
			if (Nodes.Count > 500)
			{
				firstIndex = Nodes.Count - 500;
			}
			for (int i = firstIndex; i + 5 <= Nodes.Count - 1; i++)
			{
				if (i % 5 == 0)
				{
					bool firstOutside = !rect.Contains(Nodes[i].ObjPoint);
					bool secondOutside = !rect.Contains(Nodes[i + 5].ObjPoint);
					if (!firstOutside && !secondOutside)
					{
						trajectory._nodes.Add(Nodes[i]);
						trajectory._nodes.Add(Nodes[i + 5]);
					}
				}
			}
			return trajectory;
		}

		/// <summary>
		/// Keeps the first node, each middle node at least 0.01 from the last kept one, and the
		/// last node. Example: x at 0, 0.005, 0.012, 0.013 keeps 0, 0.012, 0.013. Only id, counters
		/// and IsFinished are copied.
		/// </summary>
		public Trajectory GetThinnedOutTrajectoryByPreviousPointRegion()
		{
			Trajectory trajectory = new Trajectory
			{
				Id = Id,
				FramesWithoutUpdate = FramesWithoutUpdate,
				HasTriggeredAlarmBefore = HasTriggeredAlarmBefore,
				IsFinished = IsFinished
			};
			trajectory._nodes.Add(Nodes[0]);
			for (int i = 1; i < Nodes.Count - 1; i++)
			{
				if (GetDistance(trajectory.Nodes[trajectory.Nodes.Count - 1], Nodes[i]) >= 0.01)
				{
					trajectory._nodes.Add(Nodes[i]);
				}
			}
			if (Nodes.Count > 1)
			{
				trajectory._nodes.Add(Nodes[Nodes.Count - 1]);
			}
			return trajectory;
		}

		/// <summary>
		/// Throws IndexOutOfRangeException when no node has CreatedByMosse false, an empty
		/// trajectory included.
		/// </summary>
		public static TrajectoryNode GetLastNodeCreatedFromDetection(Trajectory trajectory)
		{
			for (int i = trajectory.Nodes.Count - 1; i >= 0; i--)
			{
				TrajectoryNode trajectoryNode = trajectory.Nodes[i];
				if (!trajectoryNode.CreatedByMosse)
				{
					return trajectoryNode;
				}
			}
			throw new IndexOutOfRangeException("Failed to find node created from detection in trajectory");
		}
	}
}
