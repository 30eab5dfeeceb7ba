/*
 * Builds a face landmark set from a flat float array of x,y pairs followed by three head angles,
 * and derives eye, nose and mouth-corner points from fixed point indices. The array constructor
 * chains through GetPoints and the private constructor before its body runs, so _points is already
 * set when its count is used to locate the angles. The other public constructor takes ready-made
 * points and angles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FaceRecognition.Common.Landmarks
{
    [Serializable]
    [GardalorSerializable]
    public sealed class LandmarksComplete : ILandmarks
    {
        /// <summary>
        /// Number of trailing values after the points: with 68 points the array holds 136
        /// coordinates plus 3, and (139-3)/2 gives back 68.
        /// </summary>
        private const int AnglesCount = 3;

        private readonly IReadOnlyList<PointF> _points;
        private readonly PointF _leftEye;
        private readonly PointF _leftMouthEdge;
        private readonly PointF _nose;
        private readonly PointF _rightEye;
        private readonly PointF _rightMouthEdge;

        private readonly float _yaw;
        private readonly float _pitch;
        private readonly float _roll;

        /// <summary>
        /// The angles sit right after the points, so with 68 points yaw, pitch and roll are at
        /// indices 136, 137 and 138. Only yaw is made non-negative; pitch and roll keep their sign.
        /// </summary>
        public LandmarksComplete(float[] landmarksData)
            : this(GetPoints(landmarksData))
        {
            _yaw = Math.Abs(landmarksData[_points.Count * 2]);
            _pitch = landmarksData[_points.Count * 2 + 1];
            _roll = landmarksData[_points.Count * 2 + 2];
        }

        /// <summary>
        /// Stores yaw as given, so a negative yaw stays negative, unlike in the array constructor.
        /// </summary>
        public LandmarksComplete(IReadOnlyList<PointF> points, float yaw, float pitch, float roll)
            : this(points)
        {
            _yaw = yaw;
            _pitch = pitch;
            _roll = roll;
        }

        /// <summary>
        /// Needs at least 65 points because index 64 is the highest one read; fewer make the list
        /// indexer throw.
        /// </summary>
        private LandmarksComplete(IReadOnlyList<PointF> points)
        {
            _points = points;
            _leftEye = MiddlePoint(_points[36], _points[39]);
            _rightEye = MiddlePoint(_points[42], _points[45]);
            _nose = _points[30];
            _leftMouthEdge = MiddlePoint(_points[48], _points[60]);
            _rightMouthEdge = MiddlePoint(_points[64], _points[54]);
        }

        public IReadOnlyList<PointF> Points => _points;
        public PointF LeftEye => _leftEye;
        public PointF RightEye => _rightEye;
        public PointF Nose => _nose;
        public PointF LeftMouthEdge => _leftMouthEdge;
        public PointF RightMouthEdge => _rightMouthEdge;

        public float Yaw => _yaw;
        public float Pitch => _pitch;
        public float Roll => _roll;

        private static PointF MiddlePoint(PointF point1, PointF point2)
        {
            float middleX = (point1.X + point2.X) / 2f;
            float middleY = (point1.Y + point2.Y) / 2f;
            return new PointF(middleX, middleY);
        }

        private static IReadOnlyList<PointF> GetPoints(float[] landmarksData)
        {
            // Integer division ignores a single leftover value before the angles.
            int count = (landmarksData.Length - AnglesCount) / 2;
            var landmarks = new List<PointF>(count);
            for (int i = 0; i < count; i++)
            {
                float x = landmarksData[i * 2];
                float y = landmarksData[i * 2 + 1];
                var landmark = new PointF(x, y);
                landmarks.Add(landmark);
            }
            return landmarks;
        }
    }
}
