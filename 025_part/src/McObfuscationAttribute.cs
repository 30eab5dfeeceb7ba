/// <summary>
/// Attribute that takes one string argument; its constructor ignores that value and stores nothing.
/// </summary>
internal class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
