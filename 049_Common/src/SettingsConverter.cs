/*
 * Reads settings bytes written in the obsolete layout. The binder maps any type name containing
 * "ChannelSpecificSettings" to ObsoleteChannelSettings. Data that does not come back as that type
 * yields null. Empty obsolete settings are deserialized again without the binder, and anything
 * else is converted into current settings.
 */
using System;
using Gardalor.Analysis;
using System.Runtime.Serialization;
using HardHatDetection.Common;

public class ChannelSettingsCompatibilityAttribute : AnalystSettingsCompatibilityAttribute
{
    public override object _IEsBYiMSp9Rdgm4KOy9JWTi99o3(byte[] rawData)
    {
        var binder = new ObsoleteSettingsBinder();
        var oldSettings = BinarySerializer.Deserialize2(rawData, binder) as ObsoleteChannelSettings;
        if (oldSettings == null)
        {
            return null;
        }
        // Empty old settings (zero rects, null zone) take the plain Deserialize3 path instead of
        // conversion.
        return oldSettings.IsEmptySettings()
            ? BinarySerializer.Deserialize3(rawData)
            : ChannelSpecificSettings.ConvertFromOldSettings(oldSettings);
    }
}

class ObsoleteSettingsBinder : SerializationBinder
{
    public override Type BindToType(string serverAssemblyName, string typeName)
    {
        // This is a substring match, so any type name containing this text is redirected.
        if (typeName.Contains("ChannelSpecificSettings"))
        {
            return typeof(ObsoleteChannelSettings);
        }
        return null;
    }
}
