/*
 * Declares an attribute whose constructor takes one string and stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string dummy)
    {
    }
}
