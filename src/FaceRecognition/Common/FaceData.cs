/*
 * Immutable holder of a face rectangle, its landmarks and its index bytes. GetEmptyFaceData
 * returns Rect.Empty with null landmarks and a null index. The index array is kept by reference,
 * so later changes to the caller's array show through.
 */
using System;
using System.Windows;
using FaceRecognition.Common.Landmarks;

namespace FaceRecognition.Common
{
	[Serializable]
	[GardalorSerializable]
	public sealed class FaceData
	{
		private readonly Rect _faceRect;
		private readonly ILandmarks _landmarks;
		private readonly byte[] _index;

		public FaceData(Rect faceRect, ILandmarks landmarks, byte[] index)
		{
			_faceRect = faceRect;
			_landmarks = landmarks;
			_index = index;
		}

		public Rect FaceRect => _faceRect;
		public ILandmarks Landmarks => _landmarks;
		public byte[] Index => _index;

		public static FaceData GetEmptyFaceData()
		{
			return new FaceData(Rect.Empty, null, null);
		}
	}
}
