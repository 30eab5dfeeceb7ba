/*
 * Holds one camera video profile: number, name, format and resolution, set only in the
 * constructor. Equals compares all four. A null argument or an object of another type gives false.
 */
using System;
using Gardalor.Config;

class VideoProfile2
{
	public int Number { get; private set; }
	public string Name { get; private set; }
	public VideoStreamFormats VideoStreamFormat { get; private set; }
	public Gardalor.IpDevices.Util.Resolution Resolution { get; private set; }

	public VideoProfile2(int number, string name, VideoStreamFormats videoStreamFormat, Gardalor.IpDevices.Util.Resolution resolution)
	{
		Number = number; Name = name; VideoStreamFormat = videoStreamFormat; Resolution = resolution;
	}

	#region Equals
	public override bool Equals(object obj)
	{
		VideoProfile2 p = obj as VideoProfile2;
		if (p == null)
			return false;
		// Resolution equality is delegated to the Resolution type's own Equals.
		return (Number == p.Number) && (Name == p.Name) && (VideoStreamFormat == p.VideoStreamFormat) && (Resolution.Equals(p.Resolution));
	}
	#endregion
}
