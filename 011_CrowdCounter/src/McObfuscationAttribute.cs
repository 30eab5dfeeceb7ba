/// <summary>
/// An attribute that takes one string argument, which the constructor ignores.
/// </summary>
class McObfuscationAttribute : System.Attribute
{
	public McObfuscationAttribute(string type)
	{
	}
}
