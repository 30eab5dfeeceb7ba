/*
 * Declares an attribute whose constructor takes a name and stores nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(String name) { }
}
