/*
 * Marker attribute that accepts a string argument, discards it and stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string somestr) { }
}
