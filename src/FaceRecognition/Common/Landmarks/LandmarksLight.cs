/*
 * Builds a five-point landmark set from ten floats read as x,y pairs, in the order left eye, right
 * eye, nose, left mouth edge and right mouth edge. It computes once how far the nose sits from the
 * midpoint between the eyes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FaceRecognition.Common.Landmarks
{
    [Serializable]
    [GardalorSerializable]
    public sealed class LandmarksLight : ILandmarks
    {
        private readonly float _horizontalAngle;
        private readonly PointF _leftEye;
        private readonly PointF _leftMouthEdge;
        private readonly PointF _nose;
        private readonly PointF _rightEye;
        private readonly PointF _rightMouthEdge;

        /// <summary>
        /// Only the first ten values are read.
        /// </summary>
        public LandmarksLight(IReadOnlyList<float> landmarks)
        {
            _leftEye = new PointF(landmarks[0], landmarks[1]);
            _rightEye = new PointF(landmarks[2], landmarks[3]);
            _nose = new PointF(landmarks[4], landmarks[5]);
            _leftMouthEdge = new PointF(landmarks[6], landmarks[7]);
            _rightMouthEdge = new PointF(landmarks[8], landmarks[9]);

            _horizontalAngle = GetHorizontalAngleByNosePosition(LeftEye, RightEye, Nose);
        }

        public PointF LeftEye => _leftEye;
        public PointF RightEye => _rightEye;
        public PointF Nose => _nose;
        public PointF LeftMouthEdge => _leftMouthEdge;
        public PointF RightMouthEdge => _rightMouthEdge;

        public float HorizontalAngle => _horizontalAngle;

        /// <summary>
        /// Returns the absolute gap between the eye midpoint X and the nose X, divided by the eye
        /// distance; this is a ratio, not degrees. Eyes at X 40 and 60 with the nose at 55 give
        /// 5/20 = 0.25, and a centred nose gives 0. The result turns negative if the right eye lies
        /// left of the left eye, and equal eye X values divide by zero.
        /// </summary>
        public static float GetHorizontalAngleByNosePosition(
            PointF leftEye,
            PointF rightEye,
            PointF nose)
        {
            var eyesDistance = rightEye.X - leftEye.X;
            return Math.Abs(leftEye.X + eyesDistance / 2 - nose.X) / eyesDistance;
        }
    }
}
