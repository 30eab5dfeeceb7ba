using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;

[Obsolete("Устарело от 01.10.2014. Следует использовать выбор профилей на камере")]
public class FrameSize
{
	int width;
	public int Width
	{
		get { return width; }
		set { width = value; }
	}
	int height;
	public int Height
	{
		get { return height; }
		set { height = value; }
	}

	public FrameSize(int width, int height)
	{
		Width = width;
		Height = height;
	}

	/// <summary>A size of 0 x 0 (a new instance each time, since a FrameSize can be changed).</summary>
	public static FrameSize Empty => new FrameSize(0, 0);

	public int GetArea()
	{
		return Height * Width;
	}
}
