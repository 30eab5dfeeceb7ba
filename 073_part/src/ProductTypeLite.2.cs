/*
 * Supplies fixed settings for one product variant: a registry key path, feature flags that all
 * report true, and constant product and version details. ServiceRegistrar's RegisterServices hands
 * each class to the container paired with its base class or interface, and its Prepare is empty,
 * so all the wiring happens in that one call.
 */
using Gardalor;

public class UpdateRegistryLocation : ConfigurationBase, IService
{
    public string RegistryPath()
    {
        return @"SOFTWARE\Macroscop\MacroscopClientUpdate";
    }
}

internal class ServiceRegistrar : ComponentVisitorBase
{
    public override void Prepare(InitContext project, ExecutionContext context)
    {
    }

    public override void RegisterServices(ServiceContainer manifest, ExecutionContext context)
    {
        // Each call names the abstraction first and the class from this file second.
        manifest._taREmZTbo64lJAD0O2DNmjlEn7n<ConfigurationBase, UpdateRegistryLocation>();
        manifest._taREmZTbo64lJAD0O2DNmjlEn7n<IFeatureFlags, ContractTypeLite>();
        manifest._taREmZTbo64lJAD0O2DNmjlEn7n<IProductInfo, ProductInfo>();
    }
}

public class ContractTypeLite : IService, IFeatureFlags
{
    /// <summary>
    /// Every capability check returns a constant true, so callers that branch on these flags always
    /// take the enabled path.
    /// </summary>
    public bool SupportsLiveView()
    {
        return true;
    }

    public bool SupportsArchive()
    {
        return true;
    }

    public bool SupportsPtz()
    {
        return true;
    }

    public bool SupportsAudio()
    {
        return true;
    }

    public bool SupportsMotionDetection()
    {
        return true;
    }
}

public class ProductInfo : IService, IProductInfo
{
    public string Channel()
    {
        return "";
    }

    /// <summary>
    /// The versions are fixed literals returned as they stand, not read at run time.
    /// </summary>
    public string ClientVersion()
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
