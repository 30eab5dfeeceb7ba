/// <summary>
/// Attribute that takes one string argument, which the constructor ignores and does not store.
/// </summary>
class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string val)
    {
    }
}
