/*
 * Attribute that takes a string argument, ignores it, and holds no state.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string value)
    {
    }

}
