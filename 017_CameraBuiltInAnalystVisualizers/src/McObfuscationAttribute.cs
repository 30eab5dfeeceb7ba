/*
 * Declares an attribute allowed on any target whose constructor ignores its string argument.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string _param)
    {
    }
}
