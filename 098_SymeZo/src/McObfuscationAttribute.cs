using System;

// ReSharper disable InconsistentNaming
internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
// ReSharper enable InconsistentNaming
