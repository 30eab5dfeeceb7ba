/*
 * Maps serialized type names to the tampering types by substring match on the type name alone, and
 * ignores the assembly name.
 */
using System;
using System.Runtime.Serialization;

internal class TamperingTypeBinder : System.Runtime.Serialization.SerializationBinder {
    public TamperingTypeBinder() {}

    public override Type BindToType(string assemblyName, string typeName) {
        // This check runs first, so a name containing both substrings binds to TamperingType.
        if (typeName.Contains("TamperingType")) return typeof(Tampering.Common.TamperingType);
        if (typeName.Contains("TamperingSettings")) return typeof(Tampering.Common.TamperingSettings);
        return null;
    }
}
