using System;
using System.Collections.Generic;

/// <summary>
/// A table of models under their type ids, which a type's plug-in also adds its model to as it registers it (006
/// MideDor.HiQ.cs); nothing else of it is named, and nothing reads it.
/// </summary>
public class UnknownDevicePlugin
{
    public static Dictionary<Guid, String> ModelNames = new Dictionary<Guid, String>();
}
