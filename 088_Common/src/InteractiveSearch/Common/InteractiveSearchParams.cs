using System;
using System.Collections.Generic;

namespace Gardalor.Archiving.InteractiveSearch
{
	/// <summary>
	/// What an archive search looks for; ChannelParams: the channels searched, one entry a channel.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class InteractiveSearchParams
	{
		public List<InteractiveSearchChannelParams> ChannelParams { get; set; }
	}

	/// <summary>
	/// One channel of an archive search.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class InteractiveSearchChannelParams
	{
		public Guid Channel { get; set; }
	}
}
