/*
 * Declares a non-inherited attribute for any target; its constructor ignores the format argument.
 */
using System;

[AttributeUsage(AttributeTargets.All, Inherited = false)]
internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string format)
    {
    }
}
