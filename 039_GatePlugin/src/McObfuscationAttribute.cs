/*
 * Attribute whose constructor accepts a string and stores nothing from it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
