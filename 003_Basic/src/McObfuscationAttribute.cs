using System;

// ReSharper disable once CheckNamespace
internal class McObfuscationAttribute : Attribute
{
	/// <summary>
	/// The name argument is not stored, so the attribute carries no data.
	/// </summary>
	public McObfuscationAttribute(string name)
    {
    }
}
