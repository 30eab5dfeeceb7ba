/*
 * Plug-in entry point that registers the analyst, then a real-time visualiser bound to the
 * analyst's GUID, read from its Guid attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("46FE80F0-79C3-4EEC-9CDD-DA43B63EF096")]
internal class FishEyePlugin : IPlugin
{
	/// <summary>
	/// Matches the GUID in the class attribute.
	/// </summary>
	public Guid Id => new Guid("46FE80F0-79C3-4EEC-9CDD-DA43B63EF096");

	public string Name => "FishEye";

	public string Vendor => "Example Systems";

	public void Initialize(IPluginHost host)
	{
		host.RegisterAnalyst(typeof(FishEyeAnalyst));
		var guids = new List<Guid> { typeof(FishEyeAnalyst).GUID };
		host.RegisterRTVisualizer(typeof(FishEyePluginVisualiser), guids);
	}
}
