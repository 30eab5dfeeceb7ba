/// <summary>
/// Attribute whose constructor takes a guid string and stores nothing.
/// </summary>
class McObfuscationAttribute : System.Attribute
{
    public McObfuscationAttribute(string guid)
    {
    }
}
