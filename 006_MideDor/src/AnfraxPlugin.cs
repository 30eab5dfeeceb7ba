/*
 * Describes a plugin with a single device type: the static constructor maps its GUID to one model
 * name and records that pair in DeviceTypeRegistry, and Initialize passes the same GUID, brand and
 * name to AkTechnologyPlugin.CreateDevTypeRegInfo with false as its last argument.
 */
using System;
using System.Collections.Generic;

using Gardalor;




internal class AnfraxPlugin : Gardalor.IPlugin
{
    private const string DeviceTypeId = "2B21342C-B656-4CB4-BCE5-12E4DFE5EF62";
    private const string BrandName = "Anfrax";




    static readonly System.Collections.Generic.Dictionary<System.Guid, string> ModelNames;


    static void RegisterDeviceTypes(Gardalor.IPluginHost host)
    {
        {
            var deviceTypeId = new System.Guid(DeviceTypeId);
            var modelName = ModelNames[deviceTypeId];

            AkTechnologyPlugin.CreateDevTypeRegInfo(host, deviceTypeId, BrandName, modelName, false);
        }
    }


    static AnfraxPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        // Dictionary.Add throws on a duplicate key, so any further model added here needs its own
        // GUID constant; the loop below then registers it without change.
        ModelNames.Add(new System.Guid(DeviceTypeId), "AFX-IP-xxx xxx (xxx)");

        foreach (var deviceTypeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, ModelNames[deviceTypeId]);
        }
    }




    public Guid Id
    {
        get { return new System.Guid("0B0CA480-0893-4E9D-ABE1-0AA9EBB57778"); }
    }


    public string Name
    {
        get { return BrandName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        RegisterDeviceTypes(host);
    }
}
