/*
 * Maps two device-type GUIDs to model names and, in the static constructor, enters each pair in
 * DeviceTypeRegistry before any member of the class is used. Initialize then registers both types
 * with the host under one brand name: the base model through CameraTypeRegistration, the motorized
 * one through AkTechnologyPlugin.CreateDevTypeRegInfo with its flag set to true.
 */
using System;
using System.Collections.Generic;
using Gardalor;





internal class AksiliumPlugin : Gardalor.IPlugin
{
    private const string BaseModelTypeId = "0CA7E93A-4242-4C7A-BBA0-ACC674410CF0";
    private const string MotorizedModelTypeId = "0B9CBBCA-AE3C-4A9E-96B2-2193052B2CAD";

    private const string BrandName = "Aksilium";
    
    /// <summary>
    /// Filled once by the static constructor and read by both register methods; keys are GUIDs
    /// parsed from the constants, and a lookup with a freshly parsed Guid matches because Guid
    /// compares by value.
    /// </summary>
    static System.Collections.Generic.Dictionary<System.Guid, string> ModelNames;






    void RegisterMotorizedModel(Gardalor.IPluginHost host)
    {
        {
            var deviceTypeId = new System.Guid(MotorizedModelTypeId);
            var modelName = ModelNames[deviceTypeId];

            AkTechnologyPlugin.CreateDevTypeRegInfo(host, deviceTypeId, BrandName, modelName, true);
        }
    }


    void RegisterBaseModel(Gardalor.IPluginHost host)
    {
        {
            var deviceTypeId = new System.Guid(BaseModelTypeId);
            CameraTypeRegistration.RegisterDeviceType(host, deviceTypeId, ModelNames[deviceTypeId], BrandName);
        }
    }




    static AksiliumPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();

        ModelNames.Add(new System.Guid(BaseModelTypeId), "IP-xxx xxx (xxx)");
        ModelNames.Add(new System.Guid(MotorizedModelTypeId), "IP-xxx xxx (xxx) SD,Motor");


        foreach (var deviceTypeId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceTypeId, ModelNames[deviceTypeId]);
        }

    }


    public Guid Id
    {
        get { return new System.Guid("1A683A60-AAC2-4317-94FC-122CA6CD0B61"); }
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
        RegisterBaseModel(host);
        RegisterMotorizedModel(host);
    }


}
