/*
 * Declares an attribute type whose constructor takes one string argument.
 */
using System;

class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string fix)
    {
    }
}
