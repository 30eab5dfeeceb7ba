using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor;

namespace CommonTools.Algorithms.Tracking
{
    /// <summary>
    /// An object found on a frame: its rectangle as shares of the frame's width and height, its label and confidence.
    /// </summary>
    public class DetectedObject
    {
        public DetectedObject(float left, float top, float width, float height, string label, float confidence)
        {
            Rect = new Rect(left, top, width, height);
            Label = label;
            Confidence = confidence;
        }

        public Rect Rect { get; private set; }

        public string Label { get; private set; }

        public float Confidence { get; private set; }
    }

    /// <summary>
    /// Follows the objects found on consecutive frames as trajectories: each frame's objects (smaller ones than the
    /// minimum size left aside) extend the nearest active trajectories, where each was expected to be by then (its
    /// predicted rectangle); an object that extends none starts a trajectory. A trajectory that got no object for
    /// MaxLostFrames frames is finished: the active trajectories still list it after that frame, so its whole path is
    /// seen once finished, and it is resolved at the next frame.
    /// Values chosen: an object extends a trajectory whose predicted centre lies within MaxMatchDistance (shares of
    /// the frame), and MaxLostFrames is 5.
    /// </summary>
    public class ObjectDetector
    {
        private const int MaxLostFrames = 5;
        private const double MaxMatchDistance = 0.25;

        private readonly bool _useVisualTracking;
        private readonly IImageResizer _imageResizer;
        private readonly float _minObjWidth;
        private readonly float _minObjHeight;
        private readonly List<Trajectory> _active = new List<Trajectory>();
        private readonly List<Trajectory> _resolved = new List<Trajectory>();

        /// <summary>
        /// useVisualTracking: the objects would also be followed on the pictures between detections (the resizer
        /// scales them); without it a trajectory's nodes are the detections only.
        /// </summary>
        public ObjectDetector(bool useVisualTracking, IImageResizer imageResizer, float minObjWidth, float minObjHeight)
        {
            _useVisualTracking = useVisualTracking;
            _imageResizer = imageResizer;
            _minObjWidth = minObjWidth;
            _minObjHeight = minObjHeight;
        }

        /// <summary>The objects found on a frame (the frame's time is the nodes' time); objectData goes with their nodes.</summary>
        public void AddFrameObjects(ImageData image, List<DetectedObject> objects, TrackerObjectData objectData)
        {
            _resolved.AddRange(_active.Where(t => t.IsFinished));
            _active.RemoveAll(t => t.IsFinished);

            var time = image.Timestamp;
            var unmatched = objects.Where(o => o.Rect.Width >= _minObjWidth && o.Rect.Height >= _minObjHeight).ToList();
            var candidates = new List<Tuple<double, Trajectory, DetectedObject>>();
            foreach (var trajectory in _active)
            {
                var predicted = trajectory.GetPredictedRect(time);
                var expected = new Point(predicted.Left + predicted.Width / 2, predicted.Top + predicted.Height / 2);
                foreach (var obj in unmatched)
                {
                    var distance = (Center(obj.Rect) - expected).Length;
                    if (distance <= MaxMatchDistance)
                        candidates.Add(Tuple.Create(distance, trajectory, obj));
                }
            }

            var extended = new HashSet<Trajectory>();
            foreach (var candidate in candidates.OrderBy(c => c.Item1))
            {
                if (extended.Contains(candidate.Item2) || !unmatched.Contains(candidate.Item3))
                    continue;
                candidate.Item2.AddNode(new TrajectoryNode(candidate.Item3.Rect, time, objectData, false), false);
                extended.Add(candidate.Item2);
                unmatched.Remove(candidate.Item3);
            }

            foreach (var trajectory in _active.Where(t => !extended.Contains(t)))
            {
                trajectory.AddNode(null, true);
                if (trajectory.FramesWithoutUpdate >= MaxLostFrames)
                    trajectory.IsFinished = true;
            }

            foreach (var obj in unmatched)
            {
                var trajectory = new Trajectory();
                trajectory.AddNode(new TrajectoryNode(obj.Rect, time, objectData, false), false);
                _active.Add(trajectory);
            }
        }

        /// <summary>The trajectories finished before the last frame and not yet handed out (each is handed out once).</summary>
        public List<Trajectory> TakeResolvedTrajectories()
        {
            var resolved = _resolved.ToList();
            _resolved.Clear();
            return resolved;
        }

        /// <summary>The trajectories followed at the last frame, those it finished among them.</summary>
        public List<Trajectory> GetActiveTrajectories()
        {
            return _active.ToList();
        }

        private static Point Center(Rect rect)
        {
            return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }
    }
}
