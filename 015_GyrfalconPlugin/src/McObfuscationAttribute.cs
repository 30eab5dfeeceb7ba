using System;

/// <summary>
/// The constructor ignores its argument; the attribute stores nothing.
/// </summary>
internal class McObfuscationAttribute : System.Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="McObfuscationAttribute"/> class.
    /// </summary>
    /// <param name="exclude">The exclude.</param>
    public McObfuscationAttribute(String exclude)
    {
    }
}
