/*
 * Holds a list of trajectory points, a list of status strings and a Guid. Both lists are stored
 * and exposed by reference, so anyone holding them can change their contents.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace FaceRecognition.Common
{
	[Serializable]
	[GardalorSerializable]
	public class FaceDebugData
	{
		private readonly List<Point> _trajectory;
		private readonly List<string> _trajectoryStatus;
		private readonly Guid _id;

		public FaceDebugData(List<Point> trajectory, List<string> trajectoryStatus, Guid id)
		{
			_trajectory = trajectory;
			_trajectoryStatus = trajectoryStatus;
			_id = id;
		}

		public List<Point> Trajectory => _trajectory;
		public List<string> TrajectoryStatus => _trajectoryStatus;
		public Guid Id => _id;
	}
}
