using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FaceRecognition.Common
{
	/// <summary>
	/// Описание примеров лиц для идентификации
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FacePatterns
	{
		/// <summary>
		/// This is a static setting, so it is not part of an instance's serialized state; the
		/// attribute has no effect here.
		/// </summary>
		[NonSerialized]
		public static int MaxPhotosPerPersonCount = 5;

		public int PortraitIndex;

		/// <summary>
		/// Throws if PortraitIndex is outside the list. It returns the full frame, not the cropped
		/// photo.
		/// </summary>
		public ImageCompressed24Bit GetPortrait()
		{
			return Array[PortraitIndex].CompressedFrame;
		}

		/// <summary>
		/// Массив примеров
		/// </summary>
		public List<FacePattern> Array = new List<FacePattern>();
	}

	[Serializable]
	[GardalorSerializable]
	public class FacePattern
	{
        /// <summary>
        /// Фотография лица
        /// </summary>
		public ImageCompressed24Bit CompressedPhoto;
		
		/// <summary>
		/// Полный кадр
		/// </summary>
		public ImageCompressed24Bit CompressedFrame;

		/// <summary>
		/// Бинарное представление выделенных из лица признаков
		/// </summary>
		public FaceCompressedIndex BinaryIndex;

		public FacePattern(ImageCompressed24Bit frame, FaceCompressedIndex binaryIndex)
        {
            CompressedFrame = frame;
            BinaryIndex = binaryIndex;
        }

		/// <summary>
		/// The face photo is always dropped after deserialization; only the frame and the index are
		/// kept.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			CompressedPhoto = null;
		}
	}
}
