/*
 * Attribute accepting an options string that it discards, storing nothing.
 */
using System;

internal class McObfuscationAttribute : Attribute
{
    public McObfuscationAttribute(string options) { }
}
