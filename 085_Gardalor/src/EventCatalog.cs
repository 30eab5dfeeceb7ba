using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The event descriptions of the system: one for each event type (a class derived from RawEvent) of the assemblies
/// loaded when the catalog is first read (the plug-ins' among them), keyed by the type's GUID.
/// </summary>
public class EventCatalog
{
    private static readonly object SyncRoot = new object();
    private static EventCatalog _instance;

    private EventCatalog(Dictionary<Guid, EventDescription> eventDescriptions)
    {
        EventDescriptions = eventDescriptions;
    }

    public Dictionary<Guid, EventDescription> EventDescriptions { get; private set; }

    /// <summary>The catalog for reading (the client's archive events reader lists its event types).</summary>
    public static EventCatalog GetReadOnlyECD()
    {
        lock (SyncRoot)
        {
            if (_instance == null)
                _instance = new EventCatalog(CollectEventDescriptions());
            return _instance;
        }
    }

    /// <summary>The same catalog, under the names the archive's event database code reads it by.</summary>
    public static EventCatalog GetInstance()
    {
        return GetReadOnlyECD();
    }

    public static EventCatalog GetServerConfig()
    {
        return GetReadOnlyECD();
    }

    public static EventCatalog GetEngine()
    {
        return GetReadOnlyECD();
    }

    private static Dictionary<Guid, EventDescription> CollectEventDescriptions()
    {
        // The plug-ins are loaded first (the server's plug-in host loads their assemblies once), so the event types
        // they bring and register are among the loaded assemblies' types.
        PluginFactory.GetDeviceRegistry();
        var descriptions = new Dictionary<Guid, EventDescription>();
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }

            foreach (Type type in types)
            {
                if (type.IsAbstract || !IsEventType(type) || descriptions.ContainsKey(type.GUID))
                    continue;
                descriptions.Add(type.GUID, new EventDescription(type));
            }
        }
        return descriptions;
    }

    /// <summary>A type whose base classes can't be loaded (a missing dependency of its assembly) is no event type.</summary>
    private static bool IsEventType(Type type)
    {
        try
        {
            return type.IsSubclassOf(typeof(RawEvent));
        }
        catch (TypeLoadException)
        {
            return false;
        }
        catch (System.IO.FileNotFoundException)
        {
            return false;
        }
    }
}
