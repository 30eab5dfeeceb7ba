/*
 * Declares an attribute whose constructor accepts a string and keeps nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
