public partial class FeatureFlags
{
    /// <summary>
    /// Always false, so any code gated on this flag stays off.
    /// </summary>
    public static bool IsEnabled => false;
}
