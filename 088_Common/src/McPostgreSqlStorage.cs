/*
 * Hooks interactive search into the host's startup steps. During fabric registration an
 * AnalysisServiceFactory is registered as the AnalyseSystemFactory service, and the cross-camera
 * tracking request processor is registered afterwards. Each factory call returns a new search
 * session, motion tracker or indexator.
 */
using Gardalor;

internal class InteractiveSearchRegistrationStep : StepBase
{
    public override void OnBeforeStart(StartupContext context, StepOptions options) { }

    public override void OnRegisterFabric(RegistrationContext context, StepOptions options)
    {
        context.RegisterService<AnalyseSystemFactory>(new AnalysisServiceFactory());
    }

    public override void OnRegisterProcessors(ProcessingContext context, StepOptions options)
    {
        context.RegisterProcessor<InteractiveSearch.Common.CrossCameraTracking.CrossCameraTrackingStepRequestProcessor>();
    }
}

public class AnalysisServiceFactory : AnalyseSystemFactory, IService
{
    public ISearchSession CreateSearchSession() => new PlanRouteGraph();

    public IMotionTracker CreateMotionTracker() => new ObjectInfoFactory();

    public IIndexator CreateIndexator() => new MotionIndexSelector();
}
