/*
 * Defines an attribute taking one string argument that it does not store.
 */
using System;

internal class McObfuscationAttribute : Attribute
    {
    public McObfuscationAttribute(string s) { }
    }
