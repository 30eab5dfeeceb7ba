/*
 * Registers one Shany device type, "SNC-series". The static constructor adds its GUID and name to
 * DeviceTypeRegistry on first use of the class, and Initialize passes the GUID, brand and model to
 * DiscoveryRegistrar with a null discovery kit.
 */
using System;
using System.Collections.Generic;
using Gardalor;

public class ShanyPlugin : IPlugin
{
    #region Beward IDs, GUIDs

    public const string ShanyDeviceGuid = "90F46A71-9E10-4652-96B6-907B8ACDFCA0";

    #endregion

    public const string DEVICE_BRAND_TITLE = "Shany";

    public static Dictionary<Guid, String> ModelNames = new Dictionary<Guid, string>()
    {
        { new Guid(ShanyDeviceGuid), "SNC-series" },
    };

    static ShanyPlugin()
    {
        foreach (Guid typeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeGuid, ModelNames[typeGuid]);
        }
    }

    /// <summary>
    /// A new Guid is built on each get, always from the same text.
    /// </summary>
    public Guid Id { get { return new Guid("E8D38EF3-B7CA-4A1D-A07D-46133FF0C50E"); } }
    public string Name { get { return DEVICE_BRAND_TITLE; } }
    public string Vendor { get { return String.Empty; } }

    public void Initialize(IPluginHost host)
    {
        RegisterB_Series(host);
    }

    private void RegisterB_Series(IPluginHost host)
    {
        var cameraGuid = new Guid(ShanyDeviceGuid);
        var cameraTitle = ModelNames[cameraGuid];

        DiscoveryRegistrar.RegType(host, cameraGuid, DEVICE_BRAND_TITLE, cameraTitle, null);
    }
}
