/*
 * Carries one detected face for Json.NET: a box given by x, y, width and height as doubles, an age
 * object, and six attributes that each wrap a single string value in LabelValue. Each property
 * only stores and returns its field, so a key missing from the JSON leaves its number at 0 and its
 * object null.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

internal class FaceDetail
{
	/// <summary>
	/// The four box values are kept exactly as they arrive; nothing here checks that width or
	/// height is positive or rescales them.
	/// </summary>
	private double height;

	private double width;

	private double x;

	private double y;

	private AgeGroupInfo age;

	private LabelValue gender;

	private LabelValue glass;

	private LabelValue faceExpression;

	private LabelValue race;

	private LabelValue beard;

	private LabelValue hat;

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

	[JsonProperty("age")]
	public AgeGroupInfo Age
	{
		get
		{
			return this.age;
		}
		set
		{
			this.age = value;
		}
	}

	[JsonProperty("gender")]
	public LabelValue Gender
	{
		get
		{
			return this.gender;
		}
		set
		{
			this.gender = value;
		}
	}

	[JsonProperty("glass")]
	public LabelValue Glass
	{
		get
		{
			return this.glass;
		}
		set
		{
			this.glass = value;
		}
	}

	[JsonProperty("faceExpression")]
	public LabelValue FaceExpression
	{
		get
		{
			return this.faceExpression;
		}
		set
		{
			this.faceExpression = value;
		}
	}

	[JsonProperty("race")]
	public LabelValue Race
	{
		get
		{
			return this.race;
		}
		set
		{
			this.race = value;
		}
	}

	[JsonProperty("beard")]
	public LabelValue Beard
	{
		get
		{
			return this.beard;
		}
		set
		{
			this.beard = value;
		}
	}

	[JsonProperty("hat")]
	public LabelValue Hat
	{
		get
		{
			return this.hat;
		}
		set
		{
			this.hat = value;
		}
	}
}
