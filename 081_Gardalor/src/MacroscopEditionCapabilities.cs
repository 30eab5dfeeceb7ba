/// <summary>
/// What the running server's edition is: the edition its product info states.
/// </summary>
public static class MacroscopEditionCapabilities
{
    public static string GetCurrentServerEdition()
    {
        return new ProductVersionInfo().Edition;
    }
}
