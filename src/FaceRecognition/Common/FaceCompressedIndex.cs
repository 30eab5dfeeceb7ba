/*
 * Pairs a byte array of face features with a format version byte; a null array marks a face that
 * yielded no index.
 */
using System;
using System.Runtime.Serialization;

namespace FaceRecognition.Common
{
	[Serializable]
	[GardalorSerializable]
	public struct FaceCompressedIndex
	{
		public readonly byte[] Bytes;

		/// <summary>
		/// Optional so data serialized without it still loads, leaving it 0; Version casts the raw
		/// byte unchecked.
		/// </summary>
		[OptionalField]
		private readonly byte _version;

		public FaceCompressedIndex(byte[] bytes, byte version = 1)
		{
			Bytes = bytes;
			_version = version;
		}

		public bool IsRecognizableFace => Bytes != null;

		public IndexVersion Version => (IndexVersion)_version;
	}
}
