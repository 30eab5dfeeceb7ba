/*
 * Describes the plugin to the host. Initialize stores the host's log manager in PluginLogHost so
 * other code can reach it statically.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using MotionBlur.Common;

[Guid("D1DF4D7D-05D4-4895-8327-C095B9ACF7FB")]
internal sealed class MotionBlurPlugin : IPlugin
{
	public Guid Id
	{
		// Same value as the class's Guid attribute.
		get { return new Guid("D1DF4D7D-05D4-4895-8327-C095B9ACF7FB"); }
	}

	public string Name
	{
		get { return "MotionBlur.Common"; }
	}

	public string Vendor
	{
		get { return "Northwind Video Systems"; }
	}

	public void Initialize(IPluginHost host)
	{
		PluginLogHost.InitializeLogging(host);
	}
}
