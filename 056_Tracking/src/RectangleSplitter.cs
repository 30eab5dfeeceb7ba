/*
 * Takes rectangles, puts those that share a border into groups, and returns the edges of all
 * regions plus extra connecting edges between groups. AddRectangle stores each rectangle in a list
 * sorted by descending area. Separate gives bordering regions a common Id, gathers every region's
 * edges, and builds a ClusterTree of groups keyed by Id. CollectSplits then grows a cluster from
 * the largest group. Each step takes the unmerged group nearest the cluster centroid and joins it
 * to its nearest member with a vertical, horizontal or L-shaped split edge, built with -1 as the
 * third Edge argument.
 */
using System;
using System.Collections;
using System.Drawing;

class RectangleSplitter
{
	/// <summary>
	/// Regions keyed by their area as a float; EdgeIdComparer puts larger areas first, so every
	/// index loop in Separate runs from the largest region to the smallest.
	/// </summary>
	SortedList _edges;
	/// <summary>
	/// Value passed to each new EdgeRectangle, raised by one per AddRectangle.
	/// </summary>
	int _counter;

	public RectangleSplitter()
	{
		_edges = new SortedList(EdgeIdComparer.Instance);
		_counter = 0;
	}

	public void AddRectangle(ref Rectangle b)
	{
		float key = (float)(b.Width * b.Height);
		// Equal areas do not make Add throw, because EdgeIdComparer never returns 0; two 4x5
		// rectangles both stay stored under key 20.
		_edges.Add(key, new EdgeRectangle(b, _counter));
		_counter++;
	}

	/// <summary>
	/// Rectangles stay in _edges after this call, so a second Separate works on everything added so
	/// far.
	/// </summary>
	public Edge[] Separate()
	{
		// связать ребра
		int i, l = _edges.Count;
		for (i = 0; i < l; i++)
		{
			EdgeRectangle ei = (EdgeRectangle)_edges.GetByIndex(i);
			// A later region (equal or smaller area) that borders ei takes ei's Id, so it ends
			// with the Id of the last earlier region it borders. With order A, B, C where A
			// borders B and B borders C, B takes A's Id at i=0 and C takes it from B at i=1.
			for (int j = i + 1; j < l; j++)
			{
				EdgeRectangle ej = (EdgeRectangle)_edges.GetByIndex(j);
				if (ei.ShareBorderWith(ej))
				{
					ej.Id = ei.Id;
				}
			}
		}

		// сгруппировать ребра одной группы, объединить в множества
		Edge[] el;
		// Holds every region's edges first; CollectSplits appends the split edges after them.
		ArrayList unionEdges = new ArrayList();
		for (i = 0; i < l; i++)
		{
			EdgeRectangle e = (EdgeRectangle)_edges.GetByIndex(i);
			el = e.Edges;
			foreach (Edge x in el)
			{
				unionEdges.Add(x);
			}
		}

		// The counter stays past every stored Id, so later AddRectangle calls give unused Ids.
		_counter = l;
		// Regions go in largest first, so both the group list and each group's member list follow
		// descending area.
		ClusterTree tree = new ClusterTree();
		for (i = 0; i < l; i++)
		{
			EdgeRectangle e = (EdgeRectangle)_edges.GetByIndex(i);
			tree.Insert(e);
		}
		tree.CollectSplits(unionEdges);
		return (Edge[])unionEdges.ToArray(typeof(Edge));
	}

	class EdgeIdComparer : IComparer
	{
		static EdgeIdComparer _instance;
		public static EdgeIdComparer Instance
		{
			get
			{
				if (_instance == null)
					_instance = new EdgeIdComparer();
				return _instance;
			}
		}

		/// <summary>
		/// Returns 1 when y is larger, so larger areas sort earlier; equal values, including a key
		/// compared with itself, give -1.
		/// </summary>
		public int Compare(object x, object y)
		{
			float ax, ay;
			ax = (float)x;
			ay = (float)y;
			if (ay > ax)
			{
				return 1;
			}
			return -1;
		}
	}

	class ClusterTree
	{
		/// <summary>
		/// Ends of a doubly linked list of groups, in order of each Id's first appearance.
		/// </summary>
		RectangleGroup _first, _last;
		int _count;

		public ClusterTree()
		{
			_first = null;
			_last = null;
			_count = 0;
		}

