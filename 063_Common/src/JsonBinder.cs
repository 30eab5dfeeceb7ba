/*
 * Maps type names found in saved settings to current types and holds shared host services. The
 * compatibility attribute deserializes settings through the base implementation with a
 * CrowdCounterTypeBinder. PluginServices exposes values that Configure reads from the host.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.Analysis;
using CrowdCounter.Common;

public class LegacySettingsCompatibilityAttribute : AnalystSettingsCompatibilityAttribute
{
    public override object DeserializeSettings(byte[] json, SerializationBinder binder = null)
    {
        // Any binder the caller passes is ignored and a new one is made for each call.
        var tempBinder = new CrowdCounterTypeBinder();

        var settings = base.DeserializeSettings(json, tempBinder);

        return settings;
    }
}

public static class PluginServices
{
    public static IPluginAppInfo AppInfo { get; private set; }

    public static IMcLogger Logger { get; private set; }

    public static IJsonConverter JsonConverter { get; private set; }

    /// <summary>
    /// The properties stay null until this runs.
    /// </summary>
    public static void Configure(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        Logger = host.GetLogManager().GetLogger("CrowdCounter");
        JsonConverter = host.GetJsonConverter();
    }
}

sealed class CrowdCounterTypeBinder : SerializationBinder
{
    private const string AssemblyName = "Common";

    public override Type BindToType(string assemblyName, string typeName)
    {

        // List names are checked before the assembly test, so a List`1[...] naming DetectZoneDef
        // resolves whatever assemblyName is.
        if(typeName.Contains("List`1["))
        {
            if(typeName.Contains(typeof(DetectZoneDef).Name))
            {
                return typeof(List<DetectZoneDef>);
            }
        }

        if(!IsMyAssembly(assemblyName))
        {
            return null;
        }

        // Matching is by substring, so the first check that matches typeName wins.
        if(typeName.Contains(typeof(DetectZoneDef).Name))
        {
            return typeof(DetectZoneDef);
        }
        else if(typeName.Contains("PerspectiveInitialiseSettings"))
        {
            return typeof(Gardalor.Analysis.PerspectiveSettings);
        }
        else if(typeName.Contains(typeof(CrowdCounterSettings).Name))
        {
            return typeof(CrowdCounterSettings);
        }
        else if(typeName.Contains(typeof(CrowdCounterMode).Name))
        {
            return typeof(CrowdCounterMode);
        }



        return null;
    }

    private bool IsMyAssembly(string x)
    {
        // For example, "Common, Version=..." passes, while "CrowdCounter.Common" fails.
        return x.Contains(AssemblyName) && !x.Contains(".Common");
    }
}
