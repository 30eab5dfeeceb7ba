/*
 * Registers the crowd-counting plugin with the host and lets saved analyst settings load into the
 * current types. Initialize first hands the host to PluginServices, then registers the three event
 * types. The settings attribute turns a byte array back into an object through
 * SerializationManager, using a binder that redirects matching type names to DetectZoneDef,
 * PerspectiveSettings, CrowdCounterSettings and CrowdCounterMode.
 */
using System.Linq;
using Gardalor;
using CrowdCounter.Common;
using System;
using System.Runtime.InteropServices;
using Localization;
using Gardalor.Analysis;

[Guid("7abf184f-6ec2-44b5-9b16-f227169381b3")]
class CrowdCounterPlugin : IPlugin
{
    /// <summary>
    /// Builds the same GUID as the class's Guid attribute, anew on each read.
    /// </summary>
    public Guid Id { get { return new Guid("7abf184f-6ec2-44b5-9b16-f227169381b3"); } }
    public string Name { get { return Strings.Plugins.CrowdCounter.CrowdCounterPluginName; } }
    public string VendorName { get { return "Macroscop"; } }

    public void Initialize(IPluginHost host)
    {
        // Stores the host's app info, log manager and JSON converter in static properties before
        // any event type is registered.
        PluginServices.Configure(host);

        host.RegisterExternalEvent(typeof(CrowdCountEvent));
		host.RegisterExternalEvent(typeof(CrowdCountAlertEvent));
		host.RegisterExternalEvent(typeof(CrowdCountVisEvent));
    }
}

public class CrowdCounterSettingsCompatibilityAttribute : Gardalor.Analysis.AnalystSettingsCompatibilityAttribute
{
    public override object Deserialize(Byte[] binaryObject)
    {
        CrowdCounterSerializationBinder binder = new CrowdCounterSerializationBinder();
        object obj = SerializationManager.Deserialize( binaryObject, binder );
        return obj;
    }
}

class CrowdCounterSerializationBinder : System.Runtime.Serialization.SerializationBinder
{
    const string CrowdAnalyst = "Common";

    public override Type BindToType(string assemblyName, string typeName)
    {
		// Generic list names are checked before the assembly filter, so any list whose type name
		// mentions DetectZoneDef binds to List<DetectZoneDef> whatever assembly it names.
		if (typeName.Contains("List`1["))
		{
			if (typeName.Contains(typeof(DetectZoneDef).Name))
				return typeof(System.Collections.Generic.List<DetectZoneDef>);
		}

        // A null return leaves the type to the formatter's default binding.
        if (!IsNeedReplacementAssemblyName(assemblyName))
        {
            return null;
        }

        // Matching is by substring and the first hit wins; a name containing
        // PerspectiveInitialiseSettings binds to PerspectiveSettings.
        if (typeName.Contains(typeof(DetectZoneDef).Name))
            return typeof(DetectZoneDef);
        else if (typeName.Contains("PerspectiveInitialiseSettings"))
            return typeof(PerspectiveSettings);
        else if (typeName.Contains(typeof(CrowdCounterSettings).Name))
            return typeof(CrowdCounterSettings);
        else if (typeName.Contains(typeof(CrowdCounterMode).Name))
            return typeof(CrowdCounterMode);
        else
            return null;
    }

    private bool IsNeedReplacementAssemblyName(string assemblyName)
    {
        // For example, an assembly name of "Common" passes, while "CrowdCounter.Common" fails
        // because it contains ".Common".
        return ((assemblyName.Contains(CrowdAnalyst)) && (!assemblyName.Contains("." + CrowdAnalyst)));
    }
}
