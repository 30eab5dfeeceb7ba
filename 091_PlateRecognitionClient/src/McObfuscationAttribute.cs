/*
 * Marker attribute whose constructor accepts a string value and keeps nothing of it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }
}
