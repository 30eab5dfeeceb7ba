/*
 * Deserializes stored tampering settings by passing the bytes and a TamperingTypeBinder to
 * _Ub9cfjekV0LyadnIBJlZHsbI6Ms._VpkTt8MEwjsIc51s7bqlr0CUIM. The binder ignores the assembly name
 * and maps any type name containing "TamperingType" or "TamperingSettings" onto the local types.
 */
using System;
using Gardalor;
using System.Runtime.Serialization;

public class TamperingSettingsCompatibility : Gardalor.Analysis.AnalystSettingsCompatibilityAttribute
{
    public override object Deserialize(byte[] data)
    {
        var binder = new TamperingTypeBinder();
        return _Ub9cfjekV0LyadnIBJlZHsbI6Ms._VpkTt8MEwjsIc51s7bqlr0CUIM(data, binder);
    }
}

internal class TamperingTypeBinder : SerializationBinder
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        if (typeName.Contains("TamperingType"))
            return typeof(Tampering.Common.TamperingType);
        if (typeName.Contains("TamperingSettings"))
            return typeof(Tampering.Common.TamperingSettings);
        // Names matching neither substring return null.
        return null;
    }
}
