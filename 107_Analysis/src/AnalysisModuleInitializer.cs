/*
 * Module hooks for the analysis library: loading does nothing, one factory instance is registered
 * as the AnalyseFabric service, and two cross-camera tracking request processors are registered.
 */
using Gardalor.Analysis;

internal class AnalysisModuleInitializer : ModuleBase
{
    public AnalysisModuleInitializer()
    {
    }

    public override void OnLoad(ModuleLoadContext context, RunContext runContext)
    {
    }

    public override void RegisterServices(IServiceContainer container, RunContext runContext)
    {
        // Constructing the factory starts background initialization.
        container.RegisterInstance<AnalyseFabric>(new AnalysisServiceFactory());
    }

    public override void RegisterProcessors(IModuleRegistry registry, RunContext runContext)
    {
        registry.RegisterProcessor<Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartRequestProcessor>();
        registry.RegisterProcessor<Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStepRequestProcessor>();
    }
}
