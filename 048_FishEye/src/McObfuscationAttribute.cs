/// <summary>
/// Attribute whose constructor accepts one string and discards it.
/// </summary>
internal class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
