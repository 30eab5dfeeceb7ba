/*
 * Registers one Sigma device type, model "ivs01". The static constructor adds it to
 * DeviceTypeRegistry on first use of the class, and Initialize hands its GUID, model and brand to
 * DevTypeRegistrar.BuildDevTypeRegInfo.
 */
using Gardalor;
using System;
using System.Collections.Generic;

public class SigmaPlugin : IPlugin
{
    #region Сигма IDs, GUIDs

    public const string SigmaDeviceGuid = "FF095B66-1453-4A97-B494-D0DEC5674085";

    #endregion
    public const string DEVICE_BRAND_TITLE = "Sigma";

    public static Dictionary<Guid, String> ModelNames = new Dictionary<Guid, string>()
    {
        { new Guid(SigmaDeviceGuid), "ivs01" },
    };

    static SigmaPlugin()
    {
        foreach (Guid typeGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(typeGuid, ModelNames[typeGuid]);
        }
    }

    public Guid Id { get { return new Guid("2CD4F9ED-1127-4578-87DF-ABF23B785EC8"); } }
    public string Name { get { return DEVICE_BRAND_TITLE; } }
    public string Vendor { get { return String.Empty; } }

    public void Initialize(IPluginHost host)
    {
        RegisterSigma(host);
    }

    /// <summary>
    /// Reads only constants and the static ModelNames map, so it needs no instance; the lookup
    /// throws KeyNotFoundException if the GUID is missing.
    /// </summary>
    private static void RegisterSigma(IPluginHost host)
    {
        var cameraGuid = new Guid(SigmaDeviceGuid);

        DevTypeRegistrar.BuildDevTypeRegInfo(host, cameraGuid, ModelNames[cameraGuid], DEVICE_BRAND_TITLE);
    }
}
