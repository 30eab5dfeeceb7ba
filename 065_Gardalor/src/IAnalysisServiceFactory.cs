using Gardalor;

/// <summary>
/// The client's cross-camera tracking services (065's TrackingServiceFactory, registered by ServiceRegistrationModule):
/// a tracking client for a user, and the map of the indexed channels by server its searches go by.
/// </summary>
public interface IAnalysisServiceFactory
{
    CameraTrackingBase CreateTrackingRunner(AuthInfo authInfo);

    FrameContext CreateReceiverFactory();
}
