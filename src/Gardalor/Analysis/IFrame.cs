using System;

namespace Gardalor.Analysis
{
	/// <summary>A decoded frame as a motion detector reads it: BGR24 rows, and YCbCr planes (Y first) when at hand.</summary>
	public interface IFrame
	{
		int GetWidth();

		int GetHeight();

		byte[] GetBgr24Bytes();

		/// <summary>Null when the frame holds no YCbCr picture.</summary>
		byte[] GetYCbCrBytes();
	}

	/// <summary>A frame's place in the stream: when it was taken, and whether it depends on earlier frames.</summary>
	public interface ITimestampedFrame
	{
		DateTime GetTimestamp();

		bool IsDependentFrame();
	}

	/// <summary>A decoded BGR24 picture (ImageData) handed to a motion detector as a frame.</summary>
	public class ImageDataFrame : IFrame, ITimestampedFrame
	{
		private readonly ImageData _image;

		private readonly bool _isDependent;

		public ImageDataFrame(ImageData image, bool isDependent)
		{
			_image = image;
			_isDependent = isDependent;
		}

		public int GetWidth() => _image.Width;

		public int GetHeight() => _image.Height;

		public byte[] GetBgr24Bytes() => _image.Data;

		public byte[] GetYCbCrBytes() => null;

		public DateTime GetTimestamp() => _image.Timestamp;

		public bool IsDependentFrame() => _isDependent;
	}
}
