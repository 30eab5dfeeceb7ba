using Gardalor.IpDevices.Discovery;

namespace Basic.Device.Discovery.Comparers.RegexLength
{
    /// <summary>A regex verificator ordered by how specific its patterns are (their length).</summary>
    public interface IRegexLengthVerificator : IDeviceVerificator
    {
        bool HasModelRegex { get; }

        int ModelRegexLength { get; }

        int BrandRegexLength { get; }
    }
}
