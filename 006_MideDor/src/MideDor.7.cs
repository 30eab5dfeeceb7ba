/*
 * Plugin that, on first use of the class, stores the "VCI" model name under one type GUID and
 * registers it with the device type registry; Initialize then takes the host's camera log manager
 * for logging and registers that device type with the host under the Bolid brand.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.IDIS.Models.IDIS_DVR.Alarm;
using MideDor.DevCon.Uniview.Models.UniviewCam.Detection;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

#region Devices
#region Macroscop
public class BolidPlugin : IPlugin
{
    #region Device Types

    private const string BrandName = "Bolid";
    private const string DevTypeGuid = "48E7568F-B1CD-4447-B1FC-A22BF6E9C285";

    #endregion

    private static readonly Dictionary<Guid, string> ModelNamesByGuid;

    /// <summary>
    /// Each call builds a new Guid, but from a constant string, so the value never changes.
    /// </summary>
    public Guid Id => new Guid("680DB30D-77F9-48F4-B81C-5655330B8BE5");

    public string Name => BrandName;

    public string ProviderName => "Macroscop";

    private void RegisterDevice(IPluginHost b)
    {
        var c = new Guid(DevTypeGuid);
        // The indexer throws KeyNotFoundException unless DevTypeGuid matches a key added in the
        // static constructor.
        GenericDevTypeRegistrar.RegisterDevType(b, c, ModelNamesByGuid[c], BrandName, false, false);
    }

    static BolidPlugin()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid("48E7568F-B1CD-4447-B1FC-A22BF6E9C285"), "VCI");
        foreach (var c in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(c, ModelNamesByGuid[c]);
        }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevice(host);
    }
}
#endregion

#endregion

#region helper classes

#endregion
