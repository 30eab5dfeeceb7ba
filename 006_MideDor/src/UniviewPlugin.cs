/*
 * Plugin entry point for the Uniview brand that registers one camera device type and one recorder
 * device type. The static constructor maps the two type GUIDs to model names in DeviceNames and
 * registers each pair with DeviceTypeRegistry. Initialize then sets the log manager and calls the
 * camera and recorder registration methods, which both look up their model names in DeviceNames.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Uniview;
using MideDor.DevCon.Uniview.Models.UniviewCam;

/// <summary>
/// Регистрация плагина.
/// </summary>
public class UniviewPlugin : IPlugin
{
    /// <summary>
    /// Id вендора.
    /// </summary>
    public const string PluginBrand = "Uniview";
    /// <summary>
    /// Parsed into Guid values and used as DeviceNames keys. They must differ, because
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    public const string CameraTypeGuid = "201CF032-843B-45FE-A4B4-CF2A3772A93F";
    public const string NvrTypeGuid = "28FAB698-8D64-4C58-8B70-D7B21EA2C334";
    
    /// <inheritdoc />
    public Guid Id => new Guid("1BF6D3DF-AF14-49B7-BC3A-311F65CC7561");

    /// <inheritdoc />
    public string Name => PluginBrand;

    /// <summary>
    /// Система-источник.
    /// </summary>
    public string SourceSystem => "Macroscop";

    /// <inheritdoc />
    public void Initialize(IPluginHost host)
    {
        // Assigned first, before either device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterUnviewCam(host);
        RegisterUniviewNvr(host);
    }


    /// <summary>
    /// Словарь «DeviceGuid вариации - её имя».
    /// </summary>
    public static Dictionary<Guid, string> DeviceNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Инициализирует класс <see cref="UniviewPlugin"/>.
    /// </summary>
    static UniviewPlugin()
    {
        // The static constructor runs once, before the class is first used, so DeviceNames is
        // already filled when Initialize reads it.
        DeviceNames.Add(new Guid(CameraTypeGuid), "UniviewCam");
        DeviceNames.Add(new Guid(NvrTypeGuid), "UniviewNvr");

        // init device types info
        foreach (var deviceTypeGuid in DeviceNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeGuid, DeviceNames[deviceTypeGuid]);
        }
    }
    
    /// <summary>
    /// Регистрация вариации видеокамер.
    /// </summary>
    /// <param name="host">Хост плагина.</param>
    static void RegisterUnviewCam(IPluginHost host)
    {
        var univiewCamDeviceGuid = new Guid(CameraTypeGuid);
        var univiewCamDeviceName = DeviceNames[univiewCamDeviceGuid];

        // Discovery pairs an HTTP probe finder with a vendor check against NameVerificationRegex,
        // a case-insensitive, culture-invariant match on the brand text. The kit also carries a
        // fixed NetworkCredential.
        var univiewCamDeviceFinder = new HttpProbeFinder();
        var univiewCamDiscoveryVerificator = new RegexVerificator(NameVerificationRegex, null, Basic.Device.Discovery.Verificators.RegularExpression.RegexVerificationFlags.MatchVendor);

        var univiewCamDiscoveryKit = new DiscoveryKit
        {
            AuthInformation = new NetworkCredential("admin", "admin")
        };
        univiewCamDiscoveryKit.AddTools(univiewCamDeviceFinder, univiewCamDiscoveryVerificator);

        // Passing the kit makes CameraRegistrar assign GetDiscoveryKit for the camera type.
        CameraRegistrar.RegisterCameraType(host, univiewCamDeviceGuid, PluginBrand, univiewCamDeviceName, univiewCamDiscoveryKit);
    }

    /// <summary>
    /// Регистрация вариации видеорегистраторов.
    /// </summary>
    /// <param name="host">Хост плагина.</param>
    void RegisterUniviewNvr(IPluginHost host)
    {
        var univiewNvrDeviceGuid = new Guid(NvrTypeGuid);
        var univiewNvrDeviceName = DeviceNames[univiewNvrDeviceGuid];

        // Only the identity values are passed to NvrRegistrar; the recorder gets no discovery kit
        // from this plugin.
        NvrRegistrar.RegisterNvrType(host, univiewNvrDeviceGuid, PluginBrand, univiewNvrDeviceName);
    }
    
    /// <summary>
    /// Регулярное выражение для обнаружения устройства.
    /// </summary>
	static readonly System.Text.RegularExpressions.Regex NameVerificationRegex = 
        new System.Text.RegularExpressions.Regex(
		    "uniview", 
                System.Text.RegularExpressions.RegexOptions.IgnoreCase 
                | System.Text.RegularExpressions.RegexOptions.CultureInvariant
        );
}
