/// <summary>
/// Holds the platform name that the serialization binder matches and substitutes into type names.
/// </summary>
internal class PlatformNames
{
    public const string PlatformName = "Macroscop";
}
