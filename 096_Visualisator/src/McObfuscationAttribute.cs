/*
 * Attribute whose constructor takes a comment string and keeps nothing of it.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string comment)
    {
    }
}
