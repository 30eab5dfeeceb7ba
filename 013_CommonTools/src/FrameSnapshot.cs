/*
 * The class holds one captured frame: pixel bytes with a stride, width and height, a region
 * rectangle, an identifier and a creation time. The constructor sets each of these once, and
 * read-only properties expose them.
 */
using System;
using System.Windows;

public sealed class FrameSnapshot
{
	private readonly int _width;
	private readonly int _height;
        
	private readonly byte[] _data;

	private readonly int _stride;
        
	private readonly Guid _id;

	private readonly Rect _rect;

	private readonly DateTime _timeCreate;

	public int Width
	{
		get { return _width; }
	}

	public int Height
	{
		get { return _height; }
	}

	public byte[] PixelData
	{
		get { return _data; }
	}

	public int Stride
	{
		get { return _stride; }
	}

	public Guid Id
	{
		get { return _id; }
	}

	public Rect Region
	{
		get { return _rect; }
	}

	public DateTime Timestamp
	{
		get { return _timeCreate; }
	}

	/// <summary>
	/// The argument order differs from the property order: time and id come first, and the pixel
	/// array comes before the stride.
	/// </summary>
	public FrameSnapshot(DateTime time,Guid guid, Rect rect, int width, int height, byte[] data, int stride)
	{
		_width = width;
		_height = height;
		// The field keeps the caller's array itself, not a copy, so later writes to that array
		// show through PixelData.
		_data = data;
		_stride = stride;
		_id = guid;
		_rect = rect;
		_timeCreate = time;
	}
}
