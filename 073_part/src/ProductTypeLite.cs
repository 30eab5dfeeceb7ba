/*
 * Supplies fixed settings to a component container: a registry key path for client updates, update
 * feature switches that all return true, and constant version data. ComponentRegistrar binds each
 * interface to its class so consumers resolve them through the container, and its Configure step
 * does nothing.
 */
using Gardalor;

public class UpdateRegistryLocation : IUpdateRegistryLocation, IService
{
	public string GetRegistryKeyPath()
	{
		// The path holds no hive name, so the caller must pick the hive.
		return "SOFTWARE\\Macroscop\\MacroscopClientUpdate";
	}
}

internal class ComponentRegistrar : ComponentRegistrarBase
{
	public override void Configure(ComponentConfiguration configuration, ComponentContext context)
	{
	}

	public override void RegisterComponents(ComponentContainerBuilder builder, ComponentContext context)
	{
		builder.Register<IUpdateRegistryLocation, UpdateRegistryLocation>();
		builder.Register<IFeatureFlags, FeatureFlags>();
		builder.Register<IVersionInfo, VersionInfo>();
	}
}

public class FeatureFlags : IService, IFeatureFlags
{
	/// <summary>
	/// Each flag is hard-coded to true, so this class turns no update mode off.
	/// </summary>
	public bool AllowAutoUpdate()
	{
		return true;
	}

	public bool AllowSilentMode()
	{
		return true;
	}

	public bool AllowDeltaUpdates()
	{
		return true;
	}

	public bool AllowRollback()
	{
		return true;
	}

	public bool AllowManualUpdate()
	{
		return true;
	}
}

public class VersionInfo : IService, IVersionInfo
{
	public string ReleaseLabel()
	{
		return "";
	}

	public string ProductVersion()
	{
		return "2.3.404";
	}

	public string ProtocolVersion()
	{
		return "1.12";
	}

	public int SchemaVersion()
	{
		return 1;
	}
}
