/*
 * Registers the plugin's warning, alert and delete event types with the host and turns stored
 * settings bytes back into objects. Deserialization goes through
 * AbandonedObjectSerializationBinder, which resolves type names from the AbandonedObjectDetection
 * namespace against a loaded assembly named AbandonedObject.Common. A result of the older
 * AnalystSettings type is then converted to AbandonedObjectSettings.
 */
using System;
using System.Linq;

using Gardalor;
using Gardalor.Analysis;

using AbandonedObject.Common;
using Guid = System.Guid;

[System.Runtime.InteropServices.Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBCB")]
public class AbandonedObjectPlugin
    : IPlugin
{
    /// <summary>
    ///     Идентификатор плагина
    /// </summary>
    public Guid Id
    {
        get { return new Guid("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBC1"); }
    }

    /// <summary>
    ///     Имя
    /// </summary>
    public string Name
    {
        get { return "AbandonedObject.Common"; }
    }

    /// <summary>
    ///     Автор
    /// </summary>
    public string Author
    {
        get { return "Brirarel"; }
    }

    /// <summary>
    ///     Инициализация
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(AbandonedObjectWarningEvent));
        host.RegisterExternalEvent(typeof(AbandonedObjectAlertEvent));
        host.RegisterExternalEvent(typeof(AbandonedObjectDeleteEvent));
    }
}

public class AbandonedObjectPluginCompatibility : AnalystSettingsCompatibilityAttribute
{
    public override object _IEsBYiMSp9Rdgm4KOy9JWTi99o3(byte[] data)
    {
        var binder = new AbandonedObjectSerializationBinder();
        var s = BinarySerializer.Deserialize2(data, binder);

        var list = s as AbandonedObjectDetection.AnalystSettings;

        // Results of any other type, including null, are returned unchanged. Only AnalystSettings
        // is converted.
        return list == null ? s : AbandonedObjectSettings.ConvertFromOldSettings(list);
    }
}

public sealed class AbandonedObjectSerializationBinder : System.Runtime.Serialization.SerializationBinder
{
    private readonly System.Reflection.Assembly _oldAssembly;
    public AbandonedObjectSerializationBinder()
    {
        // The assembly lookup runs once, when the binder is constructed, so an assembly loaded
        // later is not seen by this binder.
        var assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
        _oldAssembly = assemblies.FirstOrDefault(a => a.GetName().Name == "AbandonedObject.Common");
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
        // Null is returned for every name outside the AbandonedObjectDetection namespace. It is
        // also returned for all names when no assembly named AbandonedObject.Common is loaded.
        if (_oldAssembly == null || !typeName.Contains("AbandonedObjectDetection"))
            return null;

        if (typeName.Contains("ObservableCollection"))
        {
            var type = typeof(System.Collections.ObjectModel.ObservableCollection<AbandonedObjectDetection.AodZone>);
            // Any collection name maps to ObservableCollection<AodZone>, whatever element type it
            // names. Only names that also mention SimpleMonitor go on.
            if (!typeName.Contains("SimpleMonitor")) return type;

            var instance = Activator.CreateInstance(type);
            // That helper type is taken from the runtime type of the private _monitor field on a
            // fresh collection. If the field is absent, the collection type itself is returned.
            var field = type.GetField("_monitor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            if (field == null) return type;

            type = field.GetValue(instance).GetType();

            return type;
        }

        // This check runs after the ObservableCollection branch, so it only sees other names that
        // contain List, and all of them map to List<AodZone>.
        if (typeName.Contains("List"))
            return typeof(System.Collections.Generic.List<AbandonedObjectDetection.AodZone>);

        // Remaining names are looked up by their full type name in the found assembly, which
        // yields null if it holds no such type.
        return _oldAssembly.GetType(typeName);
    }
}
