/// <summary>
/// Attribute taking an options string that its constructor ignores and stores nowhere.
/// </summary>
internal class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string options)
    {
    }
}
