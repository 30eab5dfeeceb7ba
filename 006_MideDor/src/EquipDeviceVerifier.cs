/*
 * Accepts or denies a discovered device by reading the raw discovery reply stored under
 * EquipDeviceFinder.DiscoveryResponseKey and checking it for a model token.
 */
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

/// <summary>
/// Класс, осуществляет проверку обнаруженого устройства, опрашивая его.
/// </summary>
internal class EquipDeviceVerifier : IDeviceVerificator
{
    public VerificationType IdentifyDevice(DeviceInformation deviceInformation)
    {
        string discoveryString;
        // A device without a stored reply is denied.
        if (!deviceInformation.AdditionalParameters.TryGetValue(EquipDeviceFinder.DiscoveryResponseKey, 
            out discoveryString))
        {
            return VerificationType.Denied;
        }

        if (!string.IsNullOrEmpty(discoveryString)
            && IsEquipResponse(discoveryString))
        {
            return VerificationType.Allowed;
        }

        return VerificationType.Denied;
    }

    private static bool IsEquipResponse(string response)
    {
        return modelRegex.IsMatch(response);
    }

    /// <summary>
    /// Case-insensitive and the lazy group may match nothing, so any text containing "_S_H" (or
    /// "_s_h") passes, e.g. "_S_H123".
    /// </summary>
    private static readonly Regex modelRegex = new Regex("_S_(?<modelName>H.*?)", RegexOptions.IgnoreCase);
}
