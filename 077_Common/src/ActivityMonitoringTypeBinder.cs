/*
 * Maps serialized type names onto the zone, settings and activity types by matching substrings of
 * the short type name. An assembly is accepted only if its name contains Common, except for lists
 * of zones.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using ActivityMonitoring.Common;

/// <summary>
/// Сопоставляет сериализованные имена типов с типами зон и настроек
/// </summary>
internal class ActivityMonitoringTypeBinder : System.Runtime.Serialization.SerializationBinder
{
    private const string NsCommonPart = "Common";

    public override Type BindToType(string assemblyName, string typeName)
    {
        // This check runs before the assembly test, so a List`1[...] name that mentions
        // MonitoringZone binds to List<MonitoringZone> whatever assembly is given.
        if (typeName.Contains("List`1["))
        {
            if (typeName.Contains(typeof(MonitoringZone).Name))
                return typeof(List<MonitoringZone>);
        }           
        if (!CorrectPath(assemblyName))
            return null;
        if (typeName.Contains(typeof(MonitoringZone).Name))
            return typeof(MonitoringZone);
        // Keep this ahead of the Activity test: the name ActivityMonitoringSettings contains the
        // substring Activity and would otherwise bind to the enum.
        if (typeName.Contains(typeof(ActivityMonitoringSettings).Name))
            return typeof(ActivityMonitoringSettings);
        if (typeName.Contains(typeof(Activity).Name))
            return typeof(Activity);
        return null;
    }

    [Pure]
    private bool CorrectPath([NotNull]string assemblyName)
    {
        return assemblyName.Contains(NsCommonPart);
    }
}
