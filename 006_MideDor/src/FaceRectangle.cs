/*
 * Describes only a box, with the same four JSON keys and double types as the box part of
 * FaceDetail, so the same JSON fragment binds to either class.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

internal class FaceRectangle
{
	private double height;

	private double width;

	private double x;

	private double y;

	[JsonProperty("height")]
	public double Height
	{
		get
		{
			return this.height;
		}
		set
		{
			this.height = value;
		}
	}

	[JsonProperty("width")]
	public double Width
	{
		get
		{
			return this.width;
		}
		set
		{
			this.width = value;
		}
	}

	[JsonProperty("x")]
	public double X
	{
		get
		{
			return this.x;
		}
		set
		{
			this.x = value;
		}
	}

	[JsonProperty("y")]
	public double Y
	{
		get
		{
			return this.y;
		}
		set
		{
			this.y = value;
		}
	}
}
