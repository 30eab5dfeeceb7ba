/// <summary>
/// Registers two SOWA camera series with the plugin host. The static constructor maps each type
/// GUID to a series name and registers those names with DeviceTypeRegistry. Initialize first points
/// the shared LogFacade at the host's camera log manager, then registers the K series and the S
/// series. The K series is registered through AkTechnologyPlugin.CreateDevTypeRegInfo with a false
/// flag. The S series goes through CameraTypeRegistration.RegisterDeviceType, and its capabilities
/// are then set on the object that call returns.
/// </summary>
class SowaDevicePlugin : Gardalor.IPlugin
{
    #region Private

    /// <summary>
    /// The type ids are parsed once for the map keys and again in each Register method. Both must
    /// use the same constant, or the SowaModelNames lookup throws KeyNotFoundException.
    /// </summary>
    private const string KSeriesTypeId = "317D484A-05E5-42D2-AD03-C5F14F6D714B";
    private const string SSeriesTypeId = "848377AF-DD9C-451B-984E-F3BE44C43F40";
    private const string VendorName = "SOWA";

    // MideDor-M-K3399E-HI4K/SOWA-K series, MideDor-M-S3799P-2MPiX/SOWA-S series

    private static readonly System.Collections.Generic.Dictionary<System.Guid, string> SowaModelNames;
    static SowaDevicePlugin()
    {
        SowaModelNames = new System.Collections.Generic.Dictionary<System.Guid, string>();
        SowaModelNames.Add(new System.Guid(KSeriesTypeId), "K-series");
        SowaModelNames.Add(new System.Guid(SSeriesTypeId), "S-series");

        foreach (System.Guid guid in SowaModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, SowaModelNames[guid]);
        }
    }

    #endregion

    public System.Guid Id
    {
        get { return new System.Guid("49C490D3-46CA-4676-AC50-B29A15BEADE0"); }
    }

    /// <summary>
    /// Имя производителя
    /// </summary>
    public string Name
    {
        get { return VendorName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        // Assigned before any registration, so the shared LogFacade refers to the host's camera
        // log manager from then on.
        LogFacade.LogManager = host.GetCamerasLogManager();

        SowaDevicePlugin.RegisterKSeries(host);
        SowaDevicePlugin.RegisterSSeries(host);
    }

    private static void RegisterKSeries(Gardalor.IPluginHost host)
    {
        var typeGuid = new System.Guid(SowaDevicePlugin.KSeriesTypeId);
        var modelName = SowaDevicePlugin.SowaModelNames[typeGuid];
        AkTechnologyPlugin.CreateDevTypeRegInfo(
            host, typeGuid,
            SowaDevicePlugin.VendorName,
              modelName,
              false
        );
    }

    private static void RegisterSSeries(Gardalor.IPluginHost host)
    {
        var typeGuid = new System.Guid(SowaDevicePlugin.SSeriesTypeId);
        var modelName = SowaDevicePlugin.SowaModelNames[typeGuid];
        // The helper receives the model name before the vendor, which is the reverse of the
        // AkTechnologyPlugin call above.
        Gardalor.IpDevices.Registration.DevType_RegInfo devType = CameraTypeRegistration.RegisterDeviceType(
            host, typeGuid,
            modelName,
            SowaDevicePlugin.VendorName);
        // Replaces the capabilities on the returned registration object with video, PTZ and
        // external network ports.
        devType.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.Video | 
            Gardalor.IpDevices.Registration.DevType_Capabilities.Ptz | 
            Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts;
    }
}
