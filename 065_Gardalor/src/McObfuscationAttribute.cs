/*
 * Marker attribute allowed on any target; its constructor ignores the string argument.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string excluded)
    {
    }
}
