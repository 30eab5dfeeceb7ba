/*
 * Defines an attribute whose constructor accepts a string and stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    // Methods
    public McObfuscationAttribute(string value)
    {
    }
}
