/*
 * Holds one face-capture entry as Json.NET binds it: shared target attributes, an array of face
 * records and a uid string, each read from the JSON key named on its property.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

internal class FaceCapture
{
	private TargetAttributes targetAttrs;

	private FaceCaptureRecord[] faces;

	private string uid;

	[JsonProperty("targetAttrs")]
	public TargetAttributes TargetAttrs
	{
		get
		{
			return this.targetAttrs;
		}
		set
		{
			this.targetAttrs = value;
		}
	}

	[JsonProperty("faces")]
	public FaceCaptureRecord[] Faces
	{
		get
		{
			return this.faces;
		}
		set
		{
			this.faces = value;
		}
	}

	[JsonProperty("uid")]
	public string Uid
	{
		get
		{
			return this.uid;
		}
		set
		{
			this.uid = value;
		}
	}
}
