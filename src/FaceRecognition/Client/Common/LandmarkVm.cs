/*
 * Holds the five facial landmark positions in display coordinates for the selector view, plus
 * flags for showing them and for a failed analysis. ShiftAndScaleLandmarks fills the positions
 * from a detection result. It uses the helper given at construction to offset each point for its
 * marker.
 */
#region

using System.Windows;
using FaceRecognition.Common.Landmarks;
using GUISDK.Helpers;

#endregion

namespace FaceRecognition.Client.Common
{
    internal class LandmarkVm : BaseViewModel
    {
        private readonly FaceSelectorHelper _faceSelectorHelper;

        public LandmarkVm(FaceSelectorHelper faceSelectorHelper)
        {
            _faceSelectorHelper = faceSelectorHelper;
            AreLandmarksVisible = false;
        }

        public Point LeftEye
        {
            get { return NotifyPropertyGet(() => LeftEye); }
            set { NotifyPropertySet(() => LeftEye, value); }
        }

        public Point RightEye
        {
            get { return NotifyPropertyGet(() => RightEye); }
            set { NotifyPropertySet(() => RightEye, value); }
        }

        public Point Nose
        {
            get { return NotifyPropertyGet(() => Nose); }
            set { NotifyPropertySet(() => Nose, value); }
        }

        public Point LeftMouth
        {
            get { return NotifyPropertyGet(() => LeftMouth); }
            set { NotifyPropertySet(() => LeftMouth, value); }
        }

        public Point RightMouth
        {
            get { return NotifyPropertyGet(() => RightMouth); }
            set { NotifyPropertySet(() => RightMouth, value); }
        }

        public bool AreLandmarksVisible
        {
            get { return NotifyPropertyGet(() => AreLandmarksVisible); }
            set { NotifyPropertySet(() => AreLandmarksVisible, value); }
        }

        public bool IsLandmarkProcessingFailed
        {
            get { return NotifyPropertyGet(() => IsLandmarkProcessingFailed); }
            set { NotifyPropertySet(() => IsLandmarkProcessingFailed, value); }
        }

        /// <summary>
        /// faceRectAbs is read as fractions of oldfaceRectAbs: it is scaled by that rect's size and
        /// shifted by its position. Because Rect is a struct, the caller's value is unchanged.
        /// Example: frame (50,40,200,200) and face (0.1,0.2,0.5,0.5) give (70,80,100,100), and a
        /// left eye at (0.3,0.4) then lands at (94,114) after the 6-unit marker offset.
        /// </summary>
        public void ShiftAndScaleLandmarks(ILandmarks landmarks, Rect faceRectAbs, Rect oldfaceRectAbs)
        {
            faceRectAbs.Scale(oldfaceRectAbs.Width, oldfaceRectAbs.Height);
            faceRectAbs.X += oldfaceRectAbs.X;
            faceRectAbs.Y += oldfaceRectAbs.Y;
            LeftEye = _faceSelectorHelper.GetAbsLandmark(landmarks.LeftEye, faceRectAbs);
            RightEye = _faceSelectorHelper.GetAbsLandmark(landmarks.RightEye, faceRectAbs);
            Nose = _faceSelectorHelper.GetAbsLandmark(landmarks.Nose, faceRectAbs);
            LeftMouth = _faceSelectorHelper.GetAbsLandmark(landmarks.LeftMouthEdge, faceRectAbs);
            RightMouth = _faceSelectorHelper.GetAbsLandmark(landmarks.RightMouthEdge, faceRectAbs);
        }
    }
}
