/// <summary>
/// Service contract that exposes only a read-only availability flag.
/// </summary>
public interface IAvailabilityStatus : Gardalor.IService
{
    bool IsAvailable { get; }
}
