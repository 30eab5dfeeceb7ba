/*
 * Service contract that tells monitoring whether frame resolution must be checked.
 */
namespace Gardalor.Monitoring
{
    public interface IMonitoringBehaviour : IService
    {
        bool MustCheckFrameResolution { get; }
    }
}
