using System;
using System.Collections.Generic;

/// <summary>
/// The model names of the device types the plug-ins bring, by device type Guid: each plug-in's static constructor
/// registers its models before the plug-in registers the types themselves.
/// </summary>
public static class DeviceTypeRegistry
{
    private static readonly Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    /// <summary>A type registered again takes the later name.</summary>
    public static void RegisterModel(Guid deviceTypeGuid, string modelName)
    {
        lock (ModelNames)
            ModelNames[deviceTypeGuid] = modelName;
    }
}
