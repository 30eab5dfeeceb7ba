/*
 * Records one trajectory sample, with the object's rectangle, its time, its TrackerObjectData and
 * the CreatedByMosse flag, all set only by the constructor.
 */
using System;
using System.Windows;

namespace CommonTools.Algorithms.Tracking
{
	using Rect = System.Windows.Rect;

	[GardalorSerializable]
	[Serializable]
	public sealed class TrajectoryNode
	{
		/// <summary>
		/// ObjPoint takes its center from this rectangle: Left 10, Top 20, Width 4 and Height 6
		/// give the point (12, 23).
		/// </summary>
		public Rect ObjRect { get; }

		public DateTime Time { get; }

		/// <summary>
		/// The center is computed from ObjRect on every access.
		/// </summary>
		public Point ObjPoint => new Point(ObjRect.Left + ObjRect.Width / 2.0, ObjRect.Top + ObjRect.Height / 2.0);

		public bool CreatedByMosse { get; }

		public TrackerObjectData Data { get; }

		public TrajectoryNode(Rect objRect, DateTime time, TrackerObjectData data, bool createdByMosse)
		{
			this.ObjRect = objRect;
			this.Time = time;
			this.Data = data;
			this.CreatedByMosse = createdByMosse;
		}
	}
}
