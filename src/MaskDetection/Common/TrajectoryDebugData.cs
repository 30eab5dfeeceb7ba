/*
 * Debug record for one tracked trajectory: its points, a list of per-node statuses and an
 * identifying Guid.
 */
namespace MaskDetection.Common
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using Gardalor;

    [Serializable]
    [GardalorSerializable]
    public class TrajectoryDebugData
    {
        private readonly List<Point> _trajectory;
        private readonly List<TrajectoryNodeDebugStatus> _trajectoryStatus;
        private readonly Guid _id;

        /// <summary>
        /// Both lists are stored as given. Nothing here checks them for null or keeps them the same
        /// length, so readers pairing points with statuses by index must check this themselves.
        /// </summary>
        public TrajectoryDebugData(List<Point> trajectory, List<TrajectoryNodeDebugStatus> trajectoryStatus, Guid id)
        {
            _trajectory = trajectory;
            _trajectoryStatus = trajectoryStatus;
            _id = id;
        }

        public List<Point> Trajectory { get { return _trajectory; } }
        public List<TrajectoryNodeDebugStatus> TrajectoryStatus { get { return _trajectoryStatus; } }
        public Guid Id { get { return _id; } }
    }
}
