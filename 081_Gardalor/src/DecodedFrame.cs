/// <summary>
/// Holds one decoded frame as read-only values set once in the constructor: the byte buffer, its
/// timestamp, and its width and height.
/// </summary>
public class DecodedFrame
{
	private readonly byte[] _data;

	private readonly System.DateTime _timestamp;

	private readonly int _width;

	private readonly int _height;

	public byte[] Data => _data;

	public System.DateTime Timestamp => _timestamp;

	public int Width => _width;

	public int Height => _height;

	public DecodedFrame(byte[] data, System.DateTime timestamp, int width, int height)
	{
		_data = data;
		_timestamp = timestamp;
		_width = width;
		_height = height;
	}
}
