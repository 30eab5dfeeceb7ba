/*
 * Attribute that accepts an effect name string but stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string effectName)
    {
    }
}
