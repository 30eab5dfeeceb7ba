/// <summary>
/// Overrides the compatibility hook by passing the raw settings bytes to
/// TamperingSettingsReader.Deserialize, with a new TamperingTypeBinder for each call.
/// </summary>
public class TamperingSettingsCompatibilityAttribute : Gardalor.Analysis.AnalystSettingsCompatibilityAttribute {
    public TamperingSettingsCompatibilityAttribute() {}

    public override object _IEsBYiMSp9Rdgm4KOy9JWTi99o3(byte[] data) {
        var binder = new TamperingTypeBinder();
        return TamperingSettingsReader.Deserialize(data, binder);
    }
}
