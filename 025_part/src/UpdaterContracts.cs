// Contracts of the edition's update settings and product details. The edition's classes carry their values under
// names of their own, so a contract only marks what a class is registered as.

/// <summary>Registry key of the client update settings.</summary>
public interface IRegistryKey
{
}

/// <summary>Registry key of the client update settings.</summary>
public interface IRegistryPathSource
{
}

/// <summary>Registry key of the client update settings.</summary>
public interface IRegistryPathProvider
{
}

/// <summary>Update options of the edition.</summary>
public interface IUpdateFlags
{
}

/// <summary>Optional features of the edition.</summary>
public interface IFeatureFlags
{
}

/// <summary>Name and version numbers of the product.</summary>
public interface IProductInfo
{
}
