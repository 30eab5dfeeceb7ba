/*
 * Declares an attribute whose constructor accepts one string and ignores it.
 */
using System;

class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string s)
    {
    }
}