		/// <summary>
		/// Searches the groups linearly for e.Id and appends e to the match, or starts a new group
		/// at the tail when none matches.
		/// </summary>
		public void Insert(EdgeRectangle e)
		{
			RectangleGroup g, l;
			if (_first == null)
			{
				g = new RectangleGroup(e);
				_last = _first = g;
				_count++;
			}
			else
			{
				l = _first;
				while (l != null)
				{
					if (l.id == e.Id)
					{
						l.Insert(e);
						break;
					}
					l = l.next;
				}
				if (l == null)
				{
					g = new RectangleGroup(e);
					_last.next = g;
					g.previous = _last;
					_last = g;
					_count++;
				}
			}
		}

		/// <summary>
		/// Returns the unmerged group whose center is nearest the cluster centroid; on ties the
		/// earlier group stays, because IsCloserTo needs a strictly smaller distance. Returns null
		/// once every group is merged, which ends CollectSplits.
		/// </summary>
		RectangleGroup NextGroup(GroupCluster cluster)
		{
			RectangleGroup next = null;
			for (RectangleGroup i = _first; i != null; i = i.next)
			{
				if (i.merged)
					continue;
				if (next == null || cluster.IsCloserTo(next, i))
				{
					next = i;
				}
			}
			return next;
		}

		/// <summary>
		/// Picks the group with the largest cached Area, keeping the first one on ties; returns
		/// null only when there are no groups.
		/// </summary>
		RectangleGroup LargestGroup()
		{
			RectangleGroup l = _first;
			for (RectangleGroup i = _first; i != null; i = i.next)
			{
				if (i.Area > l.Area)
				{
					l = i;
				}
			}
			return l;
		}

		/// <summary>
		/// With n groups this makes n-1 calls to AddSplitWith, one for each group joined to the
		/// cluster.
		/// </summary>
		public void CollectSplits(ArrayList unionEdges)
		{
			RectangleGroup g = LargestGroup();
			if (g == null)
				return;

			GroupCluster cluster = new GroupCluster(g);
			g = NextGroup(cluster);
			while (g != null)
			{
				cluster.Insert(g, unionEdges);
				g = NextGroup(cluster);
			}
		}

		class LinkedEdge
		{
			public readonly EdgeRectangle Region;
			public LinkedEdge previous;
			public LinkedEdge next;

			public LinkedEdge(EdgeRectangle e)
			{
				Region = e;
				previous = next = null;
			}
		}

		class RectangleGroup
		{
			public readonly int id;
			public LinkedEdge members;
			public LinkedEdge lastMember;
			public RectangleGroup previous;
			public RectangleGroup next;
			/// <summary>
			/// Set once the group belongs to the GroupCluster; NextGroup skips such groups.
			/// </summary>
			public bool merged;
			/// <summary>
			/// Union of the members' Bounds, kept up by the constructor and Insert; Area and the
			/// center properties read these fields, not the Bounds property.
			/// </summary>
			int _left;
			int _top;
			int _right;
			int _bottom;

			/// <summary>
			/// Built from the members' non-degenerate edges rather than the cached box; gives
			/// Rectangle.Empty when no such edge exists.
			/// </summary>
			public Rectangle Bounds
			{
				get
				{
					int left = int.MaxValue, top = int.MaxValue;
					int right = int.MinValue, bottom = int.MinValue;
					for (LinkedEdge n = members; n != null; n = n.next)
					{
						Edge[] edges = n.Region.Edges;
						if (edges == null)
							continue;
						foreach (Edge s in edges)
						{
							if (s.IsDegenerate)
								continue;
							left = Math.Min(left, Math.Min(s.Start.X, s.End.X));
							right = Math.Max(right, Math.Max(s.Start.X, s.End.X));
							top = Math.Min(top, Math.Min(s.Start.Y, s.End.Y));
							bottom = Math.Max(bottom, Math.Max(s.Start.Y, s.End.Y));
						}
					}
					if (left == int.MaxValue || top == int.MaxValue || right == int.MinValue || bottom == int.MinValue)
						return Rectangle.Empty;
					return new Rectangle(left, top, right - left, bottom - top);
				}
			}

			public int Area
			{
				get { return (_right - _left) * (_bottom - _top); }
			}

			public int CenterX
			{
				// Integer midpoint, truncated: left 0 and right 5 give 2.
				get { return (_right + _left) / 2; }
			}

			public int CenterY
			{
				get { return (_bottom + _top) / 2; }
			}

