/*
 * Immutable link from a record Id to one compressed face image and its compressed index. The index
 * struct is copied in, but the byte arrays inside both values remain shared with the caller.
 */
using System;

namespace FaceRecognition.Common
{
	/// <summary>
	/// Face record photo and indexes
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FaceRecordBinaryData
	{
		private readonly Guid _recordId;
		private readonly ImageCompressed24Bit _faceImage;
		private readonly FaceCompressedIndex _faceCompressedIndex;

		public FaceRecordBinaryData(Guid recordId, ImageCompressed24Bit faceImage,
			FaceCompressedIndex faceCompressedIndex)
		{
			_recordId = recordId;
			_faceImage = faceImage;
			_faceCompressedIndex = faceCompressedIndex;
		}

		public Guid RecordId => _recordId;

		public ImageCompressed24Bit FaceImage => _faceImage;

		public FaceCompressedIndex FaceCompressedIndex => _faceCompressedIndex;
	}
}
