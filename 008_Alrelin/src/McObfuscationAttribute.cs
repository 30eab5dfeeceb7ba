/*
 * Declares an attribute whose one string argument is accepted but not stored.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
