/*
 * An attribute whose constructor takes a string but stores nothing from it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string obfuscationType)
    {}
}
