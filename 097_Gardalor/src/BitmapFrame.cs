/// <summary>
/// Holds a frame's geometry and pixel payload and turns that payload into a System.Drawing bitmap.
/// A subclass calls SetDimensions once decoding has filled the payload. Every size and format
/// getter returns the stored value while HasData is true, and zero or Unknown otherwise. ToBitmap
/// reads the same fields and Payload, so it relies on SetDimensions having run.
/// </summary>
public abstract class BitmapFrame : FrameData
{
	private int originX;

	private int originY;

	private int width;

	private int height;

	private int stride;

	private Gardalor.McPixelFormats pixelFormat;

	public int OriginX
	{
		get
		{
			if (this.HasData)
			{
				return this.originX;
			}
			return 0;
		}
	}

	public int OriginY
	{
		get
		{
			if (this.HasData)
			{
				return this.originY;
			}
			return 0;
		}
	}

	public int Width
	{
		get
		{
			if (this.HasData)
			{
				return this.width;
			}
			return 0;
		}
	}

	public int Height
	{
		get
		{
			if (this.HasData)
			{
				return this.height;
			}
			return 0;
		}
	}

	public int Stride
	{
		get
		{
			if (this.HasData)
			{
				return this.stride;
			}
			return 0;
		}
	}

	public Gardalor.McPixelFormats Format
	{
		get
		{
			if (this.HasData)
			{
				return this.pixelFormat;
			}
			return Gardalor.McPixelFormats.Unknown;
		}
	}

	protected BitmapFrame(Gardalor.IReferencedBytes bytes)
		: base(bytes)
	{
	}

	protected void SetDimensions(FrameSize size, Gardalor.McPixelFormats format, FrameSize origin)
	{
		this.width = size.Width;
		this.height = size.Height;
		// Stride is not taken from the source. It is derived from the width and the format's bits
		// per pixel, and ToBitmap later uses it to infer the layout of the raw bytes.
		this.stride = StrideHelper.GetStride(this.width, PixelFormatHelper.GetBitsPerPixel(format));
		this.pixelFormat = format;
		this.originX = origin.Width;
		this.originY = origin.Height;
	}

	public System.Drawing.Bitmap ToBitmap()
	{
		System.Drawing.Bitmap bitmap = null;
		if (!this.HasData)
		{
			return null;
		}
		bitmap = this.Payload as System.Drawing.Bitmap;
		if (bitmap != null)
		{
			return bitmap;
		}
		byte[] array = (byte[])this.Payload;
		System.Drawing.Imaging.PixelFormat format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
		// A stride of at most two bytes per pixel is treated as one gray byte per pixel and
		// widened to three equal bytes. For example, width 100 with stride 100 gives 300 bytes per
		// row of 24-bit RGB.
		if (this.Stride <= this.Width * 2)
		{
			format = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			byte[] array2 = new byte[array.Length * 3];
			int num = 0;
			int num2 = 0;
			while (num < array.Length)
			{
				array2[num2] = array[num];
				array2[num2 + 1] = array[num];
				array2[num2 + 2] = array[num];
				num++;
				num2 += 3;
			}
			array = array2;
		}
		// Four or more bytes per pixel selects 32-bit ARGB. A stride in between, such as 300 for
		// width 100, stays 24-bit and is copied unchanged.
		if (this.Stride >= this.Width * 4)
		{
			format = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
		}
		bitmap = new System.Drawing.Bitmap(this.width, this.height, format);
		System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, this.width, this.height), System.Drawing.Imaging.ImageLockMode.ReadWrite, format);
		// The array is copied into the bitmap row by row, each row clipped to the bitmap's own row
		// length so the copy stays inside the locked buffer.
		int srcStride = (this.Stride <= this.Width * 2) ? this.Stride * 3 : this.Stride;
		// The source row length is tripled when the gray expansion ran, to match the widened
		// array, and each row copy is capped at the bitmap's own stride.
		int rowBytes = System.Math.Min(srcStride, bitmapData.Stride);
		// The loop stops once a row would start past the end of the array, and the last row copies
		// only the bytes left.
		for (int y = 0; y < this.height && y * srcStride < array.Length; y++)
		{
			System.IntPtr dest = new System.IntPtr(bitmapData.Scan0.ToInt64() + (long)y * bitmapData.Stride);
			System.Runtime.InteropServices.Marshal.Copy(array, y * srcStride, dest, System.Math.Min(rowBytes, array.Length - y * srcStride));
		}
		bitmap.UnlockBits(bitmapData);
		return bitmap;
	}
}
