/*
 * Declares an attribute that takes one string argument and stores nothing.
 */
using System;

class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string str)
    {
    }
}
