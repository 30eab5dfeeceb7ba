/*
 * Attribute that can be applied to code with a single feature string argument.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string feature)
    {
    }
}
