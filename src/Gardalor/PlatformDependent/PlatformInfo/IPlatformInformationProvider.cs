using Gardalor.Config;

namespace Gardalor.PlatformDependent.PlatformInfo
{
    /// <summary>Tells which operating system the server runs on, its version and the features it lacks there.</summary>
    public interface IPlatformInformationProvider
    {
        PlatformInformation PlatformInformation { get; }
    }
}
