/*
 * Attribute whose constructor takes an options string but stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string options)
    {
    }
}
