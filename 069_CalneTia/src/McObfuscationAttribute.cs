/// <summary>
/// Attribute that takes one string argument and stores nothing.
/// </summary>
internal class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
