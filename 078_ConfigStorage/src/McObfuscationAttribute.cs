/*
 * Defines an attribute that accepts one string argument and keeps nothing of it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(String s)
    {
    }
}
