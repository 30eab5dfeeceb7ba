/*
 * Declares an attribute that takes one string and keeps nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string s)
    {
    }
}
