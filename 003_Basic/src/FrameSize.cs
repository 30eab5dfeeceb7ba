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

	public int GetArea()
	{
		return Height * Width;
	}
}
