/*
 * Pairs a bitmap with its capture time and owns the bitmap: the first Dispose releases it, and
 * later calls return early.
 */
using System;
using System.Drawing;

internal class FrameWithDateDisposibleWrapper : IDisposable
{
	public FrameWithDateDisposibleWrapper(Bitmap image, DateTime time)
	{
		this.frame = image;
		this.frameTime = time;
	}

	public void Dispose()
	{
		if (this.isDisposed)
		{
			return;
		}
		this.isDisposed = true;
		this.frame.Dispose();
	}

	public readonly Bitmap frame;
	public readonly DateTime frameTime;

	private bool isDisposed;
}
