using System;

/// <summary>
/// Just a stub to prevent VS designer erroring out when trying to open a dependent .designer.cs file.
/// </summary>
internal class McObfuscationAttribute : Attribute
{
    /// <summary>
    /// The string argument is ignored, and the attribute stores nothing.
    /// </summary>
    public McObfuscationAttribute(string e)
    {
        
    }
}
