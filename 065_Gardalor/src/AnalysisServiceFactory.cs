/*
 * Creates the objects used for cross-camera tracking: a tracking runner bound to the caller's auth
 * info, a fresh frame context mapper, and a service context with IsOrthogonal set to false. Both
 * constructor dependencies are checked for null once and then shared by everything the factory
 * creates.
 */
using System;
using Gardalor;

public class TrackingServiceFactory : IService, IAnalysisServiceFactory
{
    private readonly AnalyseSystemFactory _analyseSystemFabric;
    private readonly FrameDecodingService _frameDecodingService;

    public TrackingServiceFactory(AnalyseSystemFactory analyseSystemFabric, FrameDecodingService frameDecodingService)
    {
        if (analyseSystemFabric == null)
        {
            throw new ArgumentNullException("analyseSystemFabric");
        }
        if (frameDecodingService == null)
        {
            throw new ArgumentNullException("frameDecodingService");
        }
        this._analyseSystemFabric = analyseSystemFabric;
        this._frameDecodingService = frameDecodingService;
    }

    /// <summary>
    /// Each call returns a new runner, but every runner gets the same factory and decoding service
    /// instances.
    /// </summary>
    CameraTrackingBase IAnalysisServiceFactory.CreateTrackingRunner(AuthInfo authInfo)
    {
        return new CrossCameraTrackingClient(_analyseSystemFabric, _frameDecodingService, authInfo);
    }

    FrameContext IAnalysisServiceFactory.CreateReceiverFactory()
    {
        return new IndexatorChannelMapper();
    }

    public IServiceContext CreateServiceContext()
    {
        return new ClientLib.PlanTrajectoryService
        {
            IsOrthogonal = false
        };
    }
}