			/// <summary>
			/// Takes the members' vertical edges whose Y span strictly contains CenterY and returns
			/// the largest Start.X, or int.MinValue when none qualifies. The next three properties
			/// do the same for the smallest X, and for horizontal edges straddling CenterX with the
			/// smallest or largest Y.
			/// </summary>
			public int ClosestLeftX
			{
				get
				{
					int cy = CenterY;
					int res = int.MinValue;
					foreach (Edge e in VerticalEdges)
					{
						int s = Math.Min(e.Start.Y, e.End.Y);
						int f = Math.Max(e.Start.Y, e.End.Y);
						if (s < cy && f > cy && e.Start.X > res)
							res = e.Start.X;
					}
					return res;
				}
			}

			public int ClosestRightX
			{
				get
				{
					int cy = CenterY;
					int res = int.MaxValue;
					foreach (Edge e in VerticalEdges)
					{
						int s = Math.Min(e.Start.Y, e.End.Y);
						int f = Math.Max(e.Start.Y, e.End.Y);
						if (s < cy && f > cy && e.Start.X < res)
							res = e.Start.X;
					}
					return res;
				}
			}

			public int ClosestUpperY
			{
				get
				{
					int cx = CenterX;
					int res = int.MaxValue;
					foreach (Edge e in HorizontalEdges)
					{
						int s = Math.Min(e.Start.X, e.End.X);
						int f = Math.Max(e.Start.X, e.End.X);
						if (s < cx && f > cx && e.Start.Y < res)
							res = e.Start.Y;
					}
					return res;
				}
			}

			public int ClosestLowerY
			{
				get
				{
					int cx = CenterX;
					int res = int.MinValue;
					foreach (Edge e in HorizontalEdges)
					{
						int s = Math.Min(e.Start.X, e.End.X);
						int f = Math.Max(e.Start.X, e.End.X);
						if (s < cx && f > cx && e.Start.Y > res)
							res = e.Start.Y;
					}
					return res;
				}
			}

			public RectangleGroup(EdgeRectangle e)
			{
				id = e.Id;
				members = lastMember = new LinkedEdge(e);
				previous = null;
				next = null;
				merged = false;
				_left = e.Bounds.X;
				_top = e.Bounds.Y;
				_right = e.Bounds.Right;
				_bottom = e.Bounds.Bottom;
			}

			public void Insert(EdgeRectangle e)
			{
				LinkedEdge le = new LinkedEdge(e);
				lastMember.next = le;
				le.previous = lastMember;
				lastMember = le;
				_left = Math.Min(e.Bounds.X, _left);
				_top = Math.Min(e.Bounds.Y, _top);
				_right = Math.Max(e.Bounds.Right, _right);
				_bottom = Math.Max(e.Bounds.Bottom, _bottom);
			}

			/// <summary>
			/// Gathered anew from all members on each access.
			/// </summary>
			ArrayList VerticalEdges
			{
				get
				{
					ArrayList res = new ArrayList();
					for (LinkedEdge n = members; n != null; n = n.next)
					{
						n.Region.CollectVerticalEdges(res);
					}
					return res;
				}
			}

			ArrayList HorizontalEdges
			{
				get
				{
					ArrayList res = new ArrayList();
					for (LinkedEdge n = members; n != null; n = n.next)
					{
						n.Region.CollectHorizontalEdges(res);
					}
					return res;
				}
			}

			/// <summary>
			/// False when either edge has no X extent; otherwise true when the closed X ranges
			/// meet, so [0,5] and [5,9] count as overlapping.
			/// </summary>
			bool OverlapsAlongX(Edge a, Edge b)
			{
				int minA = Math.Min(a.Start.X, a.End.X);
				int minB = Math.Min(b.Start.X, b.End.X);
				int maxA = Math.Max(a.Start.X, a.End.X);
				int maxB = Math.Max(b.Start.X, b.End.X);
				if (minA == maxA || minB == maxB)
					return false;
				return !(maxA < minB || minA > maxB) || maxB >= minA && !(minB > maxA);
			}

			bool OverlapsAlongY(Edge a, Edge b)
			{
				int minA = Math.Min(a.Start.Y, a.End.Y);
				int minB = Math.Min(b.Start.Y, b.End.Y);
				int maxA = Math.Max(a.Start.Y, a.End.Y);
				int maxB = Math.Max(b.Start.Y, b.End.Y);
				if (minA == maxA || minB == maxB)
					return false;
				return !(maxA < minB || minA > maxB) || maxB >= minA && !(minB > maxA);
			}

