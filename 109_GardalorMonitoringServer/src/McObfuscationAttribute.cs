using System;

// ReSharper disable InconsistentNaming
internal class McObfuscationAttribute : Attribute
{
    // ReSharper disable once UnusedParameter.Local
    public McObfuscationAttribute(string value) { }
}
