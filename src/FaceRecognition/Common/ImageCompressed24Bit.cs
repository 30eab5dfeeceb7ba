/*
 * Compressed image bytes whose Equals compares Data byte by byte; for a null argument the lifted
 * length comparison differs, so the result is false.
 */
using System;
namespace FaceRecognition.Common
{
	[Serializable]
	[GardalorSerializable]
	public class ImageCompressed24Bit:IEquatable<ImageCompressed24Bit>
	{
		public byte[] Data;

		public bool Equals(ImageCompressed24Bit other)
		{
			if (other?.Data.Length != Data.Length)
			{
				return false;
			}
			for (int i = 0; i < Data.Length; i++)
			{
				if (Data[i]!=other.Data[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