			/// <summary>
			/// Joins the two groups with a vertical edge. Among pairs of own and foreign horizontal
			/// edges that overlap in X, picks the pair with the smallest Start.Y gap, keeping the
			/// first found on ties; adds nothing when no pair overlaps.
			/// </summary>
			void AddVerticalSplit(RectangleGroup other, ArrayList unionEdges)
			{
				ArrayList own = HorizontalEdges;
				ArrayList foreign = other.HorizontalEdges;
				int best = int.MaxValue;
				int bestOwn = -1, bestForeign = -1;
				for (int i = 0; i < own.Count; i++)
				{
					Edge a = (Edge)own[i];
					for (int j = 0; j < foreign.Count; j++)
					{
						Edge b = (Edge)foreign[j];
						if (!OverlapsAlongX(a, b))
							continue;
						int d = Math.Abs(a.Start.Y - b.Start.Y);
						if (d < best)
						{
							best = d;
							bestOwn = i;
							bestForeign = j;
						}
					}
				}
				if (best == int.MaxValue)
					return;

				Edge r = (Edge)own[bestOwn];
				Edge s = (Edge)foreign[bestForeign];
				Edge shorter, longer;
				// The edge with the smaller X extent counts as shorter; on equal extents the own
				// edge r does.
				if (Math.Abs(r.End.X - r.Start.X) > Math.Abs(s.End.X - s.Start.X))
				{
					shorter = s;
					longer = r;
				}
				else
				{
					shorter = r;
					longer = s;
				}
				Point p1 = new Point(0, shorter.Start.Y);
				Point p2 = new Point(0, longer.Start.Y);
				// Takes the shorter edge's midpoint and moves it to the shorter edge's end toward
				// the longer one when it falls outside the longer's X range. Shorter 0..4 at y 10
				// and longer 3..20 at y 30 give midpoint 2, moved to 4, so the split runs from
				// (4,10) to (4,30).
				int x = (shorter.Start.X + shorter.End.X) / 2;
				int min = Math.Min(longer.Start.X, longer.End.X);
				int max = Math.Max(longer.Start.X, longer.End.X);
				if (x < min)
					x = Math.Max(shorter.Start.X, shorter.End.X);
				else if (x > max)
					x = Math.Min(shorter.Start.X, shorter.End.X);
				p1.X = x;
				p2.X = x;
				unionEdges.Add(new Edge(ref p1, ref p2, -1));
			}

			/// <summary>
			/// Mirrors AddVerticalSplit with the axes swapped: it pairs vertical edges that overlap
			/// in Y, takes the smallest X gap and adds a horizontal edge at the shorter edge's
			/// clamped middle Y.
			/// </summary>
			void AddHorizontalSplit(RectangleGroup other, ArrayList unionEdges)
			{
				ArrayList own = VerticalEdges;
				ArrayList foreign = other.VerticalEdges;
				int best = int.MaxValue;
				int bestOwn = -1, bestForeign = -1;
				for (int i = 0; i < own.Count; i++)
				{
					Edge a = (Edge)own[i];
					for (int j = 0; j < foreign.Count; j++)
					{
						Edge b = (Edge)foreign[j];
						if (!OverlapsAlongY(a, b))
							continue;
						int d = Math.Abs(a.Start.X - b.Start.X);
						if (d < best)
						{
							best = d;
							bestOwn = i;
							bestForeign = j;
						}
					}
				}
				if (best == int.MaxValue)
					return;

				Edge r = (Edge)own[bestOwn];
				Edge s = (Edge)foreign[bestForeign];
				Edge shorter, longer;
				if (Math.Abs(r.End.Y - r.Start.Y) > Math.Abs(s.End.Y - s.Start.Y))
				{
					shorter = s;
					longer = r;
				}
				else
				{
					shorter = r;
					longer = s;
				}
				Point p1 = new Point(shorter.Start.X, 0);
				Point p2 = new Point(longer.Start.X, 0);
				int y = (shorter.Start.Y + shorter.End.Y) / 2;
				int min = Math.Min(longer.Start.Y, longer.End.Y);
				int max = Math.Max(longer.Start.Y, longer.End.Y);
				if (y < min)
					y = Math.Max(shorter.Start.Y, shorter.End.Y);
				else if (y > max)
					y = Math.Min(shorter.Start.Y, shorter.End.Y);
				p1.Y = y;
				p2.Y = y;
				unionEdges.Add(new Edge(ref p1, ref p2, -1));
			}

