/*
 * Declares an attribute whose constructor takes a string and ignores it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
