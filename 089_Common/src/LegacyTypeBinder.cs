/*
 * Maps serialized type names onto current types by substring match on the type name alone; the
 * first argument is ignored.
 */
using System;
using System.Runtime.Serialization;
using Gardalor.Analysis.TrackerNS;

internal class LegacyTypeBinder : SerializationBinder
{
    public override Type BindToType(string namespac, string typeName)
    {
        //Change namespace
        if (typeName.Contains("AlertType"))
            return typeof(AlertType);
        else if (typeName.Contains("Direction"))
            return typeof(Direction);
        // Returning null leaves binding to the formatter's default lookup.
        return null;
    }
}
