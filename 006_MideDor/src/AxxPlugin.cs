/*
 * Registers one device model under the AXX brand: the static constructor stores its GUID and model
 * names in DevTypes and with DeviceTypeRegistry, and Initialize passes the same GUID and names to
 * AkTechnologyPlugin.CreateDevTypeRegInfo so the host registers that type.
 */
using System;
using System.Collections.Generic;
using Gardalor;

internal class AxxPlugin : IPlugin
{
    private const string JasBelravioDevTypeGuid = "8BA2B67E-0F43-47F8-BE05-73EE9CCB039C";
    private const string Berger = "AXX";
    private static readonly Dictionary<Guid, string> DevTypes = new Dictionary<Guid, string>();

    static AxxPlugin()
    {
        DevTypes.Add(new Guid(JasBelravioDevTypeGuid), "JASxxx, LIRDxxx, LBFxxx, LBDxxx");

        foreach (Guid id in DevTypes.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id, DevTypes[id]);
        }
    }

    public Guid Id
    {
        get { return new Guid("763D2170-1C16-4122-B26D-FC24D534BFA7"); }
    }

    public string Name
    {
        get { return Berger; }
    }

    public string Description
    {
        get { return String.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterDevice(host);
    }

    private static void RegisterDevice(IPluginHost host)
    {
        var guid = new Guid(JasBelravioDevTypeGuid);
        // This lookup succeeds only because the static constructor added this GUID; a missing key
        // would throw.
        string modelName = DevTypes[guid];

        AkTechnologyPlugin.CreateDevTypeRegInfo(host, guid, Berger, modelName, true);
    }
}
