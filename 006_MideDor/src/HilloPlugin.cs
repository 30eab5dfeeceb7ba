/*
 * Registers one device model with the host. The static constructor adds its model id and name to
 * DeviceTypeRegistry once per process. Initialize then sets up logging and registers a device type
 * whose discovery kit pairs an ONVIF finder with a verificator that keeps only devices whose model
 * matches the brand pattern. PluginRegistrar supplies that type's capabilities, streams and
 * archive wiring.
 */
using Gardalor;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System;
using System.Net;
using System.Text.RegularExpressions;

public class HilloPlugin : IPlugin
{
    #region PARAMETRS
    /// <summary>
    /// Unanchored and case-insensitive, so the brand text matches anywhere in the model string,
    /// using culture-invariant comparison.
    /// </summary>
    private readonly static Regex _RegularModelCheck = new Regex(pattern: @"hillo", options:
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private const string HilloId = "4513E29A-3820-48BA-92A3-D443828F5205";
    private const string Brand = "Hillo";
    private readonly static System.Collections.Generic.Dictionary<Guid, string> Models = new System.Collections.Generic.Dictionary<Guid, string>() {
        { new Guid( HilloId ), "HilloCam"} };
    #endregion
    static HilloPlugin()
    {
        foreach (Guid guid in Models.Keys)
            DeviceTypeRegistry.RegisterModel(guid, Models[guid]);
    }
    static void RegisterDeviceType_Hillo(IPluginHost Host)
    {
        Guid devGuid = new Guid(HilloId);
        OnvifDeviceFinder df = new OnvifDeviceFinder();
        OnvifDeviceVerificator verif = new OnvifDeviceVerificator(_RegularModelCheck, null, RegexVerificationFlags.IgnoreCase);
        DiscoveryKit kit = new DiscoveryKit() { AuthInformation = new NetworkCredential() { UserName = @"admin", Password = @"admin" } };
        kit.AddTools(df, verif);
        // Models[devGuid] requires HilloId to stay a key of Models, or the indexer throws
        // KeyNotFoundException.
        PluginRegistrar.RegisterDevice(Host, devGuid, Brand, Models[devGuid], kit);
    }
    public Guid Id
    {
        get { return new Guid("8C332DD3-2891-468A-9C86-37ED17ACBE2F"); }
    }
    public string Name
    {
        get { return Brand; }
    }
    public string VendorName
    {
        get { return string.Empty; }
    }
    public void Initialize(IPluginHost host)
    {
        // Sets the shared static LogFacade manager from the host each time Initialize runs, before
        // the device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceType_Hillo(host);
    }
}
