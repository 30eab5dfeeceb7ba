/*
 * Deserializes stored analyst settings bytes through a binder that redirects legacy type names to
 * current types.
 */
using Gardalor.Analysis;

public class LegacySettingsCompatibility : AnalystSettingsCompatibilityAttribute
{
    public override object DeserializeSettings(byte[] serializedData)
    {
        var binder = new LegacyTypeBinder();
        object ret = SettingsDeserializer.ConvertToActualTypeGeneric(serializedData, binder);
        return ret;
    }
}
