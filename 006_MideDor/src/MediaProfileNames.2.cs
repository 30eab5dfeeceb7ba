/// <summary>
/// Two fixed media profile token strings, a main one and an alternate.
/// </summary>
public static class MediaProfileNames
{
    public const string MediaProfileToken = "mcMediaProfile";
    public const string AltMediaProfileToken = "mcAltMediaProfile";
}
