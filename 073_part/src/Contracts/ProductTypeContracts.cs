// Contracts of the product type's update settings, capabilities and version. The product type's classes carry
// their values under names of their own, so a contract only marks what a class is registered as.

/// <summary>Registry key of the client update settings.</summary>
public interface IUpdateSettings
{
}

/// <summary>Registry key of the client update settings.</summary>
public abstract class ClientUpdateSettingsBase
{
}

/// <summary>What the product type supports.</summary>
public interface ICapabilities
{
}

/// <summary>What the product type's cameras support.</summary>
public interface ICameraCapabilities
{
}

/// <summary>Version numbers of the product type.</summary>
public interface IVersionInfo
{
}