			/// <summary>
			/// Adds an L-shaped pair of edges. The first runs along this group's CenterY, from
			/// ClosestRightX when other lies to the left (else ClosestLeftX), to other's CenterX.
			/// The second runs down other's CenterX to ClosestUpperY when other lies at larger Y,
			/// else to ClosestLowerY.
			/// </summary>
			void AddCornerSplit(RectangleGroup other, ArrayList unionEdges)
			{
				int x = other.CenterX < CenterX ? ClosestRightX : ClosestLeftX;
				int y = other.CenterY > CenterY ? other.ClosestUpperY : other.ClosestLowerY;
				Point p1 = new Point(x, CenterY);
				Point corner = new Point(other.CenterX, CenterY);
				Point p2 = new Point(other.CenterX, y);
				unionEdges.Add(new Edge(ref p1, ref corner, -1));
				unionEdges.Add(new Edge(ref corner, ref p2, -1));
			}

			/// <summary>
			/// Uses the edge-derived Bounds. X ranges that overlap, not just touch, lead to a
			/// vertical split; otherwise overlapping Y ranges lead to a horizontal one. Otherwise
			/// the group with the larger Bounds area makes the corner split, and other makes it on
			/// equal areas.
			/// </summary>
			public void AddSplitWith(RectangleGroup other, ArrayList unionEdges)
			{
				Rectangle a = Bounds;
				Rectangle b = other.Bounds;
				if (!(a.Right <= b.X || a.X >= b.Right) || b.Right > a.X && b.X < a.Right)
				{
					AddVerticalSplit(other, unionEdges);
				}
				else if (!(a.Bottom <= b.Y || a.Y >= b.Bottom) || b.Bottom > a.Y && b.Y < a.Bottom)
				{
					AddHorizontalSplit(other, unionEdges);
				}
				else if (a.Height * a.Width > b.Height * b.Width)
				{
					AddCornerSplit(other, unionEdges);
				}
				else
				{
					other.AddCornerSplit(this, unionEdges);
				}
			}
		}

		class GroupCluster
		{
			/// <summary>
			/// Members in join order; never empty, since the constructor adds the seed group.
			/// </summary>
			ArrayList groups;

			/// <summary>
			/// Truncated average of the member centers; count is at least 1.
			/// </summary>
			public Point Centroid
			{
				get
				{
					int x = 0, y = 0;
					int count = groups.Count;
					foreach (RectangleGroup g in groups)
					{
						x += g.CenterX;
						y += g.CenterY;
					}
					return new Point(x / count, y / count);
				}
			}

			public GroupCluster(RectangleGroup g)
			{
				g.merged = true;
				groups = new ArrayList();
				groups.Add(g);
			}

			/// <summary>
			/// Centers 3 apart in X and 4 in Y give 25; comparing squares needs no square root.
			/// </summary>
			int SquaredDistanceTo(RectangleGroup a, RectangleGroup b)
			{
				int dx = a.CenterX - b.CenterX;
				int dy = a.CenterY - b.CenterY;
				return dx * dx + dy * dy;
			}

			/// <summary>
			/// Finds the member whose center is nearest g (the earliest on ties) and adds the split
			/// between them, then adds g, so g is never matched with itself.
			/// </summary>
			public void Insert(RectangleGroup g, ArrayList unionEdges)
			{
				g.merged = true;
				RectangleGroup nearest = (RectangleGroup)groups[0];
				int count = groups.Count;
				if (count > 1)
				{
					int best = SquaredDistanceTo(nearest, g);
					for (int i = 1; i < count; i++)
					{
						RectangleGroup candidate = (RectangleGroup)groups[i];
						int d = SquaredDistanceTo(candidate, g);
						if (d < best)
						{
							best = d;
							nearest = candidate;
						}
					}
				}
				nearest.AddSplitWith(g, unionEdges);
				groups.Add(g);
			}

			/// <summary>
			/// True only when candidate is strictly nearer the centroid than current, by squared
			/// distance.
			/// </summary>
			public bool IsCloserTo(RectangleGroup current, RectangleGroup candidate)
			{
				Point c = Centroid;
				int dxCurrent = c.X - current.CenterX;
				int dxCandidate = c.X - candidate.CenterX;
				int dyCurrent = c.Y - current.CenterY;
				int dyCandidate = c.Y - candidate.CenterY;
				return dxCurrent * dxCurrent + dyCurrent * dyCurrent > dxCandidate * dxCandidate + dyCandidate * dyCandidate;
			}
		}
	}
}
