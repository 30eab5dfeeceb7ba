/*
 * Attribute that accepts one string argument and keeps nothing from it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string a)
    {
    }
}
