/*
 * Describes the plugin to the host with a fixed Id, name and SDK name, and Initialize registers
 * AndromedaExternalAction with the host.
 */
using System;
using Gardalor;
using Andromeda;

[PluginGUIName("AndromedaPlugin")]
[PluginHasSettings]
public class AndromedaPlugin : IPlugin
{
	public Guid Id
	{
		// Each get parses the same constant, so the Id is equal across calls and runs.
		get { return new Guid("11054817-12A5-4B00-BA53-2D5B17D0A09E"); }
	}

	public string Name
	{
		get { return "AndromedaPlugin"; }
	}

	/// <summary>
	/// Обязательно нужно указывать кем разработан плагин
	/// </summary>
	public string SdkName
	{
		get { return "MACROSCOP SDK"; }
	}

	public void Initialize(IPluginHost host)
	{
		host.RegisterExternalAction(typeof(AndromedaExternalAction));
	}
}
