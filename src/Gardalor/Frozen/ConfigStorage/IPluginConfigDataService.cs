using System;

namespace Gardalor.Frozen.ConfigStorage
{
	/// <summary>
	/// The configuration data the analytics plug-ins read through the host: the image of a plan.
	/// </summary>
	public interface IPluginConfigDataService
	{
		/// <summary>The plan image's bytes; null when the configuration storage cannot give them.</summary>
		byte[] GetPlan(Guid planId);
	}
}
